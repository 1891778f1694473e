/*
 * Builds the device contact list and applies server sync results to Pocket Outlook contacts and
 * calendar items. A scan reads every Outlook contact, matches it against the local database by
 * item ID and checksum, and puts new or changed contacts into the shared Utilities.ContactsList
 * and the list view. A second path rebuilds that list from stored sync rows instead of scanning
 * Outlook. The download methods share one pattern: check for a pending report file, build a
 * request with PackedData, send it through the threadNetwork field with BlockingUpload, parse the
 * reply with Utilities.ParseSyncItems, change the device, then report the handled IDs back through
 * GenUpdateXML or PrepareDeleteXMLFiles and UpdateLastPendingItems. The isContactRunning flag, the
 * contact list, g_totalSize and threadNetwork are state that these methods share.
 */
namespace Belvizo
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Windows.Forms;
    using Belvizo.Interfaces;
    using Microsoft.WindowsMobile.PocketOutlook;
    using OpenNETCF.Threading;
    using System.Data.SqlServerCe;

    public partial class frmMain : Form, INetworkListener
    {
        /// <summary>
        /// Scans all Outlook contacts and fills Utilities.ContactsList and the list view with
        /// contacts that are new or changed since the last sync. UI work goes through Invoke, so
        /// the method can run on a worker thread. Database rows are marked for delete before the
        /// scan, and rows still marked when a full pass ends normally are removed. Progress is
        /// written to status slot 5 as "items, selected, kilobytes".
        /// </summary>
        private void PopulateContactThread()
        {
            // This outer try only catches what escapes before or after the inner try, such as the
            // first Invoke or the Database constructor, so that the running flag is reset.
            try
            {
                // A second refresh started while one is running returns at once; the flag is reset
                // at the end, or by the catch below when an exception escapes.
                if (isContactRunning)
                {
                    return;
                }
                // Shows the refresh text through FinishThreadProcessing. The finally block below
                // clears it with an empty string.
                this.Invoke(new EventHandler(FinishThreadProcessing), new object[] { rm.GetString("DEFAULT_REFRESH_CONTACT", ci) });
                isContactRunning = true;
                // Index 5 is the same slot number that every updateSyncDataValue call here passes.
                // This method sets it and never clears it.
                this.isSearch[5] = true;
                Database database = new Database();
                // This mark is paired with DeleteMarkItems after the loop. Together they remove
                // Contact rows that the full scan leaves marked.
                database.MarkAllForDelete("Contact");
                Utilities.Logging("start search contact");
                int totalSize = 0;
                int selectedCount = 0;
                // This is the starting text, built in the same shape as the per-contact text
                // below, so slot 5 shows zeros until the first contact is counted.
                string statusText = "0 " + rm.GetString("ITEMS", ci) + ", 0 " + rm.GetString("SELECTED", ci) + ", 0 " + rm.GetString("KBYTES", ci);
                string lastStatusText = "";
                OutlookSession session = new OutlookSession();
                updateSyncDataValue(5, statusText, true);
                bool failed = false;
                bool capReached = false;
                try
                {
                    int insertIndex = 0;
                    foreach (Contact contact in session.Contacts.Items)
                    {
                        long itemId;
                        // The list is capped at 300 entries. Breaking here also skips the final
                        // delete of marked rows, because the guard after the loop checks the cap
                        // flag as well as the error and stop flags.
                        if (Utilities.ContactsList.Count >= 300)
                        {
                            MessageBox.Show(rm.GetString("PRIVODEX_FOUND", ci) + 300 + " " + rm.GetString("FOUND_CONTACT", ci));
                            updateSyncDataValue(5, statusText, false);
                            capReached = true;
                            break;
                        }
                        if (this._bStopSearchData)
                        {
                            updateSyncDataValue(5, statusText, false);
                            break;
                        }
                        contact.GetHashCode();
                        Contacts items = new Contacts();
                        // The Outlook ItemId is converted through its string form to Int64. That
                        // number is the key for every database call on this contact.
                        items.itemID = itemId = Convert.ToInt64(contact.ItemId.ToString());
                        // Every contact counts as a flat 1000 bytes, so the kilobyte figure equals
                        // the selected count. For example, 7 selected contacts give totalSize
                        // 7000, which is shown as 7.
                        items.size = 1000;
                        items.name = contact.FileAs;
                        // -1 is the starting status. IsContactExist gets items by ref and can fill
                        // in the stored status and checkSum. A contact with no row is given status
                        // 1 below.
                        items.status = -1;
                        try
                        {
                            Size size = contact.Picture.Size;
                            if ((size.Height > 0) && (contact.Picture.Width > 0))
                            {
                                items.isPhotoExist = true;
                            }
                        }
                        catch
                        {
                        }
                        // The current checksum is compared below with the stored one to find
                        // contacts edited since they were synced.
                        int checksum = Convert.ToInt32(Utilities.CalcContactCheckSum(contact));
                        // A contact with no row gets a new row that holds its current checksum,
                        // and it is treated as selected in memory (status 1).
                        if (!database.IsContactExist(itemId, ref items))
                        {
                            database.InsertContacts(itemId);
                            database.UpdateContact(itemId, "checksum", checksum);
                            items.status = 1;
                        }
                        // Status 0 and 1 entries are always listed. Status 2 (synced) is listed
                        // only by the next branch. Any other status is neither listed nor counted.
                        if ((items.status < 2) && (items.status > -1))
                        {
                            // insertIndex counts only the contacts inserted in this run, so they go in
                            // from the front of the list in scan order, ahead of anything already
                            // there.
                            Utilities.ContactsList.Insert(insertIndex, items);
                            this.Invoke(new EventHandler(UpdateContactUI), new object[] { items });
                            insertIndex++;
                        }
                        else if (((items.status == 2) && (checksum != items.checkSum)) && (items.checkSum > 0))
                        {
                            // A synced contact (status 2) is treated as changed when its checksum
                            // differs from a stored checksum greater than 0. It is listed, reset
                            // to status 1 in memory and in the database, and the new checksum is
                            // stored so the next scan compares against it. Example: stored 480 and
                            // current 500 lists it, while stored 0 never does.
                            Utilities.ContactsList.Insert(insertIndex, items);
                            items.status = 1;
                            database.UpdateContact(itemId, "status", 1);
                            database.UpdateContact(itemId, "checksum", checksum);
                            this.Invoke(new EventHandler(UpdateContactUI), new object[] { items });
                            insertIndex++;
                        }
                        // Only status 1 entries add to the selected count and size. Status 0
                        // entries are listed but unchecked.
                        if (items.status == 1)
                        {
                            totalSize += items.size;
                            selectedCount++;
                        }
                        // The text is rebuilt for every contact, including contacts that were
                        // skipped, so the final value is ready for the finally block.
                        statusText = Utilities.ContactsList.Count + " " + rm.GetString("ITEMS", ci) + " , " + selectedCount + " " + rm.GetString("SELECTED", ci) + ", " + (totalSize / 1000) + " " + rm.GetString("KBYTES", ci);
                        // The status is pushed only when the list count is a multiple of 10 and
                        // the text has changed. Skipped contacts leave the count and text
                        // unchanged, so for example the count 10 is not reported twice.
                        if ((lastStatusText != statusText) && ((Utilities.ContactsList.Count % 10) == 0))
                        {
                            updateSyncDataValue(5, statusText, true);
                            lastStatusText = statusText;
                        }
                    }
                    // The marked rows are deleted only after a full pass with no exception, no
                    // user stop and no cap, so a partial scan never removes rows.
                    if (!failed && !this._bStopSearchData && !capReached)
                    {
                        database.DeleteMarkItems("Contact");
                    }
                }
                catch (SqlCeException)
                {
                    failed = true;
                    Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "[SQL contact Exception Error]\n");
                }
                catch (OutOfMemoryException exception)
                {
                    failed = true;
                    Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "Memory Low : [Contact items]\n" + exception.StackTrace);
                }
                catch (Exception exception)
                {
                    failed = true;
                    Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "[Contact items Error]\n" + exception.StackTrace);
                }
                finally
                {
                    // This runs on every exit path and reports the last status text with false.
                    // Exceptions from the Invoke calls and CloseCn are ignored, and CloseCn is not
                    // reached if an Invoke before it throws.
                    updateSyncDataValue(5, statusText, false);
                    if (session != null)
                    {
                        session.Dispose();
                    }
                    try
                    {
                        this.Invoke(new EventHandler(FinishThreadProcessing), new object[] { "" });
                        this.Invoke(new EventHandler(UpdateEmptyContactUI));
                        database.CloseCn();
                    }
                    catch
                    {
                    }
                }
                Utilities.Logging("end search contact = " + Utilities.ContactsList.Count);
                // The flag is cleared only after the UI and database cleanup in the finally block
                // have run.
                isContactRunning = false;
            }
            catch (Exception exception)
            {
                isContactRunning = false;
                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "[Contact items Error]\n" + exception.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the contact list from the contact rows that GetSyncItemsFromDB returns, instead
        /// of scanning Outlook. It opens each device contact by its stored ID only to read its
        /// FileAs name. It marks and deletes no rows. The list view is filled only after the loop
        /// and the cleanup, by posting every entry in the shared list to UpdateContactUI.
        /// </summary>
        private void PopulateLastContactThread()
        {
            // A call made while a refresh is running does nothing.
            if (!isContactRunning)
            {
                this.Invoke(new EventHandler(FinishThreadProcessing), new object[] { rm.GetString("DEFAULT_REFRESH_CONTACT", ci) });
                isContactRunning = true;
                Database database = new Database();
                int totalSize = 0;
                int selectedCount = 0;
                string statusText = "0 " + rm.GetString("ITEMS", ci) + ", 0 " + rm.GetString("SELECTED", ci) + ", 0 " + rm.GetString("KBYTES", ci);
                OutlookSession session = new OutlookSession();
                updateSyncDataValue(5, statusText, true);
                try
                {
                    ArrayList syncItemsFromDB = new ArrayList();
                    // syncItemsFromDB is filled by ref with Contacts entries. Each entry's itemID
                    // is used below to open the device contact.
                    database.GetSyncItemsFromDB(Constants.UploadItems.Contacts, ref syncItemsFromDB);
                    int count = 0;
                    foreach (Contacts storedContact in syncItemsFromDB)
                    {
                        // This is the same 300-entry cap and message as the full scan.
                        if (Utilities.ContactsList.Count >= 300)
                        {
                            MessageBox.Show(rm.GetString("PRIVODEX_FOUND", ci) + 300 + " " + rm.GetString("FOUND_CONTACT", ci));
                            updateSyncDataValue(5, statusText, false);
                            break;
                        }
                        if (this._bStopSearchData)
                        {
                            updateSyncDataValue(5, statusText, false);
                            break;
                        }
                        try
                        {
                            // The stored ID must fit in Int32 for ItemId. Any exception while
                            // opening or reading a row, including overflow, skips that row through
                            // the catch below.
                            ItemId itemId = new ItemId(Convert.ToInt32(storedContact.itemID));
                            Contacts items = new Contacts();
                            Contact contact = new Contact(itemId);
                            items.itemID = storedContact.itemID;
                            items.name = contact.FileAs;
                            items.size = 1000;
                            // Entries go in from the front of the list in database order, ahead of
                            // entries that were already in it.
                            Utilities.ContactsList.Insert(count, items);
                            count++;
                            if (items.status == 1)
                            {
                                totalSize += items.size;
                                selectedCount++;
                            }
                            // This text is not pushed during the loop. It is reported only by the
                            // final updateSyncDataValue calls.
                            statusText = Utilities.ContactsList.Count + " " + rm.GetString("ITEMS", ci) + " , " + selectedCount + " " + rm.GetString("SELECTED", ci) + ", " + (totalSize / 1000) + " " + rm.GetString("KBYTES", ci);
                            continue;
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
                catch (SqlCeException)
                {
                    Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "[SQL contact Exception Error]\n");
                }
                catch (OutOfMemoryException exception)
                {
                    Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "Memory Low : [Contact items]\n" + exception.StackTrace);
                }
                catch (Exception exception)
                {
                    Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "[Contact items Error]\n" + exception.StackTrace);
                }
                finally
                {
                    updateSyncDataValue(5, statusText, false);
                    if (session != null)
                    {
                        session.Dispose();
                    }
                    try
                    {
                        this.Invoke(new EventHandler(FinishThreadProcessing), new object[] { "" });
                        this.Invoke(new EventHandler(UpdateEmptyContactUI));
                        database.CloseCn();
                    }
                    catch
                    {
                    }
                }
                updateSyncDataValue(5, statusText, false);
                // Every entry in the shared list is posted, including entries that were there
                // before this run. UpdateContactUI adds only status 0 and 1 entries to the view.
                foreach (Contacts listedContact in Utilities.ContactsList)
                {
                    this.Invoke(new EventHandler(UpdateContactUI), new object[] { listedContact });
                }
                isContactRunning = false;
            }
        }

        /// <summary>
        /// Invoke target that adds one list-view row, with the Contacts entry passed as sender.
        /// Status 1 adds a checked row and adds its size to g_totalSize. Status 0 adds an unchecked
        /// row. Other statuses add no row, but the archive total and empty-list display are still
        /// refreshed. A null sender does nothing, and any exception, including a failed cast, is
        /// ignored.
        /// </summary>
        private void UpdateContactUI(object sender, EventArgs e)
        {
            try
            {
                ListViewItem item = null;
                if (sender != null)
                {
                    Contacts contacts = (Contacts) sender;
                    item = new ListViewItem(contacts.name) {
                        ImageIndex = 12
                    };
                    if (contacts.status == 1)
                    {
                        this.lvContacts.Items.Add(item).Checked = true;
                        this.g_totalSize += contacts.size;
                    }
                    else if (contacts.status == 0)
                    {
                        this.lvContacts.Items.Add(item).Checked = false;
                    }
                    this.UpdateArchiveStatus(this.g_totalSize);
                    this.ToggleNoItemDisplay(this.lvContacts, this.rm.GetString("DEFAULT_REFRESH_CONTACT", this.ci));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the sync report file named from syncType into the GetDir folder, replacing any
        /// existing file, and returns its path through filePath. Each Hashtable in listUp becomes
        /// one element: contact for types 0 and 2, calendar for 1 and 3, allitem otherwise. Each
        /// key becomes one child element. For example, type 0 writes "0SyncUpdate.xml", which is
        /// the pending file that DownloadContact checks before it downloads.
        /// </summary>
        private void GenUpdateXML(ArrayList listUp, ref string filePath, int syncType)
        {
            string directoryName = Utilities.GetDir();
            string path = Path.Combine(directoryName, syncType + "SyncUpdate.xml");
            FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            StreamWriter writer = new StreamWriter(stream);
            filePath = path;
            writer.WriteLine("<data>");
            foreach (object item in listUp)
            {
                // Every element of listUp must be a Hashtable, or the cast throws and the file is
                // left unfinished and open.
                Hashtable hashtable = (Hashtable) item;
                if ((syncType == 0) || (syncType == 2))
                {
                    writer.WriteLine("<contact>");
                }
                else if ((syncType == 1) || (syncType == 3))
                {
                    writer.WriteLine("<calendar>");
                }
                else
                {
                    writer.WriteLine("<allitem>");
                }
                // item64 is held back and written after all the other keys, so it is always the
                // last child. Hashtable order is otherwise not fixed. Nothing is written for
                // item64 when the key is absent.
                string item64Value = "0";
                foreach (DictionaryEntry entry in hashtable)
                {
                    if (entry.Key.ToString() == "item64")
                    {
                        item64Value = entry.Value.ToString();
                        continue;
                    }
                    writer.WriteLine("<" + entry.Key.ToString() + ">" + entry.Value.ToString() + "</" + entry.Key.ToString() + ">");
                }
                if (hashtable.ContainsKey("item64"))
                {
                    writer.WriteLine("<item64>" + item64Value + "</item64>");
                }
                // The closing tag is chosen by the same syncType test as the opening tag, so the
                // two always match.
                if ((syncType == 0) || (syncType == 2))
                {
                    writer.WriteLine("</contact>");
                }
                else if ((syncType == 1) || (syncType == 3))
                {
                    writer.WriteLine("</calendar>");
                }
                else
                {
                    writer.WriteLine("</allitem>");
                }
            }
            writer.Write("</data>");
            // Closing the writer flushes the buffered text into the file.
            writer.Close();
            stream.Close();
        }

        /// <summary>
        /// Asks the server which calendar items were deleted there and deletes the matching tasks
        /// and appointments on the device. It returns how many it deleted. When the device checksum
        /// differs from the server checksum, the user is asked first. Every item handled without an
        /// exception, including items the user chose to keep, is reported back through
        /// PrepareDeleteXMLFiles and UpdateLastPendingItems.
        /// </summary>
        private int DownloadDeleteCalendar(string sessionID)
        {
            Stream downloadStream = null;
            int numberDownloaded = 0;
            PackedData.PackedCommon syncCalendar = new PackedData.PackedCommon();
            // This Calendar instance builds the request. The loop then reuses the variable for
            // each parsed item.
            Calendar cal = new Calendar();
            Appointment appointment = null;
            Microsoft.WindowsMobile.PocketOutlook.Task task = null;
            OutlookSession session = null;
            ArrayList items = null;
            string parseError = null;
            string fileNamepath = Path.Combine(Utilities.GetDir(), "SyncDeleteCalendar.xml");
            // When a pending delete report exists and UpdateLastPendingItems on it returns false,
            // the method returns 0 without contacting the server.
            if ((File.Exists(fileNamepath) && !UpdateLastPendingItems(fileNamepath, 
                "updateCalendarAsDeleted", sessionID)))
            {
                return numberDownloaded;
            }
            syncCalendar.sessionID = sessionID;
            string xml = cal.downloadDeleteCalendar(syncCalendar);
            try
            {
                // One Outlook session stays open for the whole loop and is disposed in the finally
                // block.
                session = new OutlookSession();
                this.threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, 
                    ThreadNetwork.ConnectionType.MARKUP, null, xml);
                // BlockingUpload sends the request XML and returns the reply stream. When it
                // returns false, nothing is parsed and only CloseResp runs.
                if (this.threadNetwork.BlockingUpload(out downloadStream))
                {
                    if (Utilities.ParseSyncItems(downloadStream, out parseError, out items))
                    {
                        if (downloadStream != null)
                        {
                            downloadStream.Close();
                        }
                        Hashtable systemIds = new Hashtable();
                        foreach (object item in items)
                        {
                            try
                            {
                                cal = (Calendar) item;
                                ItemId itemid = null;
                                // The server itemID is cast to int to build the device ItemId. An
                                // item whose ID cannot be opened throws and is skipped by the
                                // empty catch.
                                itemid = new ItemId((int) cal.itemID);
                                int checksum = 0;
                                int serverChecksum = 0;
                                bool deleteItem = true;
                                if (cal.calendarTypeID == (int)Constants.CalendarTypeID.TASK)
                                {
                                    task = new Microsoft.WindowsMobile.PocketOutlook.Task(itemid);
                                    checksum = Utilities.CalcCalendarCheckSum(task, (int)Constants.CalendarTypeID.TASK);
                                    serverChecksum = cal.checkSum;
                                    // The dialog appears only when the checksums differ, because
                                    // the && short-circuits. Example: device 500 against server
                                    // 480 asks, and No keeps the task. Equal checksums delete it
                                    // without asking.
                                    if (((checksum != serverChecksum) && (DialogResult.No == 
                                        MessageBox.Show(this.rm.GetString("TRY_DELETE_CAL", 
                                            this.ci) + task.Subject.ToString() + 
                                            ", Do you wish to continue?", "Delete Calendar", 
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, 
                                            MessageBoxDefaultButton.Button1))))
                                    {
                                        deleteItem = false;
                                    }
                                    if (deleteItem)
                                    {
                                        this.Invoke(new EventHandler(this.UpdateNetworkThreadUI), new object[] { this.rm.GetString("DELETE", this.ci) + task.Subject.ToString() });
                                        task.Delete();
                                        numberDownloaded++;
                                    }
                                    // The ID pair is recorded whether or not the task was deleted.
                                    // A duplicate calendarID makes Add throw, and the empty catch
                                    // swallows it after any delete has already happened.
                                    systemIds.Add(cal.calendarID, cal.itemID);
                                }
                                else
                                {
                                    // Any type other than TASK is opened as an appointment and
                                    // goes through the same checksum prompt, delete and recording
                                    // steps.
                                    appointment = new Appointment(itemid);
                                    checksum = Utilities.CalcCalendarCheckSum(appointment, (int)Constants.CalendarTypeID.APPOINTMENT);
                                    serverChecksum = cal.checkSum;
                                    if (((checksum != serverChecksum) && (DialogResult.No == 
                                        MessageBox.Show(this.rm.GetString("TRY_DELETE_CAL", 
                                            this.ci) + appointment.Subject.ToString() + 
                                            ", Do you wish to continue?", "Delete Calendar", 
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, 
                                            MessageBoxDefaultButton.Button1))))
                                    {
                                        deleteItem = false;
                                    }
                                    if (deleteItem)
                                    {
                                        this.Invoke(new EventHandler(this.UpdateNetworkThreadUI), new object[] { this.rm.GetString("DELETE", this.ci) + appointment.Subject.ToString() });
                                        appointment.Delete();
                                        numberDownloaded++;
                                    }
                                    systemIds.Add(cal.calendarID, cal.itemID);
                                }
                            }
                            catch
                            {
                            }
                        }
                        // Nothing is reported when no item got through. The pending file written
                        // by PrepareDeleteXMLFiles is then sent with the same call that is checked
                        // at the start.
                        if (systemIds.Count > 0)
                        {
                            this.PrepareDeleteXMLFiles(Constants.UploadItems.Calendar, systemIds);
                            this.UpdateLastPendingItems(fileNamepath, 
                                "updateCalendarAsDeleted", sessionID);
                        }
                    }
                    else
                    {
                        Utilities.DisplayError(Constants.ErrorLevel.ERROR, parseError);
                    }
                }
                // CloseResp is inside the try, so it is skipped when an earlier step throws.
                this.threadNetwork.CloseResp();
            }
            catch (Exception exception)
            {
                Utilities.DisplayError(Constants.ErrorLevel.ERROR, 
                    this.rm.GetString("NETWORK_NO_RESPONSE", this.ci) + exception.Message);
            }
            finally
            {
                if (session != null)
                {
                    session.Dispose();
                }
            }
            return numberDownloaded;
        }

        /// <summary>
        /// Applies contact deletions sent by the server to the device and returns how many contacts
        /// it deleted. The pending-file check, request, parse and report steps match
        /// DownloadDeleteCalendar. The differences are that the server checksum comes from the
        /// item64 field, the prompt is skipped when the local checksum is 0, and each item gets its
        /// own Outlook session.
        /// </summary>
        private int DownloadDeletedContact(string sessionID)
        {
            int numberDownloaded = 0;
            PackedData.PackedCommon syncContact = new PackedData.PackedCommon();
            Contacts contact = new Contacts();
            Stream downloadStream = null;
            ArrayList contactList = null;
            string parseError = null;
            string fileNamepath = Path.Combine(Utilities.GetDir(), "SyncDeleteContacts.xml");
            // When a pending contact delete report exists and UpdateLastPendingItems on it returns
            // false, the method returns 0 without contacting the server.
            if ((File.Exists(fileNamepath) && !UpdateLastPendingItems(fileNamepath, "updateContactAsDeleted", sessionID)))
            {
                return numberDownloaded;
            }
            syncContact.sessionID = sessionID;
            string xml = PackedData.PackedContacts.downloadDeleteContacts(syncContact);
            try
            {
                this.threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, null, xml);
                if (this.threadNetwork.BlockingUpload(out downloadStream))
                {
                    if (Utilities.ParseSyncItems(downloadStream, out parseError, out contactList))
                    {
                        if (downloadStream != null)
                        {
                            downloadStream.Close();
                        }
                        Hashtable systemIds = new Hashtable();
                        foreach (object item in contactList)
                        {
                            // A new OutlookSession is created for every item and disposed when
                            // the item is done.
                            OutlookSession session = new OutlookSession();
                            ContactDL items = (ContactDL) item;
                            long localId = 0L;
                            try
                            {
                                // item1 holds the device ID as text. A value that cannot be parsed
                                // or does not fit in Int32 throws, is caught by the outer catch,
                                // and the item is skipped.
                                localId = Convert.ToInt64(items.itemsContact["item1"].ToString());
                                int deviceItemID = Convert.ToInt32(localId);
                                // Failures opening or deleting the contact are swallowed here, and
                                // the item is then not recorded in systemIds.
                                try
                                {
                                    int serverChecksum = 0;
                                    int checksum = 0;
                                    bool deleteItem = true;
                                    ItemId itemid = new ItemId(deviceItemID);
                                    Microsoft.WindowsMobile.PocketOutlook.Contact deviceContact = new Contact(itemid);
                                    checksum = Convert.ToInt32(Utilities.CalcContactCheckSum(deviceContact));
                                    Hashtable itemsContact = items.itemsContact;
                                    // Without item64, serverChecksum stays 0, so any contact with
                                    // a nonzero checksum causes a prompt.
                                    if (itemsContact["item64"] != null)
                                    {
                                        serverChecksum = Convert.ToInt32(itemsContact["item64"].ToString());
                                    }
                                    // A local checksum of 0 never causes a prompt, so such a
                                    // contact is deleted without asking.
                                    if (((checksum != serverChecksum) && (checksum != 0)))
                                    {
                                        DialogResult result = MessageBox.Show(this.rm.GetString("TRY_DELETE", this.ci) + deviceContact.FileAs.ToString(), "privodex.com", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                                        if (DialogResult.No == result)
                                        {
                                            deleteItem = false;
                                        }
                                    }
                                    if (deleteItem)
                                    {
                                        this.Invoke(new EventHandler(this.UpdateNetworkThreadUI), new object[] { this.rm.GetString("DELETE", this.ci) + deviceContact.FileAs.ToString() });
                                        deviceContact.Delete();
                                        numberDownloaded++;
                                    }
                                    // The pair is recorded even when the user chose to keep the
                                    // contact. A duplicate contactId makes Add throw, which the
                                    // inner catch ignores.
                                    systemIds.Add(items.contactId, items.itemsContact["item1"].ToString());
                                }
                                catch
                                {
                                }
                                // Both continue statements still run the finally block, so the
                                // session is disposed for every item.
                                continue;
                            }
                            catch
                            {
                                continue;
                            }
                            finally
                            {
                                session.Dispose();
                            }
                        }
                        if (systemIds.Count > 0)
                        {
                            this.PrepareDeleteXMLFiles(Constants.UploadItems.Contacts, systemIds);
                            this.UpdateLastPendingItems(fileNamepath, "updateContactAsDeleted", sessionID);
                        }
                    }
                    else
                    {
                        Utilities.DisplayError(Constants.ErrorLevel.ERROR, parseError);
                    }
                }
            }
            catch (Exception exception)
            {
                Utilities.DisplayError(Constants.ErrorLevel.ERROR, 
                    this.rm.GetString("NETWORK_NO_RESPONSE", this.ci) + exception.Message);
            }
            this.threadNetwork.CloseResp();
            return numberDownloaded;
        }

        /// <summary>
        /// Sets a contact's picture from the server. A non-empty url is downloaded into a temporary
        /// file, applied with SetPicture, and the file is then deleted. An empty url sets the
        /// empty.JPG file from the application folder instead. Any exception, including a null url,
        /// is ignored. The return value is always an empty string.
        /// </summary>
        private string DownloadContactPhoto(string sessionID, string url, Microsoft.WindowsMobile.PocketOutlook.Contact contact)
        {
            string str = string.Empty;
            Stream downloadStream = null;
            try
            {
                if (url.Length > 0)
                {
                    this.threadNetwork = new ThreadNetwork(this, url, ThreadNetwork.ConnectionType.MARKUP, null, null);
                    Utilities.Logging("Downloading contact photo at : " + url);
                    // When BlockingDownload returns false, the picture is left unchanged.
                    if (this.threadNetwork.BlockingDownload(out downloadStream))
                    {
                        string path = @"\tempContactPhoto.jpg";
                        Stream toStream = File.Open(path, FileMode.Create, FileAccess.Write, 
                            FileShare.ReadWrite);
                        Utilities.ReadWriteStream(downloadStream, toStream);
                        // The file is closed before SetPicture so that the whole image has been
                        // written when it is read from the path.
                        toStream.Close();
                        contact.SetPicture(path);
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                    }
                }
                else
                {
                    Utilities.Logging("Remove contact photo for : " + contact.FileAs.ToString() + "\r\n" + url);
                    string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                    contact.SetPicture(directoryName + @"\empty.JPG");
                }
            }
            catch
            {
            }
            // This runs after the catch as well, so a failed download still closes the response of
            // the current threadNetwork.
            this.threadNetwork.CloseResp();
            return str;
        }

        /// <summary>
        /// Downloads new and changed contacts from the server and writes them into Pocket Outlook.
        /// It returns how many were stored. Each server item is linked to a device contact through
        /// its item1 ID and a database row, or a new device contact is created. Edits made on both
        /// sides go through a conflict dialog, and the photo is applied. The database row is then
        /// set to status 2 with the final checksum. The handled items are written to
        /// 0SyncUpdate.xml and sent with "updateContactLocalID".
        /// </summary>
        private int DownloadContact(string sessionID)
        {
            Stream downloadStream = null;
            int numberDownloaded = 0;
            bool overwriteAll = false;
            PackedData.PackedCommon syncContact = new PackedData.PackedCommon();
            Contacts contact = new Contacts();
            ArrayList contactList = null;
            ArrayList downloadList = new ArrayList();
            string parseError = null;
            Belvizo.Database db = new Belvizo.Database();
            string fileNamepath = Path.Combine(Utilities.GetDir(), "0SyncUpdate.xml");
            // The sync message is shown before the pending-file check, so it also appears when the
            // method returns early.
            this.Invoke(new EventHandler(this.UpdateNetworkThreadUI), new object[] { 
                this.rm.GetString("SYNC_CONTACT", this.ci)
             });
            // A 0SyncUpdate.xml left from an earlier run is sent first. When that fails, the
            // method returns 0 without downloading.
            if ((File.Exists(fileNamepath) && 
                !this.UpdateLastPendingItems(fileNamepath, "updateContactLocalID", sessionID)))
            {
                return numberDownloaded;
            }
            syncContact.sessionID = sessionID;
            // The request carries only the session ID.
            string xml = PackedData.PackedContacts.downloadContacts(syncContact);
            try
            {
                this.threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, null, xml);
                if (this.threadNetwork.BlockingUpload(out downloadStream))
                {
                    if (Utilities.ParseSyncItems(downloadStream, out parseError, out contactList))
                    {
                        if (downloadStream != null)
                        {
                            downloadStream.Close();
                        }
                        OutlookSession session;
                        Microsoft.WindowsMobile.PocketOutlook.Contact deviceContact;
                        int serverChecksum;
                        int checksum;
                        bool recordItem;
                        ContactDL items;
                        long localId;
                        int linkedId = 0;
                        ItemId itemid;
                        Microsoft.WindowsMobile.PocketOutlook.Contact serverContact;
                        DialogResult result;
                        string photoUrl;
                        foreach (object item in contactList)
                        {
                            // Each item gets a fresh session and fresh working values, so nothing
                            // from the previous contact carries over. The session is disposed
                            // after the item's catch blocks.
                            session = new OutlookSession();
                            deviceContact = null;
                            serverChecksum = 0;
                            checksum = 0;
                            recordItem = true;
                            items = (ContactDL) item;
                            localId = 0L;
                            try
                            {
                                localId = Convert.ToInt64(items.itemsContact["item1"].ToString());
                                bool isNewContact = false;
                                // The loop ends once a device contact is found or created. When
                                // the database row exists but the device contact cannot be opened,
                                // the row is deleted and the loop checks again. Example: item1 is
                                // 42, row 42 exists, but contact 42 fails to open, so row 42 is
                                // removed and the next pass creates a new contact whose new ID,
                                // say 57, becomes localId.
                                while (true)
                                {
                                    if (!db.IsContactExist(localId))
                                    {
                                        deviceContact = new Microsoft.WindowsMobile.PocketOutlook.Contact();
                                        // ContactLookup copies the server fields into the contact
                                        // and sets serverChecksum by ref.
                                        PackedData.PackedContacts.ContactLookup(ref deviceContact, ref serverChecksum, items.itemsContact);
                                        session.Contacts.Items.Add(deviceContact);
                                        checksum = Convert.ToInt32(Utilities.CalcContactCheckSum(deviceContact));
                                        // localId now holds the new device ID, so the database
                                        // updates and the reported item1 below use it instead of
                                        // the server's value.
                                        localId = Convert.ToInt64(deviceContact.ItemId.ToString());
                                        db.InsertContacts(localId);
                                        isNewContact = true;
                                        break;
                                    }
                                    // The linked ID must fit in Int32 for ItemId. Overflow throws
                                    // out to the per-item catch, where the item is reported as an
                                    // error.
                                    linkedId = Convert.ToInt32(localId);
                                    try
                                    {
                                        itemid = new ItemId(linkedId);
                                        deviceContact = new Microsoft.WindowsMobile.PocketOutlook.Contact(itemid);
                                        break;
                                    }
                                    catch
                                    {
                                        db.DeleteContact(localId);
                                    }
                                }
                                if (!isNewContact)
                                {
                                    // This is the local checksum before any server data is
                                    // applied. The comparison below uses it.
                                    checksum = Convert.ToInt32(Utilities.CalcContactCheckSum(deviceContact));
                                    // serverContact is an unsaved copy of the server version, used only
                                    // to show the conflict and, if the user picks No, to add it as
                                    // a separate contact.
                                    serverContact = new Microsoft.WindowsMobile.PocketOutlook.Contact();
                                    PackedData.PackedContacts.ContactLookup(ref serverContact, ref serverChecksum, items.itemsContact);
                                    // ContactLookup puts the server checksum in serverChecksum. A difference
                                    // from the local checksum means both sides changed, and a
                                    // server checksum of 0 is treated as unknown, so there is no
                                    // conflict.
                                    if (checksum != serverChecksum && serverChecksum != 0)
                                    {
                                        // overwriteAll is set once the user cancels a conflict dialog.
                                        // From then on, every later conflict in this run is
                                        // resolved by overwriting the local contact without
                                        // asking.
                                        if (!overwriteAll)
                                        {
                                            // Yes overwrites the local contact with the server
                                            // version. No keeps the local contact and adds the
                                            // server version as a new contact. Any other result
                                            // sets overwriteAll and leaves this contact unchanged,
                                            // but it is still recorded below with its local
                                            // checksum.
                                            frmConflict conflict = new frmConflict(deviceContact, serverContact, frmConflict.ConflictType.contact);
                                            result = conflict.ShowDialog();
                                            if (DialogResult.Yes == result)
                                            {
                                                PackedData.PackedContacts.ContactLookup(ref deviceContact, ref serverChecksum, items.itemsContact);
                                                deviceContact.Update();
                                                checksum = Convert.ToInt32(Utilities.CalcContactCheckSum(deviceContact));
                                                // linkedId holds the linked ID, so the row key is
                                                // unchanged; the value goes back through Int32,
                                                // which the ItemId constructor already required.
                                                localId = linkedId;
                                            }
                                            else if (DialogResult.No == result)
                                            {
                                                session.Contacts.Items.Add(serverContact);
                                                localId = Convert.ToInt64(serverContact.ItemId.ToString());
                                                // From here on localId names the new copy, so the
                                                // server contactid is linked to that copy instead of
                                                // the original.
                                                db.InsertContacts(localId);
                                                // The photo and the checksum below are the copy's.
                                                deviceContact = serverContact;
                                                checksum = Convert.ToInt32(Utilities.CalcContactCheckSum(deviceContact));
                                            }
                                            else
                                            {
                                                overwriteAll = true;
                                            }
                                        }
                                        else
                                        {
                                            // After a cancel, conflicts are handled the same way
                                            // as Yes, without a dialog.
                                            PackedData.PackedContacts.ContactLookup(ref deviceContact, ref serverChecksum, items.itemsContact);
                                            deviceContact.Update();
                                            checksum = Convert.ToInt32(Utilities.CalcContactCheckSum(deviceContact));
                                            localId = linkedId;
                                        }
                                    }
                                    else
                                    {
                                        // No conflict, so the server data is applied directly and
                                        // the checksum is taken after the update.
                                        PackedData.PackedContacts.ContactLookup(ref deviceContact, ref serverChecksum, items.itemsContact);
                                        deviceContact.Update();
                                        checksum = Convert.ToInt32(Utilities.CalcContactCheckSum(deviceContact));
                                        localId = linkedId;
                                    }
                                }
                                // item99 carries the photo URL. DownloadContactPhoto treats an
                                // empty value as "remove photo". Only this branch recomputes the
                                // checksum after the picture changes.
                                if (items.itemsContact["item99"] != null)
                                {
                                    photoUrl = items.itemsContact["item99"].ToString();
                                    this.DownloadContactPhoto(sessionID, photoUrl, deviceContact);
                                    checksum = Convert.ToInt32(Utilities.CalcContactCheckSum(deviceContact));
                                }
                                else if (deviceContact.Picture != null)
                                {
                                    Utilities.Logging("item99-1 = null");
                                    string root = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                                    deviceContact.SetPicture(root + @"\empty.JPG");
                                    Utilities.Logging("item99 = null");
                                }
                                // recordItem is never cleared in this method, so every contact
                                // processed without an exception is recorded.
                                if (recordItem)
                                {
                                    // These keys are the ones GenUpdateXML writes for type 0.
                                    // item1 is the device ID, which may differ from the server's,
                                    // and item64 is written as the last child.
                                    Hashtable hashtable = new Hashtable();
                                    hashtable["contactid"] = items.contactId;
                                    hashtable["item1"] = localId;
                                    hashtable["item64"] = checksum;
                                    db.UpdateContact(localId, "contactid", items.contactId);
                                    // Status 2 marks the contact as synced. The full scan lists it
                                    // again only if its checksum later differs from the one stored
                                    // here.
                                    db.UpdateContact(localId, "status", 2);
                                    db.UpdateContact(localId, "checksum", checksum);
                                    numberDownloaded++;
                                    downloadList.Add(hashtable);
                                    this.Invoke(new EventHandler(this.UpdateNetworkThreadUI), new object[] { this.rm.GetString("ADDING", this.ci) + deviceContact.FileAs.ToString() });
                                }
                            }
                            catch (NullReferenceException)
                            {
                                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "failed to update Contact Item : itemid not found");
                            }
                            catch (Exception)
                            {
                                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, this.rm.GetString("ERROR_UPLOADING", this.ci));
                            }
                            // All exceptions in the item's try are caught, so the session is
                            // disposed for every item.
                            if (session != null)
                            {
                                session.Dispose();
                            }
                        }
                        // The report is written only when at least one contact was stored. If
                        // sending it fails, the file stays and is sent again at the start of the
                        // next call.
                        if (downloadList.Count > 0)
                        {
                            string path = "";
                            this.GenUpdateXML(downloadList, ref path, 0);
                            this.UpdateLastPendingItems(path, "updateContactLocalID", sessionID);
                        }
                    }
                    else
                    {
                        Utilities.DisplayError(Constants.ErrorLevel.ERROR, parseError);
                    }
                }
                // CloseResp is inside the try, so it is skipped when an earlier step throws. The
                // catch below then shows a generic no-response error.
                this.threadNetwork.CloseResp();
            }
            catch (Exception)
            {
                Utilities.DisplayError(Constants.ErrorLevel.ERROR, this.rm.GetString("NETWORK_NO_RESPONSE", this.ci) + " \r\n\r\n");
            }
            return numberDownloaded;
        }
    }
}

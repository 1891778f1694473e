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
        /// Scans every Outlook contact, compares each one with the local database, and fills
        /// ContactsList and the list view with contacts that are new or changed. Any database row
        /// not visited in a complete, uninterrupted scan is deleted at the end.
        /// </summary>
        private void PopulateContactThread()
        {
            try
            {
                // A second refresh started while one is running returns at once; the flag is reset
                // at the end, or by the catch below when an exception escapes.
                if (isContactRunning)
                {
                    return;
                }
                this.Invoke(new EventHandler(FinishThreadProcessing), new object[] { rm.GetString("DEFAULT_REFRESH_CONTACT", ci) });
                isContactRunning = true;
                this.isSearch[5] = true;
                Database database = new Database();
                // Every contact row is marked first, and the rows still marked after the scan are
                // removed by DeleteMarkItems. Moving the mark after the loop, or skipping it,
                // would delete rows for contacts that still exist, or none at all.
                database.MarkAllForDelete("Contact");
                Utilities.Logging("start search contact");
                int num = 0;
                int num2 = 0;
                string str = "0 " + rm.GetString("ITEMS", ci) + ", 0 " + rm.GetString("SELECTED", ci) + ", 0 " + rm.GetString("KBYTES", ci);
                string str2 = "";
                OutlookSession session = new OutlookSession();
                updateSyncDataValue(5, str, true);
                bool flag = false;
                bool capReached = false;
                try
                {
                    int num3 = 0;
                    foreach (Contact contact2 in session.Contacts.Items)
                    {
                        long num4;
                        // The list is capped at 300 entries. Breaking here also skips the final
                        // delete of marked rows, because the guard after the loop checks the cap
                        // flag as well as the error and stop flags.
                        if (Utilities.ContactsList.Count >= 300)
                        {
                            MessageBox.Show(rm.GetString("PRIVODEX_FOUND", ci) + 300 + " " + rm.GetString("FOUND_CONTACT", ci));
                            updateSyncDataValue(5, str, false);
                            capReached = true;
                            break;
                        }
                        // A user stop exits early, and the stop flag then also prevents deleting
                        // rows that were not visited.
                        if (this._bStopSearchData)
                        {
                            updateSyncDataValue(5, str, false);
                            break;
                        }
                        contact2.GetHashCode();
                        Contacts items = new Contacts();
                        // The ItemId is read through its string form and parsed into a long, the
                        // key used for database rows.
                        items.itemID = num4 = Convert.ToInt64(contact2.ItemId.ToString());
                        // Every contact is counted as a fixed 1000 bytes, so the kilobyte figure
                        // equals the number of selected contacts. For example, 37 selected gives
                        // 37000 / 1000 = 37 KB.
                        items.size = 0x3e8;
                        items.name = contact2.FileAs;
                        // -1 means not yet classified. IsContactExist is expected to fill status
                        // and checkSum from the stored row.
                        items.status = -1;
                        // Reading Picture can throw on some contacts, and that is treated as no
                        // photo.
                        try
                        {
                            Size size = contact2.Picture.Size;
                            if ((size.Height > 0) && (contact2.Picture.Width > 0))
                            {
                                items.isPhotoExist = true;
                            }
                        }
                        catch
                        {
                        }
                        // The current checksum is compared with the stored one to find local edits
                        // since the last sync.
                        int num5 = Convert.ToInt32(Utilities.CalcContactCheckSum(contact2));
                        bool flag2 = database.IsContactExist(num4, ref items);
                        if (!flag2)
                        {
                            database.InsertContacts(num4);
                            database.UpdateContact(num4, "checksum", Convert.ToInt32(num5));
                            // Status 1 means selected for upload, and 0 means known but not
                            // selected; both are listed. Status 2 means already synced.
                            items.status = 1;
                        }
                        if ((items.status < 2) && (items.status > -1))
                        {
                            // num3 counts only the contacts inserted in this run, so they go in
                            // from the front of the list in scan order, ahead of anything already
                            // there.
                            Utilities.ContactsList.Insert(num3, items);
                            this.Invoke(new EventHandler(UpdateContactUI), new object[] { items });
                            num3++;
                        }
                        else if (((items.status == 2) && (num5 != items.checkSum)) && (items.checkSum > 0))
                        {
                            Utilities.ContactsList.Insert(num3, items);
                            // The status goes back to 1 in memory before the UI is updated, so the
                            // row appears checked.
                            items.status = 1;
                            database.UpdateContact(num4, "status", 1);
                            database.UpdateContact(num4, "checksum", Convert.ToInt32(num5));
                            this.Invoke(new EventHandler(UpdateContactUI), new object[] { items });
                            num3++;
                        }
                        if (items.status == 1)
                        {
                            num += items.size;
                            num2++;
                        }
                        str = Utilities.ContactsList.Count + " " + rm.GetString("ITEMS", ci) + " , " + num2 + " " + rm.GetString("SELECTED", ci) + ", " + (num / 0x3e8) + " " + rm.GetString("KBYTES", ci);
                        // The status text is refreshed only when the count is a multiple of 10 and
                        // the text has changed, to cut the number of UI calls; the finally block
                        // posts the last value.
                        if ((str2 != str) && ((Utilities.ContactsList.Count % 10) == 0))
                        {
                            updateSyncDataValue(5, str, true);
                            str2 = str;
                        }
                    }
                    // The marked rows are deleted only after a full pass with no exception, no
                    // user stop and no cap, so a partial scan never removes rows.
                    if (!flag && !this._bStopSearchData && !capReached)
                    {
                        database.DeleteMarkItems("Contact");
                    }
                }
                catch (SqlCeException)
                {
                    // Setting the flag here has no effect on the guard above, since that guard has
                    // already run; it records the failure only.
                    flag = true;
                    Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "[SQL contact Exception Error]\n");
                }
                catch (OutOfMemoryException exception)
                {
                    flag = true;
                    Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "Memory Low : [Contact items]\n" + exception.StackTrace);
                }
                catch (Exception exception2)
                {
                    flag = true;
                    Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "[Contact items Error]\n" + exception2.StackTrace);
                }
                finally
                {
                    // Runs on every exit path, including the 300 limit and a user stop, so the
                    // progress indicator always ends up turned off.
                    updateSyncDataValue(5, str, false);
                    if (session != null)
                    {
                        session.Dispose();
                    }
                    // The UI calls can throw if the form is already closing, so they are wrapped
                    // to make sure the worker thread never throws.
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
                isContactRunning = false;
            }
            catch (Exception exception3)
            {
                isContactRunning = false;
                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "[Contact items Error]\n" + exception3.StackTrace);
            }
        }

        private void PopulateLastContactThread()
        {
            if (!isContactRunning)
            {
                this.Invoke(new EventHandler(FinishThreadProcessing), new object[] { rm.GetString("DEFAULT_REFRESH_CONTACT", ci) });
                isContactRunning = true;
                // Replays the contacts recorded in the local database instead of enumerating the
                // whole Outlook store, and lists them without reading checksums or photos.
                Database database = new Database();
                int num = 0;
                int num2 = 0;
                string str = "0 " + rm.GetString("ITEMS", ci) + ", 0 " + rm.GetString("SELECTED", ci) + ", 0 " + rm.GetString("KBYTES", ci);
                OutlookSession session = new OutlookSession();
                updateSyncDataValue(5, str, true);
                try
                {
                    ArrayList syncItemsFromDB = new ArrayList();
                    database.GetSyncItemsFromDB(Constants.UploadItems.Contacts, ref syncItemsFromDB);
                    int count = 0;
                    foreach (Contacts contacts2 in syncItemsFromDB)
                    {
                        if (Utilities.ContactsList.Count >= 300)
                        {
                            MessageBox.Show(rm.GetString("PRIVODEX_FOUND", ci) + 300 + " " + rm.GetString("FOUND_CONTACT", ci));
                            updateSyncDataValue(5, str, false);
                            break;
                        }
                        if (this._bStopSearchData)
                        {
                            updateSyncDataValue(5, str, false);
                            break;
                        }
                        try
                        {
                            // PocketOutlook ItemId takes an int, so a stored itemID above
                            // Int32.MaxValue throws here and that row is skipped by the catch
                            // below.
                            ItemId itemId = new ItemId(Convert.ToInt32(contacts2.itemID));
                            Contacts items = new Contacts();
                            Contact contact = new Contact(itemId);
                            items.itemID = contacts2.itemID;
                            items.name = contact.FileAs;
                            items.size = 0x3e8;
                            Utilities.ContactsList.Insert(count, items);
                            count++;
                            // items is freshly created and its status is never assigned in this
                            // loop, so this branch only runs if Contacts defaults status to 1;
                            // otherwise the selected count and size stay at zero.
                            if (items.status == 1)
                            {
                                num += items.size;
                                num2++;
                            }
                            str = Utilities.ContactsList.Count + " " + rm.GetString("ITEMS", ci) + " , " + num2 + " " + rm.GetString("SELECTED", ci) + ", " + (num / 0x3e8) + " " + rm.GetString("KBYTES", ci);
                            continue;
                        }
                        catch
                        {
                            // A row whose device contact can no longer be opened is skipped
                            // silently, and the rest of the list is still shown.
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
                catch (Exception exception2)
                {
                    Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "[Contact items Error]\n" + exception2.StackTrace);
                }
                finally
                {
                    updateSyncDataValue(5, str, false);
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
                // The list rows are added only after the loop finishes, so the UI fills in one
                // pass instead of row by row.
                updateSyncDataValue(5, str, false);
                // Every entry in the shared ContactsList is pushed again, including entries left
                // over from earlier runs, because the list is not cleared here.
                foreach (Contacts contacts3 in Utilities.ContactsList)
                {
                    this.Invoke(new EventHandler(UpdateContactUI), new object[] { contacts3 });
                }
                isContactRunning = false;
            }
        }

        /// <summary>
        /// Adds one list row per contact, run on the UI thread through Invoke. Status 1 adds a
        /// checked row and counts the contact toward the archive size, status 0 adds an unchecked
        /// row, and any other status adds no row.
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
                        // g_totalSize is cumulative and is never reset here, so calling this again
                        // for the same contact counts its size twice.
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
        /// Writes one XML file holding one element per hashtable, named by syncType: 0 and 2 give
        /// contact, 1 and 3 give calendar, and any other value gives allitem. The path is returned
        /// through filePath.
        /// </summary>
        private void GenUpdateXML(ArrayList listUp, ref string filePath, int syncType)
        {
            string directoryName = Utilities.GetDir();
            // The file name starts with syncType, so type 0 writes 0SyncUpdate.xml, the same file
            // DownloadContact looks for as the pending update.
            string path = Path.Combine(directoryName, syncType + "SyncUpdate.xml");
            // FileMode.Create truncates any file already there, so an earlier batch is
            // overwritten.
            FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            StreamWriter writer = new StreamWriter(stream);
            filePath = path;
            writer.WriteLine("<data>");
            foreach (object obj2 in listUp)
            {
                Hashtable hashtable = (Hashtable) obj2;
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
                // item64 is held back and written after the other fields, so it is always the last
                // child element whatever order the hashtable enumerates in.
                string str2 = "0";
                foreach (DictionaryEntry entry in hashtable)
                {
                    if (entry.Key.ToString() == "item64")
                    {
                        str2 = entry.Value.ToString();
                        continue;
                    }
                    // Keys and values are written without XML escaping, so a value containing < or
                    // & makes the file malformed.
                    string str3 = "<" + entry.Key.ToString() + ">" + entry.Value.ToString() + "</" + entry.Key.ToString() + ">";
                    writer.WriteLine(str3);
                }
                if (hashtable.ContainsKey("item64"))
                {
                    string str4 = "<item64>" + str2 + "</item64>";
                    writer.WriteLine(str4);
                }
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
            writer.Close();
            stream.Close();
        }

        /// <summary>
        /// Fetches the calendar items deleted on the server and removes them from the device.
        /// Before each removal it asks the user if the local checksum differs from the server's. It
        /// returns the number of items actually deleted.
        /// </summary>
        private int DownloadDeleteCalendar(string sessionID)
        {
            Stream downloadStream = null;
            int numberDownloaded = 0;
            PackedData.PackedCommon syncCalendar = new PackedData.PackedCommon();
            Calendar cal = new Calendar();
            Appointment appointment = null;
            Microsoft.WindowsMobile.PocketOutlook.Task task = null;
            OutlookSession session = null;
            ArrayList items = null;
            string syncRespNominal = null;
            string fileNamepath = Path.Combine(Utilities.GetDir(), "SyncDeleteCalendar.xml");
            // A delete file left from an earlier run must be confirmed with the server first. If
            // that fails, this call does nothing, so the same deletions are not reported twice.
            if ((File.Exists(fileNamepath) && !UpdateLastPendingItems(fileNamepath, 
                "updateCalendarAsDeleted", sessionID)))
            {
                return numberDownloaded;
            }
            syncCalendar.sessionID = sessionID;
            // cal is used here only to build the request, and it is replaced by each parsed item
            // below.
            string xml = cal.downloadDeleteCalendar(syncCalendar);
            try
            {
                session = new OutlookSession();
                this.threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, 
                    ThreadNetwork.ConnectionType.MARKUP, null, xml);
                if (this.threadNetwork.BlockingUpload(out downloadStream))
                {
                    if (Utilities.ParseSyncItems(downloadStream, out syncRespNominal, out items))
                    {
                        if (downloadStream != null)
                        {
                            downloadStream.Close();
                        }
                        Hashtable systemIds = new Hashtable();
                        foreach (object obj2 in items)
                        {
                            try
                            {
                                cal = (Calendar) obj2;
                                ItemId itemid = null;
                                itemid = new ItemId((int) cal.itemID);
                                int num3 = 0;
                                int num4 = 0;
                                bool flag = true;
                                int calendarTypeID = cal.calendarTypeID;
                                // Type 1 is a task and every other type is an appointment, and
                                // each is opened and checksummed as that kind.
                                if (calendarTypeID == 1)
                                {
                                    task = new Microsoft.WindowsMobile.PocketOutlook.Task(itemid);
                                    num3 = Utilities.CalcCalendarCheckSum(task, 1);
                                    num4 = cal.checkSum;
                                    // A checksum mismatch means the item changed locally, so the
                                    // user is asked before it is deleted. Matching checksums
                                    // delete without asking.
                                    if (((num3 != num4) && (DialogResult.No == 
                                        MessageBox.Show(this.rm.GetString("TRY_DELETE_CAL", 
                                            this.ci) + task.Subject.ToString() + 
                                            ", Do you wish to continue?", "Delete Calendar", 
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, 
                                            MessageBoxDefaultButton.Button1))))
                                    {
                                        flag = false;
                                    }
                                    if (flag)
                                    {
                                        this.Invoke(new EventHandler(this.UpdateNetworkThreadUI), new object[] { this.rm.GetString("DELETE", this.ci) + task.Subject.ToString() });
                                        task.Delete();
                                        numberDownloaded++;
                                    }
                                    // The ID is recorded even when the user keeps the item, so the
                                    // server is still told that the deletion was handled.
                                    systemIds.Add(cal.calendarID, cal.itemID);
                                }
                                else
                                {
                                    appointment = new Appointment(itemid);
                                    num3 = Utilities.CalcCalendarCheckSum(appointment, 0);
                                    num4 = cal.checkSum;
                                    if (((num3 != num4) && (DialogResult.No == 
                                        MessageBox.Show(this.rm.GetString("TRY_DELETE_CAL", 
                                            this.ci) + appointment.Subject.ToString() + 
                                            ", Do you wish to continue?", "Delete Calendar", 
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, 
                                            MessageBoxDefaultButton.Button1))))
                                    {
                                        flag = false;
                                    }
                                    if (flag)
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
                        if (systemIds.Count > 0)
                        {
                            this.PrepareDeleteXMLFiles(Constants.UploadItems.Calendar, systemIds);
                            // Reports the recorded IDs through the file written just above, which
                            // is the same path checked at the start of the next run.
                            this.UpdateLastPendingItems(fileNamepath, 
                                "updateCalendarAsDeleted", sessionID);
                        }
                    }
                    else
                    {
                        Utilities.DisplayError(Constants.ErrorLevel.ERROR, syncRespNominal);
                    }
                }
                // This is not reached when parsing throws into the catch below, so in that case
                // the response stays open.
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
        /// The contact version of DownloadDeleteCalendar: it deletes server-removed contacts from
        /// the device, asking first when the local checksum differs from the server's item64.
        /// </summary>
        private int DownloadDeletedContact(string sessionID)
        {
            int numberDownloaded = 0;
            PackedData.PackedCommon syncCalendar = new PackedData.PackedCommon();
            Contacts contact = new Contacts();
            Stream downloadStream = null;
            ArrayList customerlist = null;
            string syncRespNominal = null;
            string fileNamepath = Path.Combine(Utilities.GetDir(), "SyncDeleteContacts.xml");
            if ((File.Exists(fileNamepath) && !UpdateLastPendingItems(fileNamepath, "updateContactAsDeleted", sessionID)))
            {
                return numberDownloaded;
            }
            syncCalendar.sessionID = sessionID;
            string xml = PackedData.PackedContacts.downloadDeleteContats(syncCalendar);
            try
            {
                this.threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, null, xml);
                if (this.threadNetwork.BlockingUpload(out downloadStream))
                {
                    if (Utilities.ParseSyncItems(downloadStream, out syncRespNominal, out customerlist))
                    {
                        if (downloadStream != null)
                        {
                            downloadStream.Close();
                        }
                        Hashtable systemIds = new Hashtable();
                        foreach (object obj2 in customerlist)
                        {
                            // A new OutlookSession is created for every item and disposed when
                            // the item is done.
                            OutlookSession session = new OutlookSession();
                            ContactDL items = (ContactDL) obj2;
                            long num2 = 0L;
                            try
                            {
                                // item1 holds the device ItemId. A value that is missing or does
                                // not parse skips the item.
                                num2 = Convert.ToInt64(items.itemsContact["item1"].ToString());
                                int deviceItemID = Convert.ToInt32(num2);
                                try
                                {
                                    int num4 = 0;
                                    int num5 = 0;
                                    bool flag = true;
                                    ItemId itemid = new ItemId(deviceItemID);
                                    Microsoft.WindowsMobile.PocketOutlook.Contact contact2 = new Contact(itemid);
                                    num5 = Convert.ToInt32(Utilities.CalcContactCheckSum(contact2));
                                    Hashtable itemsContact = items.itemsContact;
                                    if (itemsContact["item64"] != null)
                                    {
                                        num4 = Convert.ToInt32(itemsContact["item64"].ToString());
                                    }
                                    // A local checksum of 0 is treated as unknown, so the contact
                                    // is deleted without asking.
                                    if (((num5 != num4) && (num5 != 0)))
                                    {
                                        DialogResult result = MessageBox.Show(this.rm.GetString("TRY_DELETE", this.ci) + contact2.FileAs.ToString(), "privodex.com", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                                        if (DialogResult.No == result)
                                        {
                                            flag = false;
                                        }
                                    }
                                    if (flag)
                                    {
                                        this.Invoke(new EventHandler(this.UpdateNetworkThreadUI), new object[] { this.rm.GetString("DELETE", this.ci) + contact2.FileAs.ToString() });
                                        contact2.Delete();
                                        numberDownloaded++;
                                    }
                                    // This is recorded whether or not the contact was deleted. If
                                    // the contact no longer exists on the device, the constructor
                                    // throws and no ID is recorded.
                                    systemIds.Add(items.contactId, items.itemsContact["item1"].ToString());
                                }
                                catch
                                {
                                }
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
                        Utilities.DisplayError(Constants.ErrorLevel.ERROR, syncRespNominal);
                    }
                }
            }
            catch (Exception exception)
            {
                Utilities.DisplayError(Constants.ErrorLevel.ERROR, 
                    this.rm.GetString("NETWORK_NO_RESPONSE", this.ci) + exception.Message);
            }
            // This runs even after an exception. It assumes threadNetwork was assigned, so a
            // failure before it was set would leave the previous connection referenced.
            this.threadNetwork.CloseResp();
            return numberDownloaded;
        }

        /// <summary>
        /// Sets a contact's picture from the given URL. An empty URL clears the picture by setting
        /// empty.JPG from the program directory. It always returns an empty string.
        /// </summary>
        private string DownloadContactPhoto(string sessionID, string url, Microsoft.WindowsMobile.PocketOutlook.Contact items)
        {
            string str = string.Empty;
            Stream downloadStream = null;
            try
            {
                if (url.Length > 0)
                {
                    this.threadNetwork = new ThreadNetwork(this, url, ThreadNetwork.ConnectionType.MARKUP, null, null);
                    Utilities.Logging("Downloading contact photo at : " + url);
                    if (this.threadNetwork.BlockingDownload(out downloadStream))
                    {
                        // A fixed file in the root is used as a staging file because SetPicture
                        // takes a path; it is deleted once the picture is set.
                        string path = @"\tempContactPhoto.jpg";
                        Stream toStream = File.Open(path, FileMode.Create, FileAccess.Write, 
                            FileShare.ReadWrite);
                        Utilities.ReadWriteStream(downloadStream, toStream);
                        toStream.Close();
                        items.SetPicture(path);
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                    }
                }
                else
                {
                    Utilities.Logging("Remove contact photo for : " + items.FileAs.ToString() + "\r\n" + url);
                    string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                    items.SetPicture(directoryName + @"\empty.JPG");
                }
            }
            catch
            {
            }
            // threadNetwork is reassigned only when url is non-empty, so for an empty URL this
            // closes whatever connection was last assigned.
            this.threadNetwork.CloseResp();
            return str;
        }

        /// <summary>
        /// Downloads server contacts and merges them into Outlook, either adding new contacts or
        /// updating linked ones, asking the user to resolve conflicts. It then sends the resulting
        /// local IDs and checksums back through 0SyncUpdate.xml. Returns the number of contacts
        /// stored.
        /// </summary>
        private int DownloadContact(string sessionID)
        {
            Stream downloadStream = null;
            int numberDownloaded = 0;
            bool flag = false;
            PackedData.PackedCommon syncContact = new PackedData.PackedCommon();
            Contacts contact = new Contacts();
            ArrayList customerlist = null;
            ArrayList downloadList = new ArrayList();
            string syncRespNominal = null;
            Belvizo.Database db = new Belvizo.Database();
            string fileNamepath = Path.Combine(Utilities.GetDir(), "0SyncUpdate.xml");
            this.Invoke(new EventHandler(this.UpdateNetworkThreadUI), new object[] { 
                this.rm.GetString("SYNC_CONTACT", this.ci)
             });
            // An unconfirmed 0SyncUpdate.xml from an earlier run must be sent first, so the server
            // has the local IDs before more contacts arrive. If sending fails, nothing is
            // downloaded.
            if ((File.Exists(fileNamepath) && 
                !this.UpdateLastPendingItems(fileNamepath, "updateContactLocalID", sessionID)))
            {
                return numberDownloaded;
            }
            syncContact.sessionID = sessionID;
            string xml = PackedData.PackedContacts.downloadContats(syncContact);
            try
            {
                this.threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, null, xml);
                if (this.threadNetwork.BlockingUpload(out downloadStream))
                {
                    if (Utilities.ParseSyncItems(downloadStream, out syncRespNominal, out customerlist))
                    {
                        if (downloadStream != null)
                        {
                            downloadStream.Close();
                        }
                        OutlookSession session;
                        Microsoft.WindowsMobile.PocketOutlook.Contact contact2;
                        int num2;
                        int num3;
                        bool flag2;
                        ContactDL items;
                        long num4;
                        int num5 = 0;
                        ItemId itemid;
                        Microsoft.WindowsMobile.PocketOutlook.Contact contact3;
                        DialogResult result;
                        string str3;
                        foreach (object obj2 in customerlist)
                        {
                            session = new OutlookSession();
                            contact2 = null;
                            num2 = 0;
                            num3 = 0;
                            flag2 = true;
                            items = (ContactDL) obj2;
                            num4 = 0L;
                            try
                            {
                                num4 = Convert.ToInt64(items.itemsContact["item1"].ToString());
                                bool isNewContact = false;
                                // A linked ID whose device contact no longer exists has its
                                // database row removed, and the loop then runs again and falls
                                // into the add-new branch. So a stale link becomes a new contact
                                // instead of an error.
                                while (true)
                                {
                                    if (!db.IsContactExist(num4))
                                    {
                                        contact2 = new Microsoft.WindowsMobile.PocketOutlook.Contact();
                                        PackedData.PackedContacts.ContactLookup(ref contact2, ref num2, items.itemsContact);
                                        session.Contacts.Items.Add(contact2);
                                        num3 = Convert.ToInt32(Utilities.CalcContactCheckSum(contact2));
                                        // The ItemId exists only after the Add call, so the
                                        // database row is keyed by the new local ID.
                                        num4 = Convert.ToInt64(contact2.ItemId.ToString());
                                        db.InsertContacts(num4);
                                        isNewContact = true;
                                        break;
                                    }
                                    num5 = Convert.ToInt32(num4);
                                    try
                                    {
                                        itemid = new ItemId(num5);
                                        contact2 = new Microsoft.WindowsMobile.PocketOutlook.Contact(itemid);
                                        break;
                                    }
                                    catch
                                    {
                                        db.DeleteContact(num4);
                                    }
                                }
                                if (!isNewContact)
                                {
                                    num3 = Convert.ToInt32(Utilities.CalcContactCheckSum(contact2));
                                    // contact3 is an unsaved copy of the server version, used only
                                    // to show the conflict and, if the user picks No, to add it as
                                    // a separate contact.
                                    contact3 = new Microsoft.WindowsMobile.PocketOutlook.Contact();
                                    PackedData.PackedContacts.ContactLookup(ref contact3, ref num2, items.itemsContact);
                                    // ContactLookup puts the server checksum in num2. A difference
                                    // from the local checksum means both sides changed, and a
                                    // server checksum of 0 is treated as unknown, so there is no
                                    // conflict.
                                    if (num3 != num2 && num2 != 0)
                                    {
                                        // flag is set once the user cancels a conflict dialog.
                                        // From then on, every later conflict in this run is
                                        // resolved by overwriting the local contact without
                                        // asking.
                                        if (!flag)
                                        {
                                            frmConflict conflict = new frmConflict(contact2, contact3, frmConflict.ConflictType.contact);
                                            result = conflict.ShowDialog();
                                            // Yes means the server version overwrites the local
                                            // contact. No means both are kept, with the server
                                            // copy added as a new contact.
                                            if (DialogResult.Yes == result)
                                            {
                                                PackedData.PackedContacts.ContactLookup(ref contact2, ref num2, items.itemsContact);
                                                contact2.Update();
                                                num3 = Convert.ToInt32(Utilities.CalcContactCheckSum(contact2));
                                                // num5 holds the linked ID, so the row key is
                                                // unchanged; the value goes back through Int32,
                                                // which the ItemId constructor already required.
                                                num4 = Convert.ToInt64(num5);
                                            }
                                            else if (DialogResult.No == result)
                                            {
                                                session.Contacts.Items.Add(contact3);
                                                num4 = Convert.ToInt64(contact3.ItemId.ToString());
                                                // From here on num4 names the new copy, so the
                                                // server contactid is linked to that copy instead of
                                                // the original.
                                                db.InsertContacts(num4);
                                                // The photo and the checksum below are the copy's.
                                                contact2 = contact3;
                                                num3 = Convert.ToInt32(Utilities.CalcContactCheckSum(contact2));
                                            }
                                            else
                                            {
                                                flag = true;
                                            }
                                        }
                                        else
                                        {
                                            PackedData.PackedContacts.ContactLookup(ref contact2, ref num2, items.itemsContact);
                                            contact2.Update();
                                            num3 = Convert.ToInt32(Utilities.CalcContactCheckSum(contact2));
                                            num4 = Convert.ToInt64(num5);
                                        }
                                    }
                                    else
                                    {
                                        PackedData.PackedContacts.ContactLookup(ref contact2, ref num2, items.itemsContact);
                                        contact2.Update();
                                        num3 = Convert.ToInt32(Utilities.CalcContactCheckSum(contact2));
                                        num4 = Convert.ToInt64(num5);
                                    }
                                }
                                if (items.itemsContact["item99"] != null)
                                {
                                    str3 = items.itemsContact["item99"].ToString();
                                    this.DownloadContactPhoto(sessionID, str3, contact2);
                                    // Setting the picture changes the checksum, so it is computed
                                    // again. Otherwise the next scan would see the contact as
                                    // locally changed and upload it again.
                                    num3 = Convert.ToInt32(Utilities.CalcContactCheckSum(contact2));
                                }
                                else if (contact2.Picture != null)
                                {
                                    Utilities.Logging("item99-1 = null");
                                    string root = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                                    contact2.SetPicture(root + @"\empty.JPG");
                                    Utilities.Logging("item99 = null");
                                }
                                // flag2 is never cleared in this method, so every contact
                                // processed without an exception is recorded.
                                if (flag2)
                                {
                                    Hashtable hashtable3 = new Hashtable();
                                    // These values become the XML reply. item64 is written last by
                                    // GenUpdateXML.
                                    hashtable3["contactid"] = items.contactId;
                                    hashtable3["item1"] = num4;
                                    hashtable3["item64"] = num3;
                                    db.UpdateContact(num4, "contactid", items.contactId);
                                    // Status 2 marks the contact as synced, so the next scan shows
                                    // it again only if its checksum changes.
                                    db.UpdateContact(num4, "status", 2);
                                    db.UpdateContact(num4, "checksum", num3);
                                    numberDownloaded++;
                                    downloadList.Add(hashtable3);
                                    this.Invoke(new EventHandler(this.UpdateNetworkThreadUI), new object[] { this.rm.GetString("ADDING", this.ci) + contact2.FileAs.ToString() });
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
                            if (session != null)
                            {
                                session.Dispose();
                            }
                        }
                        if (downloadList.Count > 0)
                        {
                            string str2 = "";
                            // syncType 0 writes 0SyncUpdate.xml, the same file checked at the
                            // start, so a failed send is retried on the next run.
                            this.GenUpdateXML(downloadList, ref str2, 0);
                            this.UpdateLastPendingItems(str2, "updateContactLocalID", sessionID);
                        }
                    }
                    else
                    {
                        Utilities.DisplayError(Constants.ErrorLevel.ERROR, syncRespNominal);
                    }
                }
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

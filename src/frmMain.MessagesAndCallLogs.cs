/*
 * Keeps the main form's message, call-log and audio lists in step with the phone and with a local
 * SQL CE database. Each Get method clears its list view and the matching shared Utilities list on
 * the calling thread, then starts a worker thread. The workers read MAPI message stores or the
 * phone call log, compare each item with stored rows, insert new ones, and hand the results back
 * through Invoke so that list views change only on the UI thread. The workers share running flags
 * taken under a lock, the _bStopSearchData stop flag, the isSearch array, msgLine2 and
 * g_totalSize, which the UI handlers raise by the size of each checked item.
 */
namespace Belvizo
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.Windows.Forms;
    using Microsoft.WindowsMobile.PocketOutlook; 
    using Belvizo.Interfaces;
    using System.Threading;
    using MAPIdotnet;
    using System.Diagnostics;
    using System.Resources;
    using System.Runtime.InteropServices;
    using Belvizo;

    public partial class frmMain : Form, INetworkListener
    {
        /// <summary>
        /// Has the EventHandler signature, so it can be passed to Invoke. The sender must be the
        /// ListView to empty; any other sender makes the cast yield null and the Clear call throw.
        /// </summary>
        private void ClearListViewUI(object sender, EventArgs e)
        {
            ListView listView = sender as ListView;
            listView.Items.Clear();
        }

        /// <summary>
        /// Adds one audio file row from the Gallery passed as sender. Status 1 adds a checked row
        /// and adds the file size to g_totalSize, so two such files of 1200 and 800 bytes raise it
        /// by 2000. Status 0 adds an unchecked row. Any other status adds no row, but the
        /// placeholder and archive total are still refreshed. Any exception, such as a sender that
        /// is not a Gallery, is swallowed.
        /// </summary>
        private void UpdateAudioUI(object sender, EventArgs e)
        {
            try
            {
                Gallery audio = (Gallery)sender;
                ListViewItem item = new ListViewItem(audio.fileName);
                item.ImageIndex = 9;
                if (audio.status == 1)
                {
                    lvAudio.Items.Add(item).Checked = true;
                    g_totalSize += (int)audio.size;
                }
                else if (audio.status == 0)
                {
                    lvAudio.Items.Add(item).Checked = false;
                }
                ToggleNoItemDisplay(lvAudio, rm.GetString("DEFAULT_REFRESH_AUDIO", ci));
                UpdateArchiveStatus(g_totalSize);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the view and Utilities.AudioList before the worker starts, so the worker begins
        /// from empty lists. The method returns at once, and rows arrive later through the worker.
        /// </summary>
        private void GetAudioFiles()
        {
            try
            {
                lvAudio.Items.Clear();
                Utilities.AudioList.Clear();
                ToggleNoItemDisplay(lvAudio, rm.GetString("DEFAULT_REFRESH_AUDIO", ci));
                Thread thread = new Thread(new ThreadStart(PopulateAudioThread));
                thread.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds one message row from a Messages object. The row is inserted at index 0, so messages
        /// passed in oldest-first order end up newest at the top. A row in INBOX shows the sender
        /// name and the text. Any other folder puts the message text in both columns.
        /// </summary>
        private void UpdateMessageUI(Messages msg)
        {
            try
            {
                ListViewItem item = null;
                // Upper-casing lets "Inbox" and "INBOX" take the same branch. The scan in
                // PopulateFolders already stores folder names in upper case.
                string direction = msg.MsgDirection.ToUpper();
                string[] columns = new string[2];
                if (direction == "INBOX")
                {
                    columns[0] = msg.senderName;
                    columns[1] = msg.Data;
                    item = new ListViewItem(columns);
                }
                else
                {
                    columns[0] = columns[1] = msg.Data;
                    item = new ListViewItem(columns);
                }
                // Picks an image per message type, using the first of each pair for INBOX and the
                // second for any other folder: SMS uses 3 or 4, MMS uses 5 or 6, and every other
                // type uses 7 or 8. For example, type "mms" in "SENT ITEMS" gets 6.
                if (msg.MessageType.ToUpper() == "SMS")
                {
                    item.ImageIndex = direction == "INBOX" ? 3 : 4;
                }
                else if (msg.MessageType.ToUpper() == "MMS")
                {
                    item.ImageIndex = direction == "INBOX" ? 5 : 6;
                }
                else if (direction == "INBOX")
                {
                    item.ImageIndex = 7;
                }
                else
                {
                    item.ImageIndex = 8;
                }
                // Only status 1 (checked, counted in g_totalSize) and status 0 (unchecked) produce
                // a row. The archive status and placeholder are refreshed whether or not a row was
                // added.
                if (msg.status == 1)
                {
                    lvMessages.Items.Insert(0, item).Checked = true;
                    g_totalSize += msg.size;
                }
                else if (msg.status == 0)
                {
                    lvMessages.Items.Insert(0, item).Checked = false;
                }
                UpdateArchiveStatus(g_totalSize);
                ToggleNoItemDisplay(lvMessages, rm.GetString("DEFAULT_REFRESH_MSG", ci));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like UpdateMessageUI but takes the Messages as the EventHandler sender, so it can
        /// run through Invoke. For outgoing messages, the first column lists the recipients instead
        /// of repeating the text.
        /// </summary>
        private void UpdateMessagesUI(object sender, EventArgs e)
        {
            try
            {
                Messages msg = (Messages)sender;
                ListViewItem item = null;
                string direction = msg.MsgDirection.ToUpper();
                string[] columns = new string[2];
                if (direction == "INBOX")
                {
                    columns[0] = msg.senderName;
                    columns[1] = msg.Data;
                    item = new ListViewItem(columns);
                }
                else
                {
                    List<string> recipients = msg.GetRecipients();
                    string recipientText = "";
                    // Empty recipient names are skipped, and each name keeps a trailing comma.
                    // Recipients "A", "" and "B" give "A,B,".
                    foreach (string recipient in recipients)
                    {
                        if (recipient.Length > 0)
                        {
                            recipientText = recipientText + recipient + ",";
                        }
                    }
                    columns[0] = recipientText;
                    columns[1] = msg.Data;
                    item = new ListViewItem(columns);
                }
                if (msg.MessageType.ToUpper() == "SMS")
                {
                    item.ImageIndex = direction == "INBOX" ? 3 : 4;
                }
                else if (msg.MessageType.ToUpper() == "MMS")
                {
                    item.ImageIndex = direction == "INBOX" ? 5 : 6;
                }
                else if (direction == "INBOX")
                {
                    item.ImageIndex = 7;
                }
                else
                {
                    item.ImageIndex = 8;
                }
                if (msg.status == 1)
                {
                    lvMessages.Items.Insert(0, item).Checked = true;
                    g_totalSize += msg.size;
                }
                else if (msg.status == 0)
                {
                    lvMessages.Items.Insert(0, item).Checked = false;
                }
                UpdateArchiveStatus(g_totalSize);
                ToggleNoItemDisplay(lvMessages, rm.GetString("DEFAULT_REFRESH_MSG", ci));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Bulk loader that runs on the UI thread through Invoke, with the sender being a
        /// List&lt;Messages&gt;. Rows are appended in list order, so an ascending date sort is kept
        /// on screen. It tracks three counts: itemCount for messages visited, selectedCount for
        /// status-1 messages added, and totalSize for the sizes of every visited message whatever
        /// its status. Only the status-1 sizes go into g_totalSize.
        /// </summary>
        private void UpdateMessagesUIList(object sender, EventArgs e)
        {
            try
            {
                int itemCount = 0;
                int selectedCount = 0;
                int totalSize = 0;
                List<Messages> messages = sender as List<Messages>;
                // If the sender is not a List<Messages>, the list is null and the foreach throws.
                // The catch then swallows it, and no rows are shown.
                foreach (object entry in messages)
                {
                    Messages msg = entry as Messages;
                    ListViewItem item = null;
                    string direction = msg.MsgDirection.ToUpper();
                    string[] columns = new string[2];
                    // The size is added before the status check, so the kilobyte figure also
                    // includes unchecked messages and messages that get no row.
                    totalSize += msg.size;
                    if (direction == "INBOX")
                    {
                        columns[0] = msg.senderName;
                        columns[1] = msg.Data;
                        item = new ListViewItem(columns);
                    }
                    else
                    {
                        List<string> recipients = msg.GetRecipients();
                        string recipientText = "";
                        foreach (string recipient in recipients)
                        {
                            if (recipient.Length > 0)
                            {
                                recipientText = recipientText + recipient + ",";
                            }
                        }
                        // The trailing comma is trimmed here, so "A,B," shows as "A,B".
                        recipientText = recipientText.TrimEnd(new char[] { ',' });
                        columns[0] = recipientText;
                        columns[1] = msg.Data;
                        item = new ListViewItem(columns);
                    }
                    if (msg.MessageType.ToUpper() == "SMS")
                    {
                        item.ImageIndex = direction == "INBOX" ? 3 : 4;
                    }
                    else if (msg.MessageType.ToUpper() == "MMS")
                    {
                        item.ImageIndex = direction == "INBOX" ? 5 : 6;
                    }
                    else if (direction == "INBOX")
                    {
                        item.ImageIndex = 7;
                    }
                    else
                    {
                        item.ImageIndex = 8;
                    }
                    if (msg.status == 1)
                    {
                        lvMessages.Items.Add(item).Checked = true;
                        g_totalSize += msg.size;
                        selectedCount++;
                    }
                    else if (msg.status == 0)
                    {
                        lvMessages.Items.Add(item).Checked = false;
                    }
                    // The post-increment tests the count before it grows, so the view refreshes at
                    // the 1st, 11th, 21st message and so on. Refresh forces a repaint, so the list
                    // visibly grows during a long load on the UI thread.
                    if (itemCount++ % 10 == 0)
                    {
                        ToggleNoItemDisplay(lvMessages, rm.GetString("DEFAULT_REFRESH_MSG", ci));
                        lvMessages.Refresh();
                    }
                    // Stops adding once the number of checked messages reaches
                    // Constants.MAX_MSG_COUNTER, after telling the user how many were found.
                    if (selectedCount == Constants.MAX_MSG_COUNTER)
                    {
                        MessageBox.Show(rm.GetString("PRIVODEX_FOUND", ci) + selectedCount + " " + rm.GetString("FOUND_MESSAGE", ci));
                        msgLine2 = selectedCount + " " + rm.GetString("ITEMS", ci) + ", " + Constants.MAX_MSG_COUNTER + " " + rm.GetString("SELECTED", ci) + ", " + (totalSize / 1000) + " " + rm.GetString("KBYTES", ci);
                        break;
                    }
                    // Honors the stop flag after each message. It pushes the current msgLine2 to
                    // sync slot 1 with the in-progress flag false, then leaves the loop.
                    if (_bStopSearchData)
                    {
                        updateSyncDataValue(1, msgLine2, false);
                        break;
                    }
                }
                // The integer division drops the remainder: 25 items, 3 selected and a totalSize
                // of 4500 read as 25 items, 3 selected, 4 kilobytes in the localized words.
                msgLine2 = itemCount + " " + rm.GetString("ITEMS", ci) + ", " + selectedCount + " " + rm.GetString("SELECTED", ci) + ", " + (totalSize / 1000) + " " + rm.GetString("KBYTES", ci);
                UpdateArchiveStatus(g_totalSize);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Worker for the message scan. It loads the stored message rows, walks the Inbox and Sent
        /// Items folders of each MAPI store, and collects the messages whose status is 0 or 1. It
        /// then sorts them oldest first, copies them into Utilities.MessageList and hands that list
        /// to UpdateMessagesUIList on the UI thread. A second call while a scan is running does
        /// nothing.
        /// </summary>
        private void PopulateMessageThread()
        {
            try
            {
                // The flag stops a second scan from starting while one is running. The check and
                // the set are one step under the lock, so two threads cannot both pass.
                bool running;
                lock (this)
                {
                    running = isMessagesRunning;
                    isMessagesRunning = true;
                }
                if (!running)
                {
                    // The message scan uses index 1 of isSearch, and the call-log scan uses index
                    // 0.
                    isSearch[1] = true;
                    List<Messages> foundMessages = new List<Messages>();
                    try
                    {
                        Database db = new Database();
                        db.OpenCn();
                        // Marks the stored SMS rows through the database, the same first step the
                        // call-log scans take before deleting marked rows.
                        db.MarkAllForDelete("SMS");
                        Utilities.Logging("start search message");
                        msgLine2 = "0 " + rm.GetString("ITEMS", ci) + ", 0 " + rm.GetString("SELECTED", ci) + ", 0 " + rm.GetString("KBYTES", ci);
                        // Slot 1 of the sync display is the message scan. The true flag shows it
                        // as in progress, and later calls pass false.
                        updateSyncDataValue(1, msgLine2, true);
                        // Invoke blocks this worker until the handler has run on the UI thread.
                        // The string goes in as the handler's sender.
                        Invoke(new EventHandler(FinishThreadProcessing), new object[] { rm.GetString("DEFAULT_REFRESH_MSG", ci) });
                        try
                        {
                            List<Messages> dbMessages = new List<Messages>();
                            // PopulateFolders looks messages up in this list with BinarySearch, so
                            // it must be sorted in the order that the Messages comparison uses. A
                            // lookup that misses treats a known message as new and inserts it
                            // again.
                            db.LoadMessage(dbMessages);
                            for (int i = 0, count = stores.Length; i < count; i++)
                            {
                                IMAPIMsgStore store = stores[i];
                                PopulateFolders(store.RootFolder.OpenFolder(), foundMessages, dbMessages);
                            }
                        }
                        catch
                        {
                            Utilities.Logging("exception raised!!!");
                        }
                        db.CloseCn();
                        Invoke(new EventHandler(FinishThreadProcessing), new object[] { "" });
                        Invoke(new EventHandler(UpdateEmptyMessagesUI));
                    }
                    catch
                    {
                    }
                    // PopulateFolders puts each message at the front of the list, which reverses
                    // its ascending delivery order. Sorting on dateTime restores oldest-first
                    // order: messages from 10:00, 11:00 and 12:00 arrive as 12, 11, 10 and leave
                    // as 10, 11, 12.
                    foundMessages.Sort((p1, p2) => p1.dateTime.CompareTo(p2.dateTime));
                    int msgCounter = 0;
                    // Appends to the shared list that GetAllMessages cleared before starting this
                    // thread.
                    foundMessages.ForEach(delegate(Messages msg)
                    {
                        msgCounter++;
                        Utilities.MessageList.Add(msg);
                    });
                    Utilities.Logging("start populating....");
                    // Passes the shared list as the sender. The worker waits here until every row
                    // has been added on the UI thread.
                    Invoke(new EventHandler(UpdateMessagesUIList), new object[] { Utilities.MessageList });
                    // The flag is cleared only after the UI load, so a refresh asked for during
                    // the load finds the scan still running and exits.
                    isMessagesRunning = false;
                    updateSyncDataValue(1, msgLine2, false);
                    Utilities.Logging("end search message = " + Utilities.MessageList.Count);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handler for a folder notification: opens the new folder and shows its display name with
        /// the event flags in a message box.
        /// </summary>
        private void smsStore_FolderEvent(IMAPIFolderID newFolderID, IMAPIFolderID oldFolderID, EEventMask flags)
        {
            IMAPIFolder folder = newFolderID.OpenFolder();
            MessageBox.Show(folder.DisplayName, "Folder event: " + flags.ToString());
        }

        /// <summary>
        /// Records the message only when its parent folder's name starts with "SENT ITEMS" or
        /// "INBOX", ignoring case. Because this is a prefix test, a name such as "Inbox 2" also
        /// qualifies.
        /// </summary>
        private void smsStore_MessageEvent(IMAPIMessageID newMessageID, IMAPIMessageID oldMessageID, EEventMask messageFlags)
        {
            newMessageID.OpenMessage();
            if (newMessageID.ParentFolder.OpenFolder().DisplayName.ToUpper().StartsWith("SENT ITEMS") || newMessageID.ParentFolder.OpenFolder().DisplayName.ToUpper().StartsWith("INBOX"))
            {
                AddNewMessagetoBD(newMessageID);
            }
        }

        /// <summary>
        /// Handler for a new-message notification: shows the subject and sender in a message box,
        /// with the flags in the title.
        /// </summary>
        private void smsStore_NewMessage(IMAPIMessageID newMessageID, EMessageFlags flags)
        {
            IMAPIMessage message = newMessageID.OpenMessage();
            string text = message.Subject + ", from " + message.Sender;
            MessageBox.Show(text, "New message: " + flags.ToString());
        }

        /// <summary>
        /// Stores a row for one message with status 1 and the current cell tower's country code,
        /// network code, location area code and tower id. The tower lookup runs first, so if it
        /// fails nothing is inserted. Any failure is reported as critical, with the stack trace.
        /// </summary>
        private void AddNewMessagetoBD(IMAPIMessageID messageId)
        {
            try
            {
                CellTower tower = CellTowerLocationProvider.GetCellTowerInfo();
                Database db = new Database();
                Messages msg = new Messages();
                // Opens the message that the event names and records only that one.
                IMAPIMessage message = messageId.OpenMessage();
                msg.status = -1;
                msg.ItemID = message.MessageIdString();
                msg.status = 1;
                msg.MCC = tower.MobileCountryCode.ToString();
                msg.MNC = tower.MobileNetworkCode.ToString();
                msg.LAC = tower.LocationAreaCode.ToString();
                msg.CellId = tower.TowerId.ToString();
                db.InsertMessages(msg);
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "Error occur in AddNewMessagetoBD:\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks only at the direct subfolders of the given folder, and within them only at folders
        /// named INBOX or SENT ITEMS. Each message is matched against listDb by ItemID. A match
        /// copies the saved status, tags, notes, send id and cell data. A miss stores the message
        /// with status 1. Messages ending with status 0 or 1 get their details filled in and are
        /// placed at the front of msgList. Errors on one message are reported and the loop moves
        /// on, while errors outside that loop are reported and rethrown.
        /// </summary>
        private bool PopulateFolders(IMAPIFolder IMapifolder, List<Messages> msgList, List<Messages> listDb)
        {
            Database db = new Database();
            // Passing NumSubFolders asks for all of the folder's subfolders in one call.
            IMAPIFolderID[] subFolders = IMapifolder.GetSubFolders(IMapifolder.NumSubFolders);
            try
            {
                foreach (IMAPIFolderID folderId in subFolders)
                {
                    IMAPIFolder folder = folderId.OpenFolder();
                    // Both names are upper-cased, so the folder tests and the log line do not
                    // depend on letter case.
                    string folderName = folder.ToString().ToUpper();
                    string storeName = folder.ParentFolder.Parent.DisplayName.ToUpper();
                    if (folderName == "INBOX" || folderName == "SENT ITEMS")
                    {
                        // Sorts ascending by delivery time, then fetches NumSubItems messages,
                        // which is the whole folder in one call.
                        folder.SortMessagesByDeliveryTime(TableSortOrder.TABLE_SORT_ASCEND);
                        IMAPIMessage[] messages = folder.GetNextMessages(folder.NumSubItems);
                        Utilities.Logging("[" + storeName + "] : " + folderName + " : " + messages.Length);
                        for (int i = 0, count = messages.Length; i < count; i++)
                        {
                            bool found = false;
                            try
                            {
                                IMAPIMessage message = messages[i];
                                IMAPIContact sender = message.Sender;
                                IMAPIContact[] recipients = message.Recipients;
                                message.PopulateProperties(EMessageProperties.DeliveryTime | EMessageProperties.Subject | EMessageProperties.Sender | EMessageProperties.Recipients);
                                Messages msg = new Messages();
                                // Status -1 means not yet known. It changes only when a stored row
                                // is found or the message is new.
                                msg.status = -1;
                                msg.ItemID = message.MessageIdString();
                                if (listDb.Count > 0)
                                {
                                    // BinarySearch returns a non-negative index on a hit and a
                                    // negative value on a miss, so index > -1 means the message is
                                    // already stored.
                                    int index = listDb.BinarySearch(msg);
                                    if (index > -1)
                                    {
                                        found = true;
                                        msg.status = listDb[index].status;
                                        msg.Tags = listDb[index].Tags;
                                        msg.Notes = listDb[index].Notes;
                                        msg.sendId = listDb[index].sendId;
                                        msg.MCC = listDb[index].MCC;
                                        msg.MNC = listDb[index].MNC;
                                        msg.LAC = listDb[index].LAC;
                                        msg.CellId = listDb[index].CellId;
                                    }
                                }
                                if (!found)
                                {
                                    // A message not yet stored starts as selected (status 1) and
                                    // is inserted right away, so the next scan finds it in listDb.
                                    msg.status = 1;
                                    db.InsertMessages(msg);
                                }
                                // Only statuses 0 and 1 are listed. A stored row with status 2 or
                                // -1 is matched but left out of msgList.
                                if (msg.status < 2 && msg.status > -1)
                                {
                                    msg.Data = message.Subject;
                                    msg.MessageDate = Utilities.FormatDate(message.LocalDeliveryTime);
                                    msg.MessageTime = Utilities.FormatTime(message.LocalDeliveryTime);
                                    msg.dateTime = message.LocalDeliveryTime;
                                    // The direction is the upper-cased folder name, so later code
                                    // treats every value other than INBOX as outgoing.
                                    msg.MsgDirection = folderName;
                                    // The type is the name of the store that holds the folder. The
                                    // UI compares it with SMS and MMS after upper-casing.
                                    msg.MessageType = folderId.Parent.ToString();
                                    if (sender != null)
                                    {
                                        Recipient senderRecipient = sender.AsPOOM();
                                        msg.Number = senderRecipient.Address;
                                        msg.senderName = senderRecipient.Name;
                                    }
                                    if (recipients != null && recipients.Length > 0)
                                    {
                                        foreach (IMAPIContact contact in recipients)
                                        {
                                            Recipient recipient = contact.AsPOOM();
                                            msg.SetRecipients(recipient.Name);
                                            // Each address is followed by a comma, so two
                                            // recipients give "addr1,addr2,".
                                            msg.RecipientsNumber = msg.RecipientsNumber + recipient.Address + ",";
                                        }
                                    }
                                    msg.MAPIMessage = message;
                                    msgList.Insert(0, msg);
                                }
                            }
                            catch (SqlCeException)
                            {
                                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "Error occur in Message thread 2 :\r\n");
                            }
                            catch (Exception ex)
                            {
                                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "Error occur in Message thread 1 :\r\n" + ex.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (SqlCeException)
            {
                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "Error occur in Message thread 3 :\r\n");
                // Rethrows after reporting, so the caller's catch sees the error and the scan of
                // the remaining stores stops.
                throw;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "Error occur in Message thread 4 :\r\n" + ex.StackTrace);
                throw;
            }
            db.CloseCn();
            return true;
        }

        /// <summary>
        /// Clears the view and Utilities.MessageList before starting the worker, which fills that
        /// same list from empty.
        /// </summary>
        private void GetAllMessages(bool isInitial)
        {
            try
            {
                lvMessages.Items.Clear();
                Utilities.MessageList.Clear();
                ToggleNoItemDisplay(lvMessages, rm.GetString("DEFAULT_REFRESH_MSG", ci));
                Thread thread = new Thread(new ThreadStart(PopulateMessageThread));
                thread.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Full call-log scan. It reads every phone call-log entry up to 300, inserts entries that
        /// are not stored yet as selected, and lists the entries whose status is 0 or 1. After a
        /// complete pass it deletes stored rows that were not seen again. The rows reach the view
        /// one Invoke at a time.
        /// </summary>
        private void PopulateCallLogsThread()
        {
            // Declared outside the try, so the catch can publish the last progress text.
            string statusLine = "0 " + rm.GetString("ITEMS", ci) + ", 0 " + rm.GetString("SELECTED", ci) + ", 0 " + rm.GetString("KBYTES", ci);
            try
            {
                // The check and the set are one step under the lock, as in the message scan.
                bool running;
                lock (this)
                {
                    running = isCallLogRunning;
                    isCallLogRunning = true;
                }
                if (!running)
                {
                    // Puts the refresh text on the UI, through the same handler that is called
                    // with an empty string when the scan ends.
                    Invoke(new EventHandler(FinishThreadProcessing), new object[] { rm.GetString("DEFAULT_REFRESH_CALL", ci) });
                    isSearch[0] = true;
                    Utilities.Logging("start search call history");
                    Database db = new Database();
                    IntPtr handle = IntPtr.Zero;
                    int totalSize = 0;
                    int selectedCount = 0;
                    bool capReached = false;
                    updateSyncDataValue(0, statusLine, true);
                    // Existing call-log rows are marked first. Unless the user stops the scan or
                    // it reaches the cap, whatever is still marked at the end is deleted, which
                    // removes entries that are no longer on the phone.
                    db.MarkAllForDelete("CallLog");
                    // If the log cannot be opened, the handle stays IntPtr.Zero. Reading is then
                    // skipped, but the UI is still finished and the connection closed.
                    Utilities.PhoneOpenCallLog(ref handle);
                    Utilities.CALLLOGENTRY entry = default(Utilities.CALLLOGENTRY);
                    // The phone call-log API reads cbSize to know the layout of the structure, so
                    // it must be set before the first read.
                    entry.cbSize = (uint)Marshal.SizeOf(entry);
                    if (handle != IntPtr.Zero)
                    {
                        try
                        {
                            // Reads entries until the call returns anything other than zero, which
                            // ends the loop at the end of the log or on an error.
                            while (Utilities.PhoneGetCallLogEntry(handle, ref entry) == 0)
                            {
                                // The cap is checked after the next entry has been read, so the
                                // 301st entry is fetched but not kept.
                                if (Utilities.CallLogsList.Count >= 300)
                                {
                                    MessageBox.Show(rm.GetString("PRIVODEX_FOUND", ci) + 300 + " " + rm.GetString("FOUND_CALL", ci));
                                    updateSyncDataValue(0, statusLine, false);
                                    capReached = true;
                                    break;
                                }
                                if (_bStopSearchData)
                                {
                                    updateSyncDataValue(0, statusLine, false);
                                    break;
                                }
                                CallLogs callLog = new CallLogs();
                                // FromFileTime turns the Windows file times into local DateTime
                                // values.
                                callLog.StartDateTime = DateTime.FromFileTime(entry.ftStartTime);
                                callLog.EndDateTime = DateTime.FromFileTime(entry.ftEndTime);
                                // Only the hours, minutes and seconds of the span are summed, and
                                // days are not part of the sum. A span of 0:03:07 gives 187
                                // seconds.
                                int hours = callLog.EndDateTime.Subtract(callLog.StartDateTime).Hours;
                                int minutes = callLog.EndDateTime.Subtract(callLog.StartDateTime).Minutes;
                                int seconds = callLog.EndDateTime.Subtract(callLog.StartDateTime).Seconds;
                                callLog.Duration = hours * 60 * 60 + minutes * 60 + seconds;
                                try
                                {
                                    // A failed read of the number is ignored, and a missing number
                                    // then shows as "-".
                                    callLog.Number = Marshal.PtrToStringUni(entry.pszNumber);
                                }
                                catch
                                {
                                }
                                if (callLog.Number == null)
                                {
                                    callLog.Number = "-";
                                }
                                string name = Marshal.PtrToStringUni(entry.pszName);
                                // An empty or missing name falls back to the number, so every row
                                // has text.
                                if (name == null || name.Length <= 0)
                                {
                                    name = callLog.Number;
                                }
                                callLog.Name = name;
                                // UpdateCallLogsUI turns this direction value into the row image.
                                callLog.CallDirection = entry.iom;
                                callLog.status = -1;
                                // Passed by ref so the lookup can fill in the stored record. The
                                // status is -1 beforehand, and only a new entry is set to 1 here,
                                // so an existing entry's status comes from this call.
                                bool exists = db.IsCallLogExist(ref callLog);
                                if (!exists)
                                {
                                    db.InsertCallLogs(callLog);
                                    callLog.status = 1;
                                }
                                // Only statuses 0 and 1 are listed. Only selected entries add to
                                // the size and selected counts.
                                if (callLog.status < 2 && callLog.status > -1)
                                {
                                    Utilities.CallLogsList.Add(callLog);
                                    if (callLog.status == 1)
                                    {
                                        totalSize += callLog.size;
                                        selectedCount++;
                                    }
                                    // With 12 entries, 5 selected and 3400 bytes, this reads 12
                                    // items, 5 selected, 3 kilobytes.
                                    statusLine = Utilities.CallLogsList.Count + " " + rm.GetString("ITEMS", ci) + " , " + selectedCount + " " + rm.GetString("SELECTED", ci) + ", " + (totalSize / 1000) + " " + rm.GetString("KBYTES", ci);
                                }
                            }
                            // Marked rows are deleted only after a full pass. Deleting after a
                            // stopped or capped scan would remove entries that simply were not
                            // read yet.
                            if (!_bStopSearchData && !capReached)
                            {
                                db.DeleteMarkItems("CallLog");
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "call logs thrown exception\r\n" + ex.StackTrace);
                            updateSyncDataValue(0, statusLine, false);
                        }
                    }
                    // These run whether the read finished, stopped, hit the cap or failed.
                    Invoke(new EventHandler(FinishThreadProcessing), new object[] { "" });
                    Invoke(new EventHandler(UpdateEmptyCallLogsUI));
                    if (handle != IntPtr.Zero)
                    {
                        // The handle is closed only if the log was opened.
                        Utilities.PhoneCloseCallLog(handle);
                    }
                    db.CloseCn();
                    Utilities.Logging("end search call history = " + Utilities.CallLogsList.Count);
                    // Rows are added one Invoke per entry, so each add runs on the UI thread. The
                    // flag stays set until then, so no refresh clears the list being read.
                    foreach (CallLogs callLog in Utilities.CallLogsList)
                    {
                        Invoke(new EventHandler(UpdateCallLogsUI), new object[] { callLog });
                    }
                    isCallLogRunning = false;
                    updateSyncDataValue(0, statusLine, false);
                }
            }
            catch (Exception)
            {
                // Resets the flag and the progress so that a later refresh can start a new scan.
                isCallLogRunning = false;
                updateSyncDataValue(0, statusLine, false);
                Invoke(new EventHandler(FinishThreadProcessing), new object[] { "" });
                Invoke(new EventHandler(UpdateEmptyCallLogsUI));
            }
        }

        /// <summary>
        /// Variant scan that runs only when the database reports unarchived call-log rows. It lists
        /// only phone entries that are already stored, and new entries are neither inserted nor
        /// shown. Unlike the full scan, its kilobyte total includes unselected entries.
        /// </summary>
        private void PopulateLastCallLogsThread()
        {
            bool running;
            lock (this)
            {
                running = isCallLogRunning;
                isCallLogRunning = true;
            }
            if (!running)
            {
                Invoke(new EventHandler(FinishThreadProcessing), new object[] { rm.GetString("DEFAULT_REFRESH_CALL", ci) });
                Database db = new Database();
                IntPtr handle = IntPtr.Zero;
                int totalSize = 0;
                int selectedCount = 0;
                bool capReached = false;
                string statusLine = "0 " + rm.GetString("ITEMS", ci) + ", 0 " + rm.GetString("SELECTED", ci) + ", 0 " + rm.GetString("KBYTES", ci);
                // With no unarchived rows, the log is not opened, and the method only closes the
                // connection, resets the status and clears the flag.
                if (db.UnArchivedItemsCount("CallLog") > 0)
                {
                    db.MarkAllForDelete("CallLog");
                    Utilities.PhoneOpenCallLog(ref handle);
                    Utilities.CALLLOGENTRY entry = default(Utilities.CALLLOGENTRY);
                    entry.cbSize = (uint)Marshal.SizeOf(entry);
                    if (handle != IntPtr.Zero)
                    {
                        try
                        {
                            while (Utilities.PhoneGetCallLogEntry(handle, ref entry) == 0)
                            {
                                if (Utilities.CallLogsList.Count >= 300)
                                {
                                    MessageBox.Show(rm.GetString("PRIVODEX_FOUND", ci) + 300 + " " + rm.GetString("FOUND_CALL", ci));
                                    updateSyncDataValue(0, statusLine, false);
                                    capReached = true;
                                    break;
                                }
                                if (_bStopSearchData)
                                {
                                    updateSyncDataValue(0, statusLine, false);
                                    break;
                                }
                                CallLogs callLog = new CallLogs();
                                callLog.StartDateTime = DateTime.FromFileTime(entry.ftStartTime);
                                callLog.EndDateTime = DateTime.FromFileTime(entry.ftEndTime);
                                // Matches each entry against the database before decoding its
                                // number and name, so unknown entries are skipped cheaply.
                                bool exists = db.IsCallLogExist(ref callLog);
                                if (exists)
                                {
                                    TimeSpan span = callLog.EndDateTime.Subtract(callLog.StartDateTime);
                                    int hours = span.Hours;
                                    int minutes = span.Minutes;
                                    int seconds = span.Seconds;
                                    callLog.Duration = hours * 60 * 60 + minutes * 60 + seconds;
                                    try
                                    {
                                        callLog.Number = Marshal.PtrToStringUni(entry.pszNumber);
                                    }
                                    catch
                                    {
                                    }
                                    if (callLog.Number == null)
                                    {
                                        callLog.Number = "-";
                                    }
                                    string name = Marshal.PtrToStringUni(entry.pszName);
                                    if (name == null || name.Length <= 0)
                                    {
                                        name = callLog.Number;
                                    }
                                    callLog.Name = name;
                                    callLog.CallDirection = entry.iom;
                                    if (callLog.status < 2 && callLog.status > -1)
                                    {
                                        // The size is added for status 0 as well as 1, while the
                                        // selected count still counts only status 1.
                                        totalSize += callLog.size;
                                        if (callLog.status == 1)
                                        {
                                            selectedCount++;
                                        }
                                        Utilities.CallLogsList.Add(callLog);
                                    }
                                    statusLine = Utilities.CallLogsList.Count + " " + rm.GetString("ITEMS", ci) + " , " + selectedCount + " " + rm.GetString("SELECTED", ci) + ", " + (totalSize / 1000) + " " + rm.GetString("KBYTES", ci);
                                }
                            }
                            // As in the full scan, marked rows are deleted only when the read was
                            // neither stopped nor capped.
                            if (!_bStopSearchData && !capReached)
                            {
                                db.DeleteMarkItems("CallLog");
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "call logs thrown exception\r\n" + ex.StackTrace);
                            updateSyncDataValue(0, statusLine, false);
                        }
                    }
                    Invoke(new EventHandler(FinishThreadProcessing), new object[] { "" });
                    Invoke(new EventHandler(UpdateEmptyCallLogsUI));
                    if (handle != IntPtr.Zero)
                    {
                        Utilities.PhoneCloseCallLog(handle);
                    }
                    foreach (CallLogs callLog in Utilities.CallLogsList)
                    {
                        Invoke(new EventHandler(UpdateCallLogsUI), new object[] { callLog });
                    }
                }
                db.CloseCn();
                updateSyncDataValue(0, statusLine, false);
                // Cleared last, after the rows have been added, so no refresh can clear
                // Utilities.CallLogsList while it is still being read.
                isCallLogRunning = false;
            }
        }

        /// <summary>
        /// Adds one call row from the CallLogs sender. Direction 1 maps to image 0, direction 2 to
        /// image 2, and direction 0 or any other value to image 1. Status 1 adds a checked row and
        /// its size to g_totalSize, status 0 adds an unchecked row, and other statuses add nothing.
        /// </summary>
        private void UpdateCallLogsUI(object sender, EventArgs e)
        {
            try
            {
                CallLogs callLog = (CallLogs)sender;
                string name = callLog.Name;
                ListViewItem item = new ListViewItem(name);
                int imageIndex = 1;
                switch (callLog.CallDirection)
                {
                    case 1:
                        imageIndex = 0;
                        break;
                    case 0:
                        imageIndex = 1;
                        break;
                    case 2:
                        imageIndex = 2;
                        break;
                    default:
                        imageIndex = 1;
                        break;
                }
                item.ImageIndex = imageIndex;
                if (callLog.status == 1)
                {
                    lstvCallLogs.Items.Add(item).Checked = true;
                    g_totalSize += callLog.size;
                }
                else if (callLog.status == 0)
                {
                    lstvCallLogs.Items.Add(item).Checked = false;
                }
                UpdateArchiveStatus(g_totalSize);
                ToggleNoItemDisplay(lstvCallLogs, rm.GetString("DEFAULT_EMPTY_CALL", ci));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the empty-list text only when the call list has no rows and its tab, index 0, is
        /// the one selected. The handlers below follow the same pattern: messages use tab 1, images
        /// 2, audio 3, video 4, contacts 5 and calendar 6.
        /// </summary>
        private void UpdateEmptyCallLogsUI(object sender, EventArgs e)
        {
            try
            {
                if (lstvCallLogs.Items.Count == 0 && spTab.SelectedIndex == 0)
                {
                    ToggleNoItemDisplay(lstvCallLogs, rm.GetString("DEFAULT_EMPTY_CALL", ci));
                }
            }
            catch
            {
            }
        }

        private void UpdateEmptyMessagesUI(object sender, EventArgs e)
        {
            try
            {
                if (lvMessages.Items.Count == 0 && spTab.SelectedIndex == 1)
                {
                    ToggleNoItemDisplay(lvMessages, rm.GetString("DEFAULT_EMPTY_MSG", ci));
                }
            }
            catch
            {
            }
        }

        private void UpdateEmptyImagesUI(object sender, EventArgs e)
        {
            try
            {
                if (lvGallery.Items.Count == 0 && spTab.SelectedIndex == 2)
                {
                    ToggleNoItemDisplay(lvGallery, rm.GetString("DEFAULT_EMPTY_IMG", ci));
                }
            }
            catch
            {
            }
        }

        private void UpdateEmptyAudioUI(object sender, EventArgs e)
        {
            try
            {
                if (lvAudio.Items.Count == 0 && spTab.SelectedIndex == 3)
                {
                    ToggleNoItemDisplay(lvAudio, rm.GetString("DEFAULT_EMPTY_AUDIO", ci));
                }
            }
            catch
            {
            }
        }

        private void UpdateEmptyVideoUI(object sender, EventArgs e)
        {
            try
            {
                if (lvVideo.Items.Count == 0 && spTab.SelectedIndex == 4)
                {
                    ToggleNoItemDisplay(lvVideo, rm.GetString("DEFAULT_EMPTY_VIDEO", ci));
                }
            }
            catch
            {
            }
        }

        private void UpdateEmptyContactUI(object sender, EventArgs e)
        {
            try
            {
                if (lvContacts.Items.Count == 0 && spTab.SelectedIndex == 5)
                {
                    ToggleNoItemDisplay(lvContacts, rm.GetString("DEFAULT_EMPTY_CONTACT", ci));
                }
            }
            catch
            {
            }
        }

        private void UpdateEmptyCalendarUI(object sender, EventArgs e)
        {
            try
            {
                if (lvCalendar.Items.Count == 0 && spTab.SelectedIndex == 6)
                {
                    ToggleNoItemDisplay(lvCalendar, rm.GetString("DEFAULT_EMPTY_CAL", ci));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the view and Utilities.CallLogsList, both of which the chosen worker appends to,
        /// then starts one of them. True runs the stored-only scan in PopulateLastCallLogsThread,
        /// and false runs the full scan.
        /// </summary>
        private void GetAllCallsLogs(bool isLast)
        {
            try
            {
                lstvCallLogs.Items.Clear();
                lstvCallLogs.CheckBoxes = true;
                Utilities.CallLogsList.Clear();
                ToggleNoItemDisplay(lstvCallLogs, rm.GetString("DEFAULT_REFRESH_CALL", ci));
                if (isLast)
                {
                    Thread thread = new Thread(new ThreadStart(PopulateLastCallLogsThread));
                    thread.Start();
                }
                else
                {
                    Thread thread = new Thread(new ThreadStart(PopulateCallLogsThread));
                    thread.Start();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// With blocking true, the contact scan runs on the calling thread, and the method returns
        /// only when the scan is done. Otherwise it starts the scan on a new thread and returns at
        /// once.
        /// </summary>
        private void GetAllContacts(bool blocking)
        {
            try
            {
                lvContacts.Items.Clear();
                Utilities.ContactsList.Clear();
                ToggleNoItemDisplay(lvContacts, rm.GetString("DEFAULT_REFRESH_CONTACT", ci));
                if (blocking)
                {
                    PopulateContactThread();
                }
                else
                {
                    Thread thread = new Thread(new ThreadStart(PopulateContactThread));
                    thread.Start();
                }
            }
            catch
            {
            }
        }
    }
}

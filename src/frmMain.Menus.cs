/*
 * Menu, keyboard and check-box handling for the main form's seven tabs: call logs, messages,
 * images, audio, video, contacts and calendar, chosen by spTab.SelectedIndex 0 to 6. Each handler
 * maps the current tab to its ListView and to the Utilities list at the same position, so item i
 * in a view must be item i in its list. Checking an item writes status 1 or 0 both to g_db and to
 * the in-memory object. StartSyncing gathers the marked items, asks for confirmation and runs mBW
 * in the background, and menuHome doubles as its cancel button. The seven is...Running flags block
 * syncing and refreshing while any loader is busy.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlServerCe;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using MAPIdotnet;
using Microsoft.WindowsCE.Forms;
using Belvizo.Interfaces;

namespace Belvizo
{
    public partial class frmMain : Form, INetworkListener
    {
        /// <summary>
        /// Builds the confirmation text for StartSyncing from totalSelected and g_totalSize. A size
        /// of at least 1000 bytes is shown in kilobytes of 1000 bytes; anything smaller is shown in
        /// bytes. For example, 2500 gives "(2 Kb)" and 800 gives "(800 Bytes)". A total size of
        /// zero or below yields the START_ARCHIVING_1 text alone, with no item count.
        /// </summary>
        private string getArchiveString()
        {
            string confirmationMsg = "";

            if (g_totalSize > 0)
            {
                // Integer division truncates, so 1999 bytes shows as 1 Kb and only sizes under
                // 1000 fall through to the byte wording.
                int sizeKb = g_totalSize / 1000;
                if (sizeKb > 0)
                {
                    confirmationMsg = rm.GetString("START_ARCHIVING", ci) + " " + totalSelected + " " + rm.GetString("ITEMS", ci) + " (" + sizeKb + " Kb) " + rm.GetString("WITH_RSEVEN", ci);
                }
                else
                {
                    confirmationMsg = rm.GetString("START_ARCHIVING", ci) + " " + totalSelected + " " + rm.GetString("ITEMS", ci) + " (" + g_totalSize + " Bytes) " + rm.GetString("WITH_RSEVEN", ci);
                }

            }
            else
            {
                confirmationMsg = rm.GetString("START_ARCHIVING_1", ci);
            }
            return confirmationMsg;
        }

        /// <summary>
        /// Entry point for archiving. It refuses to start while any loader is running. It fills a
        /// list with the items to send through PrepareSyncingData and starts mBW only after the
        /// user answers Yes.
        /// </summary>
        public void StartSyncing()
        {
            // The same seven flags guard menuRefresh_Click, so syncing and reloading never
            // overlap.
            if (isAudioRunning || isCalendarRunning || isCallLogRunning
                || isContactRunning || isImageRunning || isMessagesRunning || isVideoRunning)
            {
                Utilities.DisplayError(Constants.ErrorLevel.INFORMATION, rm.GetString("RSEVEN_BUSY", ci));
                return;
            }

            // PrepareSyncingData fills l through its ref parameter. Its count becomes
            // _totalSelected before the message box text is built.
            ArrayList l = new ArrayList();
            PrepareSyncingData(ref l);

            _totalSelected = l.Count;

            // Button1, which is Yes, is the default, so confirming with the action key starts the
            // upload.
            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(
                getArchiveString(),
                "Rseven",
                System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Exclamation,
                System.Windows.Forms.MessageBoxDefaultButton.Button1);

            // A No answer leaves the menu, the flags and the worker untouched; only _totalSelected
            // has changed.
            if (result == DialogResult.Yes)
            {
                // This switches menuHome into cancel mode. menuHome_Click compares its text
                // against the same resource string.
                menuHome.Text = rm.GetString("CANCEL", ci);
                // InitScreen normally has created formConnection already. This creates one only
                // when it is still null, and the same instance is reused on every run.
                if (formConnection == null)
                {
                    formConnection = new FormNetworkConnection(rm.GetString("ARCHIVING_WAIT", ci));
                }

                // The wait form is shown and labeled before the worker starts, so its text is
                // visible for the whole run.
                formConnection.Show();
                formConnection.SetStatusText(rm.GetString("ARCHIVING_WAIT", ci));
                formConnection.Text = rm.GetString("ARCHIVING_WAIT", ci);
                // The flag is set before the worker starts. menuHome_Click clears it on cancel.
                isUploadThreadRunning = true;
                // The value false reaches the worker's DoWork handler as its argument.
                mBW.RunWorkerAsync(false);
            }
        }

        /// <summary>
        /// Sizes each tab panel to the form height minus the tab strip, and to the form width. It
        /// sets column widths from each list's width, applies appFont, then creates the hidden
        /// connection form and the centered archivedStatus label. It must run before anything uses
        /// formConnection or archivedStatus, which frmMain_Load ensures by calling it first.
        /// </summary>
        private void InitScreen()
        {
            //Multiple resolution support

            //Messages
            panelMessages.Height = this.Height - spTab.Height;
            panelMessages.Width = this.Width;
            // Two-column split: the first column gets a third of the usable width and the second
            // gets the rest. For a list 242 wide, (242-2)/3 = 80 and 242-2-80 = 160, so the two
            // always add up to the width minus 2.
            lvMessages.Columns[0].Width = (lvMessages.Width - 2) / 3;
            lvMessages.Columns[1].Width = lvMessages.Width - 2 - lvMessages.Columns[0].Width;
            lvMessages.Font = appFont;

            //Audio
            panelAudio.Height = this.Height - spTab.Height;
            panelAudio.Width = this.Width;
            lvAudio.Columns[0].Width = lvAudio.Width - 2;
            lvAudio.Font = appFont;

            //Video
            panelVideo.Height = this.Height - spTab.Height;
            panelVideo.Width = this.Width;
            lvVideo.Columns[0].Width = lvVideo.Width - 2;
            lvVideo.Font = appFont;


            //Calendar
            panelCalendar.Height = this.Height - spTab.Height;
            panelCalendar.Width = this.Width;
            lvCalendar.Columns[0].Width = lvCalendar.Width - 2;
            lvCalendar.Font = appFont;


            //Call Logs
            panelCallLogs.Height = this.Height - spTab.Height;
            panelCallLogs.Width = this.Width;
            // The call log column leaves a 10 pixel margin where the other single-column lists
            // leave 2.
            lstvCallLogs.Columns[0].Width = lstvCallLogs.Width - 10;
            lstvCallLogs.Font = appFont;


            //Contact
            panelContacts.Height = this.Height - spTab.Height;
            panelContacts.Width = this.Width;
            lvContacts.Columns[0].Width = lvContacts.Width - 2;
            lvContacts.Font = appFont;


            //Image
            panelGallery.Height = this.Height - spTab.Height;
            panelGallery.Width = this.Width;
            lvGallery.Columns[0].Width = lvGallery.Width - 2;
            // The gallery list itself is also stretched to fill its panel; the other lists keep
            // whatever size they already have.
            lvGallery.Height = this.Height - spTab.Height;
            lvGallery.Width = panelGallery.Width;
            lvGallery.Font = appFont;


            // show connection status
            formConnection = new FormNetworkConnection("");
            formConnection.Hide();
            formConnection.resetProgressValue();
            formConnection.setMaxProgressValue = 0;


            archivedStatus.Height = 25;
            archivedStatus.Width = this.Width - 50;
            // Centers the label. On a 240 by 320 form it is 190 wide, so Left = (240-190)/2 = 25
            // and Top = (320-25)/2 = 147 after integer division.
            archivedStatus.Top = (this.Height - archivedStatus.Height) / 2;
            archivedStatus.Left = (this.Width - archivedStatus.Width) / 2;
            archivedStatus.Text = rm.GetString("NO_MORE_ITEM", ci);
            archivedStatus.Font = appFont;
            archivedStatus.TextAlign = ContentAlignment.TopCenter;
            archivedStatus.Visible = false;
            // Added to the form's own Controls and brought to the front, so it covers the tab
            // panels whenever it is made visible.
            Controls.Add(archivedStatus);
            archivedStatus.BringToFront();


        }

        /// <summary>
        /// Load handler: hides the form, lays out the screen, and sets the localized menu and
        /// column texts from rm using culture ci.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            // Any exception here is caught and ignored. A failure part way through leaves the
            // remaining labels at their designer values.
            try
            {
                currentTabIndex = 0;
                this.Hide();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                InitScreen();
                // The same fixed caption that SetHeaderTitle falls back to.
                this.Text = "Rseven 1.0.9";


                menuMenu.Text = rm.GetString("MENU", ci);
                menuHome.Text = rm.GetString("HOME", ci);
                menuOpen.Text = rm.GetString("OPEN", ci);
                menuRefresh.Text = rm.GetString("REFRESH", ci);
                menuSelect.Text = rm.GetString("SELECT", ci);
                menuSelectAll.Text = rm.GetString("SELECT_ALL", ci);
                menuShowArchived.Text = rm.GetString("SHOW_ARCHIVED", ci);
                menuUnselectAll.Text = rm.GetString("UNSELECT_ALL", ci);
                menuToggleSelect.Text = rm.GetString("TOGGLE_SELECTION", ci);


                lvMessages.Columns[0].Text = rm.GetString("MSG_COLOM1", ci);
                lvMessages.Columns[1].Text = rm.GetString("MESSAGES", ci);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Attaches smsStore_MessageEvent and smsStore_NewMessage to every store in stores and
        /// limits notifications to new mail, object creation and object moves. Each call adds one
        /// more subscription per store, so calling it twice makes each handler run twice per event.
        /// </summary>
        private void RegisterMessageEvent()
        {
            for (int i = 0, stopper = stores.Length; i < stopper; i++)
            {
                IMAPIMsgStore _store = stores[i];

                _store.MessageEvent += new MessageEventHandler(smsStore_MessageEvent);
                _store.NewMessage += new NewMessageEventHandler(smsStore_NewMessage);

                _store.EventNotifyMask = (EEventMask.fnevNewMail | EEventMask.fnevObjectCreated | EEventMask.fnevObjectMoved);
            }
        }

        private void frmMain_Deactivate(object sender, EventArgs e)
        {
        }

        private void frmMain_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// menuHome acts as Home or Cancel depending on its text, which StartSyncing sets to the
        /// CANCEL resource string.
        /// </summary>
        private void menuHome_Click(object sender, EventArgs e)
        {
            try
            {
                if (menuHome.Text == rm.GetString("CANCEL", ci))
                {
                    // Stops the network thread first, clears isUploadThreadRunning, then asks mBW
                    // to cancel. CancelAsync only raises a cancellation request that the worker
                    // has to check, so the worker may keep running briefly.
                    threadNetwork.Stop();
                    isUploadThreadRunning = false;
                    mBW.CancelAsync();
                }
                else
                {
                    ReturnToHOMEScreen();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds the syncing data view through PrepareSyncingDataView before hiding this form,
        /// then shows parentForm if one is set. With parentForm null, the form simply hides.
        /// </summary>
        public void ReturnToHOMEScreen()
        {

            PrepareSyncingDataView();

            this.Hide();

            if (parentForm != null)
            {
                parentForm.Show();
            }
        }

        /// <summary>
        /// Clears the check box of every item in the current tab's list; an index outside 0 to 6
        /// does nothing. Each change passes through that list's ItemCheck handler below, which also
        /// writes status 0 for the item to g_db.
        /// </summary>
        private void menuUnselectAll_Click(object sender, EventArgs e)
        {
            int selectedTabIndex = spTab.SelectedIndex;

            switch (selectedTabIndex)
            {
                case 0:
                    //Call Logs
                    SetCheckAllItem(lstvCallLogs, false);
                    break;
                case 1:
                    //Messages
                    SetCheckAllItem(lvMessages, false);
                    break;
                case 2:
                    //Images    
                    SetCheckAllItem(lvGallery, false);
                    break;
                case 3:
                    //Audio                    
                    SetCheckAllItem(lvAudio, false);
                    break;
                case 4:
                    //Video                    
                    SetCheckAllItem(lvVideo, false);
                    break;
                case 5:
                    //Contact                    
                    SetCheckAllItem(lvContacts, false);
                    break;
                case 6:
                    //Calendar                    
                    SetCheckAllItem(lvCalendar, false);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Checks every item in the current tab's list. Through the ItemCheck handlers this writes
        /// status 1 per item. In the image, audio and video tabs, files at or over their size limit
        /// are kept unchecked.
        /// </summary>
        private void menuSelectAll_Click(object sender, EventArgs e)
        {
            int selectedTabIndex = spTab.SelectedIndex;

            switch (selectedTabIndex)
            {
                case 0:
                    //Call Logs
                    SetCheckAllItem(lstvCallLogs, true);
                    break;
                case 1:
                    //Messages
                    SetCheckAllItem(lvMessages, true);
                    break;
                case 2:
                    //Images                        
                    SetCheckAllItem(lvGallery, true);
                    break;
                case 3:
                    //Audio                    
                    SetCheckAllItem(lvAudio, true);
                    break;
                case 4:
                    //Video
                    SetCheckAllItem(lvVideo, true);
                    break;
                case 5:
                    //Contact                    
                    SetCheckAllItem(lvContacts, true);
                    break;
                case 6:
                    //Calendar                    
                    SetCheckAllItem(lvCalendar, true);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Flips the check box of the selected item in the current tab's list, which again runs
        /// that list's ItemCheck handler and its database write.
        /// </summary>
        private void menuToggleSelect_Click(object sender, EventArgs e)
        {
            int selectedTabIndex = spTab.SelectedIndex;

            switch (selectedTabIndex)
            {
                case 0:
                    //Call Logs
                    ToggleSelection(lstvCallLogs);
                    break;
                case 1:
                    //Messages
                    ToggleSelection(lvMessages);
                    break;
                case 2:
                    //Images                        
                    ToggleSelection(lvGallery);
                    break;
                case 3:
                    //Audio
                    ToggleSelection(lvAudio);
                    break;
                case 4:
                    //Video
                    ToggleSelection(lvVideo);
                    break;
                case 5:
                    //Contact
                    ToggleSelection(lvContacts);
                    break;
                case 6:
                    //Calendar
                    ToggleSelection(lvCalendar);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Shows the wait cursor while setting Checked on each item in order. An exception stops
        /// the loop and is ignored, leaving later items unchanged, and the cursor is reset in
        /// either case.
        /// </summary>
        private void SetCheckAllItem(ListView listView, bool checkedStat)
        {
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                for (int i = 0; i < listView.Items.Count; i++)
                {
                    listView.Items[i].Checked = checkedStat;
                }
            }
            catch
            {
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Uses only the first selected index. With nothing selected, SelectedIndices[0] throws and
        /// the catch makes the call do nothing.
        /// </summary>
        private void ToggleSelection(ListView listView)
        {
            try
            {
                listView.Items[listView.SelectedIndices[0]].Checked = !listView.Items[listView.SelectedIndices[0]].Checked;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens a details dialog for the selected item of the current tab. Each case takes the
        /// first selected index and fetches the object at that index in the matching Utilities
        /// list. It builds localized text line by line, then shows frmDetails modally and disposes
        /// it once it closes. With nothing selected, reading SelectedIndices[0] throws and that
        /// case's catch skips the dialog.
        /// </summary>
        private void menuOpen_Click(object sender, EventArgs e)
        {
            switch (spTab.SelectedIndex)
            {
                case 0:
                    try
                    {
                        int idx = lstvCallLogs.SelectedIndices[0];
                        if (idx >= 0)
                        {
                            string txt = "";
                            CallLogs itemProperties = new CallLogs();

                            itemProperties = Utilities.CallLogsList[idx];
                            // CallDirection 2 is labeled TO, and 1 or 0 FROM. Any other value adds
                            // no name line, so the text starts with the number.
                            if (itemProperties.CallDirection == 2)
                            {
                                txt = rm.GetString("TO", ci) + itemProperties.Name + "\r\n";
                            }
                            else if (itemProperties.CallDirection == 1 || itemProperties.CallDirection == 0)
                            {
                                txt = rm.GetString("FROM", ci) + itemProperties.Name + "\r\n";
                            }
                            int hours = 0, minutes = 0, seconds = 0;
                            // Hours, minutes and seconds are the components of the same
                            // end-minus-start span. A call from 10:00:00 to 11:02:05 gives 1, 2
                            // and 5.
                            hours = itemProperties.EndDateTime.Subtract(itemProperties.StartDateTime).Hours;
                            minutes = itemProperties.EndDateTime.Subtract(itemProperties.StartDateTime).Minutes;
                            seconds = itemProperties.EndDateTime.Subtract(itemProperties.StartDateTime).Seconds;
                            txt += rm.GetString("NUMBER", ci) + itemProperties.Number + "\r\n";
                            txt += rm.GetString("CALL_START", ci) + itemProperties.StartDateTime + "\r\n";
                            txt += rm.GetString("CALL_END", ci) + itemProperties.EndDateTime + "\r\n";
                            txt += rm.GetString("DURATION", ci) + " " + hours + " " + rm.GetString("HOUR", ci) + " " + minutes + " " + rm.GetString("MIN", ci) + " " + seconds + " " + rm.GetString("SECOND", ci) + "\r\n";
                            // A conversation audio line is added only when a recording file name
                            // is set.
                            if (!string.IsNullOrEmpty(itemProperties.voiceCallRecordingFileName))
                            {
                                txt += "Conversation Audio : " + itemProperties.voiceCallRecordingFileName + "\r\n";
                            }

                            frmDetails frm = new frmDetails(frmDetails.OpenType.CallLogs, itemProperties);
                            frm.UpdateDetailsText(txt);
                            frm.ShowDialog();
                            frm.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    break;
                case 1:
                    try
                    {
                        int idx = lvMessages.SelectedIndices[0];
                        if (idx >= 0)
                        {
                            Messages itemProperties = new Messages();
                            string txt;

                            itemProperties = Utilities.MessageList[idx];
                            // Compared after upper-casing, so "Inbox" also counts as received.
                            // Received messages show the sender and number; any other direction
                            // shows the recipient list and RecipientsNumber.
                            if (itemProperties.MsgDirection.ToUpper() == "INBOX")
                            {
                                txt = rm.GetString("FROM", ci) + itemProperties.senderName + "\r\n";
                                txt += rm.GetString("NUMBER", ci) + itemProperties.Number + "\r\n";
                            }
                            else
                            {
                                System.Collections.Generic.List<string> recipients = itemProperties.GetRecipients();
                                string strRecipients = "";
                                // Empty recipient strings are skipped and each kept one is
                                // followed by a comma, so ["a", "", "b"] becomes "a,b,".
                                foreach (string recipient in recipients)
                                {
                                    if (recipient.Length > 0)
                                    {
                                        strRecipients += recipient + ",";
                                    }
                                }

                                txt = rm.GetString("TO", ci) + strRecipients + "\r\n";
                                txt += rm.GetString("NUMBER", ci) + itemProperties.RecipientsNumber + "\r\n";
                            }


                            txt += rm.GetString("DIRECTION", ci) + itemProperties.MsgDirection + "\r\n";
                            txt += rm.GetString("TYPE", ci) + itemProperties.MessageType + "\r\n";
                            txt += rm.GetString("SUBJECT", ci) + "\r\n" + itemProperties.Data + "\r\n\r\n";
                            txt += "\r\n" + itemProperties.Body + "\r\n\r\n";
                            txt += rm.GetString("DATE", ci) + itemProperties.MessageDate + "\r\n";
                            txt += rm.GetString("TIME", ci) + itemProperties.MessageTime + "\r\n";

                            System.Collections.Generic.List<object> attachments = itemProperties.GetAttachments();
                            // A null attachment list adds no attachment lines. Otherwise the count
                            // comes first, then one file name per line.
                            if (attachments != null)
                            {
                                txt += rm.GetString("ATTACHMENT", ci) + attachments.Count + "\r\n";
                                txt += rm.GetString("ATTACHMENT_ITEM", ci);
                                foreach (IMAPIAttachment att in attachments)
                                {
                                    txt += att.FileName + "\r\n";
                                }
                            }
                            frmDetails frm = new frmDetails(frmDetails.OpenType.Messages, itemProperties);
                            frm.UpdateDetailsText(txt);
                            frm.ShowDialog();
                            frm.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    break;
                case 2:
                    try
                    {
                        int idx = lvGallery.SelectedIndices[0];
                        if (idx >= 0)
                        {
                            // Images hand only the Gallery object to frmDetails; no detail text is
                            // built for them here.
                            Gallery itemProperties = Utilities.ImageList[idx];

                            frmDetails frm = new frmDetails(frmDetails.OpenType.Galery, itemProperties);
                            frm.ShowDialog();
                            frm.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    break;
                case 3:
                    try
                    {
                        int idx = lvAudio.SelectedIndices[0];
                        if (idx >= 0)
                        {
                            Gallery itemProperties = Utilities.AudioList[idx];
                            // Details come from the file on disk at fullPath, not from the stored
                            // Gallery fields, so the dialog shows the file's current creation time
                            // and length.
                            System.IO.FileInfo fileTags = new System.IO.FileInfo(itemProperties.fullPath);
                            string txt;

                            txt = rm.GetString("FILE_NAME", ci) + fileTags.Name + "\r\n";
                            txt += rm.GetString("DATE", ci) + Utilities.FormatDate(fileTags.CreationTime) + "\r\n";
                            txt += rm.GetString("TIME", ci) + Utilities.FormatTime(fileTags.CreationTime) + "\r\n";
                            txt += rm.GetString("PATH", ci) + fileTags.DirectoryName + "\r\n";
                            // Substring(1) drops the leading dot, so ".mp3" becomes "mp3". For a
                            // file with no extension, Extension is empty and Substring(1) throws;
                            // the catch then ends the case without opening a dialog.
                            txt += rm.GetString("TYPE", ci) + fileTags.Extension.Substring(1) + "\r\n";
                            txt += rm.GetString("SIZE", ci) + fileTags.Length + " byte\r\n";
                            frmDetails frm = new frmDetails(frmDetails.OpenType.Audio, itemProperties);
                            frm.UpdateDetailsText(txt);
                            frm.ShowDialog();
                            frm.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    break;
                case 4:
                    try
                    {
                        int idx = lvVideo.SelectedIndices[0];
                        if (idx >= 0)
                        {
                            Gallery itemProperties = Utilities.VideoList[idx];
                            // Same file-based details as the audio case, read for the entry in
                            // VideoList.
                            System.IO.FileInfo fileTags = new System.IO.FileInfo(itemProperties.fullPath);
                            string txt;

                            txt = rm.GetString("FILE_NAME", ci) + fileTags.Name + "\r\n";
                            txt += rm.GetString("DATE", ci) + Utilities.FormatDate(fileTags.CreationTime) + "\r\n";
                            txt += rm.GetString("TIME", ci) + Utilities.FormatTime(fileTags.CreationTime) + "\r\n";
                            txt += rm.GetString("PATH", ci) + fileTags.DirectoryName + "\r\n";
                            txt += rm.GetString("TYPE", ci) + fileTags.Extension.Substring(1) + "\r\n";
                            txt += rm.GetString("SIZE", ci) + fileTags.Length + " byte\r\n";

                            frmDetails frm = new frmDetails(frmDetails.OpenType.Video, itemProperties);
                            frm.UpdateDetailsText(txt);
                            frm.ShowDialog();
                            frm.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    break;
                case 5:
                    try
                    {
                        int idx = lvContacts.SelectedIndices[0];
                        if (idx >= 0)
                        {
                            string txt = "";
                            Contacts itemProperties = Utilities.ContactsList[idx];
                            // Reads the contact from the Pocket Outlook store through its item ID
                            // rather than from the cached Contacts object. The dialog therefore
                            // shows the store's current names, numbers and company.
                            ItemId _itemId = new ItemId((int)itemProperties.itemID);
                            Contact c = new Contact(_itemId);
                            txt = rm.GetString("NAME", ci) + c.FirstName + " " + c.LastName + "\r\n";
                            txt += rm.GetString("WORK_TEL", ci) + c.BusinessTelephoneNumber + "\r\n";
                            txt += rm.GetString("WORK_FAX", ci) + c.BusinessFaxNumber + "\r\n";
                            txt += rm.GetString("MOBILE", ci) + c.MobileTelephoneNumber + "\r\n";
                            txt += rm.GetString("HOME_TEL", ci) + c.HomeTelephoneNumber + "\r\n";
                            txt += rm.GetString("EMAIL", ci) + c.Email1Address + "\r\n";
                            txt += rm.GetString("COMPANY", ci) + c.CompanyName + "\r\n";

                            frmDetails frm = new frmDetails(frmDetails.OpenType.Contact, itemProperties);
                            frm.UpdateDetailsText(txt);
                            frm.ShowDialog();
                            frm.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    break;
                case 6:
                    try
                    {
                        int idx = lvCalendar.SelectedIndices[0];
                        if (idx >= 0)
                        {
                            Calendar itemProperties = new Calendar();
                            string txt, sensitivity;

                            itemProperties = Utilities.CalendarList[idx];
                            txt = rm.GetString("SUBJECT", ci) + itemProperties.subject + "\r\n";
                            txt += rm.GetString("LOCATION", ci) + itemProperties.location + "\r\n";
                            txt += rm.GetString("CATEGORIES", ci) + itemProperties.categories + "\r\n";
                            txt += rm.GetString("START", ci) + itemProperties.startDateTime + "\r\n";
                            txt += rm.GetString("END", ci) + itemProperties.endDateTime + "\r\n";
                            // Values 0 to 3 map to NORMAL, PERSONAL, PRIVATE and CONFIDENTIAL; any
                            // other value is shown as NORMAL.
                            switch (itemProperties.sensitivity)
                            {
                                case 0:
                                    sensitivity = rm.GetString("NORMAL", ci);
                                    break;
                                case 1:
                                    sensitivity = rm.GetString("PERSONAL", ci);
                                    break;
                                case 2:
                                    sensitivity = rm.GetString("PRIVATE", ci);
                                    break;
                                case 3:
                                    sensitivity = rm.GetString("CONFIDENTIAL", ci);
                                    break;
                                default:
                                    sensitivity = rm.GetString("NORMAL", ci);
                                    break;
                            }

                            txt += rm.GetString("SENSITIVITY", ci) + sensitivity + "\r\n\r\n";


                            frmDetails frm = new frmDetails(frmDetails.OpenType.Calendar, itemProperties);
                            frm.UpdateDetailsText(txt);
                            frm.ShowDialog();
                            frm.Dispose();
                        }
                    }
                    catch
                    {
                    }
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Returns focus to the tab strip at the list's edges. This happens on Up at the first
        /// item, on Down at the last item, and on any Up or Down with no selection, where
        /// SelectedIndices[0] throws into the catch. Left and Right are marked handled so the list
        /// does not act on them, and focus moves to spTab.
        /// </summary>
        private void lstvCallLogs_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up)
            {
                try
                {
                    if (lstvCallLogs.Items[lstvCallLogs.SelectedIndices[0]].Index == 0)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Down)
            {
                try
                {
                    if (lstvCallLogs.Items[lstvCallLogs.SelectedIndices[0]].Index >= lstvCallLogs.Items.Count - 1)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                e.Handled = true;
                spTab.Focus();
            }
        }

        /// <summary>
        /// Same edge-of-list focus rules as the call log list, applied to lvCalendar.
        /// </summary>
        private void lvCalendar_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up)
            {
                try
                {
                    if (lvCalendar.Items[lvCalendar.SelectedIndices[0]].Index == 0)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Down)
            {
                try
                {
                    if (lvCalendar.Items[lvCalendar.SelectedIndices[0]].Index >= lvCalendar.Items.Count - 1)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                e.Handled = true;
                spTab.Focus();
            }
        }

        /// <summary>
        /// Same edge-of-list focus rules as the call log list, applied to lvContacts.
        /// </summary>
        private void lvContacts_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up)
            {
                try
                {
                    if (lvContacts.Items[lvContacts.SelectedIndices[0]].Index == 0)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Down)
            {
                try
                {
                    if (lvContacts.Items[lvContacts.SelectedIndices[0]].Index >= lvContacts.Items.Count - 1)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                e.Handled = true;
                spTab.Focus();
            }
        }

        /// <summary>
        /// Same edge-of-list focus rules as the call log list, applied to lvGallery.
        /// </summary>
        private void lvGallery_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up)
            {
                try
                {
                    if (lvGallery.Items[lvGallery.SelectedIndices[0]].Index == 0)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Down)
            {
                try
                {
                    if (lvGallery.Items[lvGallery.SelectedIndices[0]].Index >= lvGallery.Items.Count - 1)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                e.Handled = true;
                spTab.Focus();
            }
        }

        /// <summary>
        /// Same edge-of-list focus rules as the call log list, applied to lvMessages.
        /// </summary>
        private void lvMessages_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up)
            {
                try
                {
                    if (lvMessages.Items[lvMessages.SelectedIndices[0]].Index == 0)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Down)
            {
                try
                {
                    if (lvMessages.Items[lvMessages.SelectedIndices[0]].Index >= lvMessages.Items.Count - 1)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                e.Handled = true;
                spTab.Focus();
            }
        }

        /// <summary>
        /// Sets the form caption to text, or to the fixed default caption when text is null or
        /// empty, then repaints. If setting the caption throws, the default caption is applied
        /// again.
        /// </summary>
        private void SetHeaderTitle(string text)
        {
            try
            {
                if (!string.IsNullOrEmpty(text))
                {
                    this.Text = text;
                }
                else
                {
                    this.Text = "Rseven 1.0.9";
                }
                this.Refresh();
            }
            catch
            {
                this.Text = "Rseven 1.0.9";
                this.Refresh();
            }
        }

        /// <summary>
        /// Reloads the current tab's data, and is blocked while any loader is running. Image, audio
        /// and video lists are cleared here before reloading; the other loaders receive false.
        /// Afterwards the caption goes back to the default and the cursor to normal.
        /// </summary>
        private void menuRefresh_Click(object sender, EventArgs e)
        {
            if (isAudioRunning || isCalendarRunning || isCallLogRunning
               || isContactRunning || isImageRunning || isMessagesRunning || isVideoRunning)
            {
                Utilities.DisplayError(Constants.ErrorLevel.INFORMATION, rm.GetString("RSEVEN_BUSY", ci));
                return;
            }

            switch (spTab.SelectedIndex)
            {
                case 0:
                    //Call Logs
                    GetAllCallsLogs(false);
                    break;
                case 1:
                    //Messages
                    GetAllMessages(false);
                    break;
                case 2:
                    //Images
                    Utilities.ImageList.Clear();
                    GetImageFiles();
                    break;
                case 3:
                    //Audio
                    Utilities.AudioList.Clear();
                    GetAudioFiles();
                    break;
                case 4:
                    //Video
                    Utilities.VideoList.Clear();
                    GetVideoFiles();
                    break;
                case 5:
                    //Contact
                    GetAllContacts(false);
                    break;
                case 6:
                    //Calendar
                    GetAllCalendar(false);
                    break;
                default:
                    break;
            }

            SetHeaderTitle(null);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Same edge-of-list focus rules as the call log list, applied to lvVideo.
        /// </summary>
        private void lvVideo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up)
            {
                try
                {
                    if (lvVideo.Items[lvVideo.SelectedIndices[0]].Index == 0)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Down)
            {
                try
                {
                    if (lvVideo.Items[lvVideo.SelectedIndices[0]].Index >= lvVideo.Items.Count - 1)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                e.Handled = true;
                spTab.Focus();
            }
        }

        /// <summary>
        /// Same edge-of-list focus rules as the call log list, applied to lvAudio.
        /// </summary>
        private void lvAudio_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up)
            {
                try
                {
                    if (lvAudio.Items[lvAudio.SelectedIndices[0]].Index == 0)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Down)
            {
                try
                {
                    if (lvAudio.Items[lvAudio.SelectedIndices[0]].Index >= lvAudio.Items.Count - 1)
                    {
                        spTab.Focus();
                    }
                }
                catch
                {
                    spTab.Focus();
                }
            }
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                e.Handled = true;
                spTab.Focus();
            }
        }

        /// <summary>
        /// Opens the settings dialog modally. Only when frmSettings reports isChanged does it
        /// reload the current tab, and only if that tab is images, audio or video. The caption is
        /// reset in every case.
        /// </summary>
        private void menuSettings_Click(object sender, EventArgs e)
        {
            frmSettings frm = new frmSettings();
            frm.ShowDialog();
            if (frm.isChanged)
            {
                switch (spTab.SelectedIndex)
                {
                    case 2:
                        //Images
                        Utilities.ImageList.Clear();
                        GetImageFiles();
                        break;
                    case 3:
                        //Audio
                        Utilities.AudioList.Clear();
                        GetAudioFiles();
                        break;
                    case 4:
                        //Video
                        Utilities.VideoList.Clear();
                        GetVideoFiles();
                        break;

                    default:
                        break;
                }
            }

            SetHeaderTitle(null);
        }

        // Select iteams to archive
        private void lvMessages_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                int idx = e.Index;
                // e.Index is the view index and is used directly on MessageList, so both must stay
                // in the same order. An index outside the list throws, and the catch lets the
                // check change with no status update.
                Messages itemProperties = Utilities.MessageList[idx];

                // ItemCheck runs before the item's Checked value changes, so Checked still holds
                // the old state and true means the user is unchecking. The database row is written
                // first, then the in-memory status, so both end at the same 0 or 1.
                if (lvMessages.Items[idx].Checked)
                {
                    //uncheck
                    g_db.UpdateMessage(itemProperties.ItemID, "status", 0);
                    itemProperties.status = 0;
                }
                else
                {
                    //check
                    g_db.UpdateMessage(itemProperties.ItemID, "status", 1);
                    itemProperties.status = 1;
                }
            }
            catch
            {
            }
        }

        // Select iteams to archive
        private void lvGallery_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                // Image items pass the whole Gallery object to UpdateBinary rather than an ID;
                // ImageList order must match the view.
                Gallery itemProperties = Utilities.ImageList[e.Index];
                if (lvGallery.Items[e.Index].Checked)
                {
                    //uncheck
                    g_db.UpdateBinary(itemProperties, "status", 0);
                    itemProperties.status = 0;
                }
                else
                {
                    // Checking is allowed only below Constants.maxImageFileSize. A larger image is
                    // silently forced back to unchecked through e.NewValue, and its in-memory
                    // status is set to 0 without a database write.
                    if (itemProperties.size < Constants.maxImageFileSize)
                    {
                        //check
                        g_db.UpdateBinary(itemProperties, "status", 1);
                        itemProperties.status = 1;
                    }
                    else
                    {
                        e.NewValue = CheckState.Unchecked;
                        itemProperties.status = 0;
                    }
                }
            }
            catch
            {
            }
        }

        // Select iteams to archive
        private void lvVideo_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                Gallery itemProperties = Utilities.VideoList[e.Index];
                if (lvVideo.Items[e.Index].Checked)
                {
                    //uncheck
                    g_db.UpdateBinary(itemProperties, "status", 0);
                    itemProperties.status = 0;
                }
                else if (itemProperties.size < Constants.maxVideoFileSize)
                {
                    //check
                    g_db.UpdateBinary(itemProperties, "status", 1);
                    itemProperties.status = 1;
                }
                else
                {
                    // A file at or above the limit is refused. The user sees its name, the
                    // FILE_SIZE_EXCEED text and its size in whole kilobytes of 1000 (5,500,000
                    // bytes shows 5500 Kb), and e.NewValue keeps the item unchecked. No database
                    // write happens on this path.
                    Utilities.DisplayError(Constants.ErrorLevel.INFORMATION, itemProperties.fileName + " " + rm.GetString("FILE_SIZE_EXCEED", ci) + "\n\r" + itemProperties.size / 1000 + " Kb");

                    e.NewValue = CheckState.Unchecked;
                    itemProperties.status = 0;
                }
            }
            catch
            {
            }
        }

        // Select iteams to archive
        private void lvAudio_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                Gallery itemProperties = Utilities.AudioList[e.Index];
                if (lvAudio.Items[e.Index].Checked)
                {
                    //uncheck
                    g_db.UpdateBinary(itemProperties, "status", 0);
                    itemProperties.status = 0;
                }
                else if (itemProperties.size < Constants.maxVideoFileSize)
                {
                    //check
                    g_db.UpdateBinary(itemProperties, "status", 1);
                    itemProperties.status = 1;
                }
                else
                {
                    // Same refusal as in the video list. The message shows the size cut to whole
                    // kilobytes, and the check is reverted through e.NewValue.
                    Utilities.DisplayError(Constants.ErrorLevel.INFORMATION, itemProperties.fileName + " " + rm.GetString("FILE_SIZE_EXCEED", ci) + "\n\r" + itemProperties.size / 1000 + " Kb");

                    e.NewValue = CheckState.Unchecked;
                    itemProperties.status = 0;
                }
            }
            catch
            {
            }
        }

        // Select iteams to archive
        private void lvCalendar_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                // Calendar rows are updated through UpdateCalendar by itemID; the same old-state
                // rule decides between 0 and 1.
                Calendar itemProperties = Utilities.CalendarList[e.Index];
                if (lvCalendar.Items[e.Index].Checked)
                {
                    //uncheck
                    g_db.UpdateCalendar(itemProperties.itemID, "status", 0);
                    itemProperties.status = 0;
                }
                else
                {
                    //check
                    g_db.UpdateCalendar(itemProperties.itemID, "status", 1);
                    itemProperties.status = 1;
                }
            }
            catch
            {
            }
        }

        // Select iteams to archive
        private void lvContacts_ItemCheck(object sender, ItemCheckEventArgs e)
        {

            try
            {
                // Contacts are updated through UpdateContact by itemID, with the same old-state
                // rule and the same order of database write, then in-memory status.
                Contacts itemProperties = Utilities.ContactsList[e.Index];
                if (lvContacts.Items[e.Index].Checked)
                {
                    //uncheck
                    g_db.UpdateContact(itemProperties.itemID, "status", 0);
                    itemProperties.status = 0;
                }
                else
                {
                    //check
                    g_db.UpdateContact(itemProperties.itemID, "status", 1);
                    itemProperties.status = 1;
                }
            }
            catch
            {
            }
        }

        // Select iteams to archive
        private void lstvCallLogs_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                // Call logs pass the whole CallLogs object to UpdateCallLog rather than an ID,
                // under the same old-state rule.
                CallLogs itemProperties = Utilities.CallLogsList[e.Index];
                if (lstvCallLogs.Items[e.Index].Checked)
                {
                    //uncheck
                    g_db.UpdateCallLog(itemProperties, "status", 0);
                    itemProperties.status = 0;
                }
                else
                {
                    //check
                    g_db.UpdateCallLog(itemProperties, "status", 1);
                    itemProperties.status = 1;
                }
            }
            catch
            {
            }
        }
    }
}

using System;
using System.Collections;
using System.Windows.Forms;
using Belvizo.Interfaces;
using OpenNETCF.ComponentModel;

namespace Belvizo
{
    public partial class frmMain : Form, INetworkListener
    {
        /// <summary>
        /// The form shown again by ReturnToHOMEScreen (the summary form).
        /// </summary>
        public Form parentForm
        {
            get
            {
                return _parentForm;
            }
            set
            {
                _parentForm = value;
            }
        }

        /// <summary>
        /// Number of items picked for the archive run, set by StartSyncing.
        /// </summary>
        public int totalSelected
        {
            get
            {
                return _totalSelected;
            }
        }

        /// <summary>
        /// The calls in this form hand an EventHandler one argument (or none) and rely on the
        /// Compact Framework calling it as (args[0], EventArgs.Empty), or (this, EventArgs.Empty).
        /// Mono's Control.Invoke passes the arguments on as they are, so they are completed here.
        /// </summary>
        public new object Invoke(Delegate method, params object[] args)
        {
            if (method is EventHandler)
            {
                if (args == null || args.Length == 0)
                {
                    args = new object[] { this, EventArgs.Empty };
                }
                else if (args.Length == 1)
                {
                    args = new object[] { args[0], EventArgs.Empty };
                }
            }
            return base.Invoke(method, args);
        }

        /// <summary>
        /// mBW runs the archive started from the menu, mBWAutoUpload the scheduled one. Both run
        /// ThreadUpload; when it returns, FinishUpload puts the form back on the UI thread.
        /// </summary>
        private void InitBW()
        {
            mBW = new BackgroundWorker();
            mBW.DoWork += new DoWorkEventHandler(bw_DoWork);

            mBWAutoUpload = new BackgroundWorker();
            mBWAutoUpload.DoWork += new DoWorkEventHandler(bw_DoWork);
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ThreadUpload((BackgroundWorker)sender, e);
            }
            finally
            {
                EndUploadThread();
            }
        }

        private void EndUploadThread()
        {
            try
            {
                this.BeginInvoke(new EventHandler(FinishUpload), new object[] { this, EventArgs.Empty });
            }
            catch
            {
            }
        }

        /// <summary>
        /// After an archive run: the left menu goes back to Home, the progress form is hidden, the
        /// scheduler (stopped by the run) starts again, and the lists are searched again so they
        /// and the summary show what is left to archive.
        /// </summary>
        private void FinishUpload(object sender, EventArgs e)
        {
            try
            {
                isUploadThreadRunning = false;
                menuHome.Text = rm.GetString("HOME", ci);
                PopFormStack(null, null);
                SetHeaderTitle(null);
                scheduler.Start();
                StartGetData();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called by the searches through Invoke: sender is the text to show while a search runs
        /// (the DEFAULT_REFRESH_* strings), or "" when it has ended, which restores the title.
        /// </summary>
        private void FinishThreadProcessing(object sender, EventArgs e)
        {
            string text = sender as string;
            SetHeaderTitle(text);
            if (string.IsNullOrEmpty(text))
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Called by the network steps through Invoke: sender is the status text for the progress
        /// form.
        /// </summary>
        private void UpdateNetworkThreadUI(object sender, EventArgs e)
        {
            try
            {
                if (formConnection != null)
                {
                    formConnection.SetStatusText(sender as string);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the figures of a manual archive run. sender is the ArrayList of 18 ints built by
        /// ThreadUpload: the seven archived counts (tab order), new contacts, calendar and media,
        /// group contacts, calendar and media, deleted contacts and calendar, the used size,
        /// limitStatus and the quota left.
        /// </summary>
        private void ShowSummaryReport(object sender, EventArgs e)
        {
            try
            {
                ArrayList summary = (ArrayList)sender;
                long[] v = new long[summary.Count];
                for (int i = 0; i < summary.Count; i++)
                {
                    v[i] = Convert.ToInt64(summary[i]);
                }
                string media = rm.GetString("IMAGES", ci) + "/" + rm.GetString("AUDIO", ci) + "/" + rm.GetString("VIDEOS", ci);
                string txt = rm.GetString("CALLHISTORY", ci) + ": " + v[0] + "\r\n";
                txt += rm.GetString("MESSAGES", ci) + ": " + v[1] + "\r\n";
                txt += rm.GetString("IMAGES", ci) + ": " + v[2] + "\r\n";
                txt += rm.GetString("AUDIO", ci) + ": " + v[3] + "\r\n";
                txt += rm.GetString("VIDEOS", ci) + ": " + v[4] + "\r\n";
                txt += rm.GetString("CONTACT", ci) + ": " + v[5] + "\r\n";
                txt += rm.GetString("CALENDAR_TASK", ci) + ": " + v[6] + "\r\n";
                // The restored, group and deleted parts are shown only when something happened.
                if (v[7] + v[8] + v[9] > 0)
                {
                    txt += "\r\n" + rm.GetString("SUMMARY_RESTORED", ci) + "\r\n";
                    txt += rm.GetString("CONTACT", ci) + ": " + v[7] + "\r\n";
                    txt += rm.GetString("CALENDAR_TASK", ci) + ": " + v[8] + "\r\n";
                    txt += media + ": " + v[9] + "\r\n";
                }
                if (v[10] + v[11] + v[12] > 0)
                {
                    txt += "\r\n" + rm.GetString("SUMMARY_GROUP", ci) + "\r\n";
                    txt += rm.GetString("CONTACT", ci) + ": " + v[10] + "\r\n";
                    txt += rm.GetString("CALENDAR_TASK", ci) + ": " + v[11] + "\r\n";
                    txt += media + ": " + v[12] + "\r\n";
                }
                if (v[13] + v[14] > 0)
                {
                    txt += "\r\n" + rm.GetString("SUMMARY_DELETED", ci) + "\r\n";
                    txt += rm.GetString("CONTACT", ci) + ": " + v[13] + "\r\n";
                    txt += rm.GetString("CALENDAR_TASK", ci) + ": " + v[14] + "\r\n";
                }
                txt += "\r\n" + rm.GetString("TOTAL", ci) + (v[15] / 1000) + " " + rm.GetString("KBYTES", ci) + "\r\n";
                // limitStatus 1: an upload was refused for the quota; 2: the quota is nearly used.
                if (v[16] == 1)
                {
                    txt += "\r\n" + rm.GetString("QUOTA_EXCEEDED", ci) + "\r\n";
                }
                else if (v[16] == 2)
                {
                    txt += "\r\n" + rm.GetString("QUOTA_WARNING", ci) + " " + (v[17] / 1000) + " " + rm.GetString("KBYTES", ci) + "\r\n";
                }
                MessageBox.Show(txt, rm.GetString("START_ARCHIVING", ci), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts the seven searches, each on its own thread (the Get* methods clear the list and
        /// start the thread).
        /// </summary>
        private void GetSyncData()
        {
            g_totalSize = 0;
            GetAllCallsLogs(false);
            GetAllMessages(false);
            GetImageFiles();
            GetAudioFiles();
            GetVideoFiles();
            GetAllContacts(false);
            GetAllCalendar(false);
        }

        /// <summary>
        /// Before going back to the summary: each kind's line (items, selected, size) is sent
        /// again from the lists' check state, with the total of the selected size.
        /// </summary>
        private void PrepareSyncingDataView()
        {
            try
            {
                int total = 0;
                int selected;
                long size;

                selected = 0;
                size = 0;
                for (int i = 0; i < lstvCallLogs.Items.Count && i < Utilities.CallLogsList.Count; i++)
                {
                    if (lstvCallLogs.Items[i].Checked)
                    {
                        selected++;
                        size += Utilities.CallLogsList[i].size;
                    }
                }
                total += (int)size;
                UpdateSyncDataView(0, Utilities.CallLogsList.Count, selected, size, isCallLogRunning);

                selected = 0;
                size = 0;
                for (int i = 0; i < lvMessages.Items.Count && i < Utilities.MessageList.Count; i++)
                {
                    if (lvMessages.Items[i].Checked)
                    {
                        selected++;
                        size += Utilities.MessageList[i].size;
                    }
                }
                total += (int)size;
                UpdateSyncDataView(1, Utilities.MessageList.Count, selected, size, isMessagesRunning);

                selected = 0;
                size = 0;
                for (int i = 0; i < lvGallery.Items.Count && i < Utilities.ImageList.Count; i++)
                {
                    if (lvGallery.Items[i].Checked)
                    {
                        selected++;
                        size += Utilities.ImageList[i].size;
                    }
                }
                total += (int)size;
                UpdateSyncDataView(2, Utilities.ImageList.Count, selected, size, isImageRunning);

                selected = 0;
                size = 0;
                for (int i = 0; i < lvAudio.Items.Count && i < Utilities.AudioList.Count; i++)
                {
                    if (lvAudio.Items[i].Checked)
                    {
                        selected++;
                        size += Utilities.AudioList[i].size;
                    }
                }
                total += (int)size;
                UpdateSyncDataView(3, Utilities.AudioList.Count, selected, size, isAudioRunning);

                selected = 0;
                size = 0;
                for (int i = 0; i < lvVideo.Items.Count && i < Utilities.VideoList.Count; i++)
                {
                    if (lvVideo.Items[i].Checked)
                    {
                        selected++;
                        size += Utilities.VideoList[i].size;
                    }
                }
                total += (int)size;
                UpdateSyncDataView(4, Utilities.VideoList.Count, selected, size, isVideoRunning);

                selected = 0;
                size = 0;
                for (int i = 0; i < lvContacts.Items.Count && i < Utilities.ContactsList.Count; i++)
                {
                    if (lvContacts.Items[i].Checked)
                    {
                        selected++;
                        size += Utilities.ContactsList[i].size;
                    }
                }
                total += (int)size;
                UpdateSyncDataView(5, Utilities.ContactsList.Count, selected, size, isContactRunning);

                selected = 0;
                size = 0;
                for (int i = 0; i < lvCalendar.Items.Count && i < Utilities.CalendarList.Count; i++)
                {
                    if (lvCalendar.Items[i].Checked)
                    {
                        selected++;
                        size += Utilities.CalendarList[i].size;
                    }
                }
                total += (int)size;
                UpdateSyncDataView(6, Utilities.CalendarList.Count, selected, size, isCalendarRunning);

                g_totalSize = total;
                UpdateArchiveStatus(g_totalSize);
            }
            catch
            {
            }
        }

        private void UpdateSyncDataView(int type, int count, int selected, long size, bool running)
        {
            // A running search sends its own lines.
            if (!running)
            {
                updateSyncDataValue(type, count + " " + rm.GetString("ITEMS", ci) + " , " + selected + " " + rm.GetString("SELECTED", ci) + ", " + (size / 1000) + " " + rm.GetString("KBYTES", ci), false);
            }
        }
    }
}

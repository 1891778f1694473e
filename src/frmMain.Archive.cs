/*
 * Sets up the main form and runs the archive cycle that sends the phone's collected data to the
 * server. The constructor opens the local database, loads localized strings (falling back to
 * en-GB), moves the database file into the shared folder, applies a pending schema change, builds
 * the seven tabs and starts the scheduler. When the scheduler fires and no collector is busy, it
 * starts mBWAutoUpload. ThreadUpload runs on a worker thread: it logs on, uploads each collected
 * list in a fixed order and, on manual runs, downloads server data and settings before logging out
 * and building a summary. Work is coordinated through the isUploadThreadRunning flag, the Counter
 * array, the formConnection progress form and the threadNetwork field.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using Belvizo.Interfaces;
using MAPIdotnet;
using Microsoft.WindowsCE.Forms;
using OpenNETCF.ComponentModel;
using Microsoft.WindowsMobile.PocketOutlook;

using Belvizo.Properties;

namespace Belvizo
{
    public partial class frmMain : Form, INetworkListener
    {
        #region Variable
        private string msgLine2 = "";

        /// <summary>
        /// Seven per-run tallies. ThreadUpload zeroes them before uploading and copies them into
        /// the first seven summary entries; slots 5 and 6 are reported as 0 when they are negative.
        /// </summary>
        private int[] Counter = new int[7];
        #endregion

        #region Start of UIs
        /// <summary>
        /// Shown by ToggleNoItemDisplay with a hint text whenever the current tab's list view has
        /// no items, and hidden otherwise.
        /// </summary>
        private Label archivedStatus = new Label();

        private Font appFont = new Font("Tahoma", 8, FontStyle.Regular);

        #endregion
        /// <summary>
        /// While true, a manual run of ThreadUpload checks for a newer application version before
        /// fetching system messages. If one is found, the application exits.
        /// </summary>
        private bool gRunOnce = true;

        /// <summary>
        /// One flag per tab. While a tab's flag is set, SetTabIndex skips that tab's refresh, so
        /// the results already in its list are kept when the user returns to it.
        /// </summary>
        private bool[] isSearch = new bool[7];

        #region Initialize app/components
        public frmMain()
        {
            spTab = new SmartphoneTab(SmartphoneTab.TabStyle.border3d);
            InitializeComponent();
            try
            {
                
                // g_db is used only during start-up, to create the database file or apply a schema
                // change. ThreadUpload opens its own Database instance.
                g_db = new Database();

                string newpath = Utilities.GetDir();

                // Strings are read from file-based resources with the base name "belvizo" in the
                // application directory. Every localized text on the form goes through rm and ci.
                rm = System.Resources.ResourceManager.CreateFileBasedResourceManager("belvizo", newpath, null);

                ci = new CultureInfo(Constants.languageLocale);
                try
                {
                    // A throwaway lookup used as a probe. If the resources for the configured
                    // locale cannot be read, the catch logs the locale, switches to en-GB, saves
                    // en-GB as the default, and rebuilds ci so later lookups succeed.
                    rm.GetString("CALLHISTORY", ci);
                }
                catch (Exception ex)
                {
                    Utilities.Logging(ex.Message + ":" + Constants.languageLocale);
                    Constants.languageLocale = "en-GB";
                    Utilities.SetDefaultLanguage("en-GB");
                    ci = new CultureInfo(Constants.languageLocale);

                }
                // Every tab starts out not searching, so the first visit to any tab triggers a
                // refresh.
                for (int i = 0; i < isSearch.Length; i++)
                {
                    isSearch[i] = false;
                }

                mapi = new MAPI();
                stores = mapi.MessageStores;
                // A database left in the application directory is moved into the shared folder.
                // File.Move throws if the destination already exists; the outer catch then shows
                // the message, and the rest of set-up (workers, tabs, scheduler) does not run.
                if (File.Exists(Utilities.GetDir() + "\\Belvizo.sdf"))
                {
                    File.Move(Utilities.GetDir() + "\\Belvizo.sdf", "\\privodexShared\\Belvizo.sdf");
                }
                // With no database in the shared folder, a new one is created. If creation fails,
                // a partly written file is deleted so the next start tries again from scratch, and
                // the application exits.
                if (!File.Exists("\\privodexShared\\Belvizo.sdf"))
                {
                    if (!g_db.CreateDatabase())
                    {
                        Utilities.DisplayError(Constants.ErrorLevel.ERROR, rm.GetString("DB_ERROR", ci));
                        if (File.Exists("\\privodexShared\\Belvizo.sdf"))
                        {
                            File.Delete("\\privodexShared\\Belvizo.sdf");
                        }
                        Application.Exit();
                        return;
                    }
                }
                // A pending schema change is applied once. The file is deleted only after it
                // succeeds, so a failed change stays on disk and is retried at the next start
                // while this start exits.
                string file = Utilities.GetDir() + "\\modified.schema";
                if (File.Exists(file))
                {
                    if (!g_db.ModifiedDatabase(file))
                    {
                        Utilities.DisplayError(Constants.ErrorLevel.ERROR, "Application error...Database creation failed");
                        Application.Exit();
                        return;
                    }
                    else
                    {
                        File.Delete(file);
                    }
                }
                InitBW();
                // Cancelling on the progress form is routed to the Home menu handler.
                FormNetworkConnection.CancelDownloadHandler += new CancelDownloadingHandler(this.FormNetworkConnection_CancelDownloadHandler);
                // The tab indexes 0 to 6 given here are the same values SetTabIndex switches on.
                // Changing the order means changing both places.
                spTab.AddTab(0, rm.GetString("CALLHISTORY", ci), Resources.phone16, panelCallLogs);
                spTab.AddTab(1, rm.GetString("MESSAGES", ci), Resources.mail16, panelMessages);
                spTab.AddTab(2, rm.GetString("IMAGES", ci), Resources.images16, panelGallery);
                spTab.AddTab(3, rm.GetString("AUDIO", ci), Resources.audio16, panelAudio);
                spTab.AddTab(4, rm.GetString("VIDEOS", ci), Resources.video16, panelVideo);
                spTab.AddTab(5, rm.GetString("CONTACT", ci), Belvizo.Properties.Resources.contacts16, panelContacts);
                spTab.AddTab(6, rm.GetString("CALENDAR_TASK", ci), Resources.calendar16, panelCalendar);
                // The call log panel is the one shown first, matching tab 0.
                panelCallLogs.Visible = true;
                RegisterMessageEvent();

                // The scheduler is started last, after the tabs and workers exist, because its
                // handler starts a worker and uses the resource strings.
                scheduler = new Schedule();
                scheduler.SchedulerRaised += new SchedulerEventHandler(scheduler_SchedulerRaised);
                scheduler.Start();
            }
            catch (Exception ex)
            {
                // Any other setup failure is shown, so the user learns why the form opens
                // without the steps that did not run (workers, tabs, scheduler).
                Utilities.DisplayError(Constants.ErrorLevel.ERROR, ex.Message);
            }
        }

        private void scheduler_SchedulerRaised(object sender, SchedulerEventArgs e)
        {
            // An auto backup starts only when all seven collectors are idle. Otherwise the event
            // is dropped, and only the log line records it.
            try
            {
                Utilities.Logging("auto backup started!");
                if (!this.isAudioRunning && !this.isCalendarRunning && !this.isCallLogRunning && !this.isContactRunning && !this.isImageRunning && !this.isMessagesRunning && !this.isVideoRunning)
                {
                    // The scheduler is stopped so it cannot fire again while this run is in
                    // progress. ThreadUpload also stops it, and nothing in this handler restarts
                    // it.
                    scheduler.Stop();
                    if (this.formConnection == null)
                    {

                        // The progress form is created once and reused. ThreadUpload calls its
                        // progress methods without a null check, so it must exist before the
                        // worker starts.
                        this.formConnection = new FormNetworkConnection(rm.GetString("ARCHIVING_WAIT", ci));
                    }

                    // ThreadUpload checks this flag before every item and between phases. Clearing
                    // it from elsewhere is how a run is stopped.
                    isUploadThreadRunning = true;
                    _bStopSearchData = false;
                    // The event's item type is passed as the worker argument.
                    mBWAutoUpload.RunWorkerAsync(e.Itemtype);
                }
            }
            catch (Exception ex)
            {
                Utilities.Logging("error auto backup started..." + ex.Message);
            }
        }
        #endregion

        #region EVENT Handler
        private void FormNetworkConnection_CancelDownloadHandler(object sender, CancelDownloadEventArgs e)
        {
            // Cancelling a download behaves exactly like choosing the Home menu.
            menuHome_Click(null, null);
        }

        // To handle changing of tab
        private void spTab_SelectedIndexChanging(object sender, CancelEventArgs e)
        {
            // Saves the index of the tab being left, before the change happens.
            currentTabIndex = spTab.SelectedIndex;
        }
        private void spTab_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetTabIndex(spTab.SelectedIndex);
        }
        #endregion

        #region Network Handling
        /// <summary>
        /// Uploads the collected items to the server and, when not running as auto backup,
        /// downloads the server's items, groups, tags and settings
        /// </summary>
        private bool ThreadUpload(OpenNETCF.ComponentModel.BackgroundWorker bw, OpenNETCF.ComponentModel.DoWorkEventArgs e)
        {
            // This connection stays open for the whole run and is closed in the finally block,
            // whichever way the method exits.
            Database db = new Database();
            db.OpenCn();
            string sessionId = "";
            string serverUrl = Constants.URL_SERVER;
            bool isAuto = true;
            bool result = true;
            string quotaUsed = string.Empty;
            string quotaLimit = string.Empty;
            string quotaFlag = string.Empty;
            int limitStatus = 0;
            bool noLimit = false;
            Constants.ServerResponse response = Constants.ServerResponse.ERR_NO_NETWORK;
            long used = 0;
            long limit = 0;
            long remaining = 0;
            int newContacts = 0;
            int newCalendar = 0;
            int newMedia = 0;
            int groupContacts = 0;
            int groupCalendar = 0;
            int groupMedia = 0;
            int deletedContacts = 0;
            int deletedCalendar = 0;

            // The per-run tallies are zeroed so the summary reflects only this run.
            for (int i = 0; i < Counter.Length; i++)
            {
                Counter[i] = 0;
            }
            try
            {
                // Only an explicit false argument makes this a manual run. A null e or a non-bool
                // argument throws here, and the catch falls back to auto mode, which skips the
                // server downloads and the summary dialog.
                isAuto = (bool)e.Argument;
            }
            catch
            {
                isAuto = true;
            }
            // The last-run time is stored before anything can fail, so it is updated even for runs
            // that stop at logon.
            Utilities.SetLastArchiveRun(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));
            // The scheduler is stopped for the duration of the run, and this method never restarts
            // it.
            scheduler.Stop();
            try
            {
                // Files in the Attachment folder are deleted one at a time. A file that cannot be
                // deleted is skipped so the rest are still removed.
                if (Directory.Exists(Utilities.GetDir() + "\\Attachment"))
                {
                    string[] attachments = Directory.GetFiles(Utilities.GetDir() + "\\Attachment");
                    foreach (string attachment in attachments)
                    {
                        try
                        {
                            File.Delete(attachment);
                        }
                        catch { }
                    }
                }
                // formConnection is dereferenced without a null check, so whoever starts the
                // worker must create it first.
                formConnection.resetProgressValue();
                // Stopping this early returns true while still marking the worker as cancelled.
                // Later stops set result to false.
                if (!isUploadThreadRunning)
                {
                    SetStopping(e);
                    return result;
                }
                // MobileLogon fills the session id and the three quota strings used below. If it
                // fails, the run ends with false.
                if (!MobileLogon(ref sessionId, isAuto, ref quotaUsed, ref quotaLimit, ref quotaFlag))
                {
                    SetStopping(e);
                    result = false;
                    return result;
                }
                // An empty quota string counts as 0, and a non-numeric one throws into the outer
                // catch, which ends the run with false. Example: limit 50000000 and used 20000000
                // give remaining 30000000, which is passed by ref to the metered uploads.
                used = !string.IsNullOrEmpty(quotaUsed) ? Convert.ToInt64(quotaUsed) : 0;
                limit = !string.IsNullOrEmpty(quotaLimit) ? Convert.ToInt64(quotaLimit) : 0;
                remaining = limit - used;
                // When the flag is "1", limit errors from the uploads never set limitStatus. Any
                // other value, including empty, leaves noLimit false.
                if (quotaFlag == "1")
                {
                    noLimit = true;
                }
                // An empty session id after a successful logon also ends the run. Only a manual
                // run tells the user.
                if (sessionId.Length == 0)
                {
                    if (!isAuto)
                    {
                        Utilities.DisplayError(Constants.ErrorLevel.INFORMATION, rm.GetString("NETWORK_NO_RESPONSE", ci) + "\r\n");
                    }
                    SetStopping(e);
                    result = false;
                    return result;
                }
                if (!isUploadThreadRunning)
                {
                    SetStopping(e);
                    result = false;
                    return result;
                }
                formConnection.resetProgressValue();
                // Deleted contacts and calendar entries are fetched before any upload, on auto
                // runs as well as manual ones. Their counts go into the summary.
                deletedContacts = DownloadDeletedContact(sessionId);
                formConnection.resetProgressValue();
                if (!isUploadThreadRunning)
                {
                    SetStopping(e);
                    result = false;
                    return result;
                }
                deletedCalendar = DownloadDeleteCalendar(sessionId);
                // The progress bar maximum is g_totalSize during the upload phase and is set back
                // to 0 once all lists are sent.
                formConnection.setMaxProgressValue = g_totalSize;
                formConnection.resetProgressValue();

                // Upload the collected items
                bool stopped = false;
                // A no-network reply does not break the loop at once. It clears networkOk, and the
                // check at the top of the next item, in this list or the next one, stops the run.
                // If the failing item is the last of all seven lists, nothing stops, and a manual
                // run goes on to the download phase.
                bool networkOk = true;
                // The lists are sent in a fixed order: contacts, call logs, messages, images,
                // audio, video, calendar. Once stopped is set, every later list is skipped.
                foreach (Contacts contact in Utilities.ContactsList)
                {
                    if (!isUploadThreadRunning || !networkOk)
                    {
                        SetStopping(e);
                        result = false;
                        stopped = true;
                        break;
                    }
                    // Contact uploads do not take the remaining quota and never set limitStatus.
                    response = UploadContact(contact, sessionId, isAuto);
                    if (response == Constants.ServerResponse.ERR_NO_NETWORK)
                    {
                        networkOk = false;
                    }
                }
                if (!stopped)
                {
                    foreach (CallLogs call in Utilities.CallLogsList)
                    {
                        if (!isUploadThreadRunning || !networkOk)
                        {
                            SetStopping(e);
                            result = false;
                            stopped = true;
                            break;
                        }
                        // Call logs and the later metered uploads receive remaining by ref, so
                        // each one works against the quota left after the items before it.
                        response = UploadCallLogs(call, sessionId, isAuto, ref remaining);
                        if (response == Constants.ServerResponse.ERR_NO_NETWORK)
                        {
                            networkOk = false;
                        }
                        // A limit reply marks the run as over quota (status 1) unless the account
                        // has no limit. Later replies never clear this status.
                        if (response == Constants.ServerResponse.ERR_EXCEED_LIMIT && !noLimit)
                        {
                            limitStatus = 1;
                        }
                    }
                }
                if (!stopped)
                {
                    foreach (Messages msg in Utilities.MessageList)
                    {
                        if (!isUploadThreadRunning || !networkOk)
                        {
                            SetStopping(e);
                            result = false;
                            stopped = true;
                            break;
                        }
                        response = UploadMessages(msg, sessionId, isAuto, ref remaining);
                        if (response == Constants.ServerResponse.ERR_NO_NETWORK)
                        {
                            networkOk = false;
                        }
                        if (response == Constants.ServerResponse.ERR_EXCEED_LIMIT && !noLimit)
                        {
                            limitStatus = 1;
                        }
                    }
                }
                if (!stopped)
                {
                    foreach (Gallery img in Utilities.ImageList)
                    {
                        if (!isUploadThreadRunning || !networkOk)
                        {
                            SetStopping(e);
                            result = false;
                            stopped = true;
                            break;
                        }
                        response = UploadBinaryFiles(img, Constants.BinaryType.IMAGE, sessionId, isAuto, ref remaining);
                        if (response == Constants.ServerResponse.ERR_NO_NETWORK)
                        {
                            networkOk = false;
                        }
                        if (response == Constants.ServerResponse.ERR_EXCEED_LIMIT && !noLimit)
                        {
                            limitStatus = 1;
                        }
                    }
                }
                if (!stopped)
                {
                    foreach (Gallery audio in Utilities.AudioList)
                    {
                        if (!isUploadThreadRunning || !networkOk)
                        {
                            SetStopping(e);
                            result = false;
                            stopped = true;
                            break;
                        }
                        response = UploadBinaryFiles(audio, Constants.BinaryType.AUDIO, sessionId, isAuto, ref remaining);
                        if (response == Constants.ServerResponse.ERR_NO_NETWORK)
                        {
                            networkOk = false;
                        }
                        if (response == Constants.ServerResponse.ERR_EXCEED_LIMIT && !noLimit)
                        {
                            limitStatus = 1;
                        }
                    }
                }
                if (!stopped)
                {
                    foreach (Gallery video in Utilities.VideoList)
                    {
                        if (!isUploadThreadRunning || !networkOk)
                        {
                            SetStopping(e);
                            result = false;
                            stopped = true;
                            break;
                        }
                        response = UploadBinaryFiles(video, Constants.BinaryType.VIDEO, sessionId, isAuto, ref remaining);
                        if (response == Constants.ServerResponse.ERR_NO_NETWORK)
                        {
                            networkOk = false;
                        }
                        if (response == Constants.ServerResponse.ERR_EXCEED_LIMIT && !noLimit)
                        {
                            limitStatus = 1;
                        }
                    }
                }
                if (!stopped)
                {
                    foreach (Calendar cal in Utilities.CalendarList)
                    {
                        if (!isUploadThreadRunning || !networkOk)
                        {
                            SetStopping(e);
                            result = false;
                            stopped = true;
                            break;
                        }
                        response = UploadCalendar(cal, sessionId, isAuto);
                        if (response == Constants.ServerResponse.ERR_NO_NETWORK)
                        {
                            networkOk = false;
                        }
                        if (response == Constants.ServerResponse.ERR_EXCEED_LIMIT && !noLimit)
                        {
                            limitStatus = 1;
                        }
                    }
                }
                if (!stopped)
                {
                    formConnection.setMaxProgressValue = 0;
                }

                // Download the server data
                if (!stopped && !isAuto)
                {
                    formConnection.resetProgressValue();
                    if (!isUploadThreadRunning)
                    {
                        SetStopping(e);
                        result = false;
                        stopped = true;
                    }
                    if (!stopped)
                    {
                        newContacts = DownloadContact(sessionId);
                        formConnection.resetProgressValue();
                        // A stop found after the contact, media or calendar downloads leaves
                        // result as it was. The stops around the group, tag and logon steps set it
                        // to false.
                        if (!isUploadThreadRunning)
                        {
                            SetStopping(e);
                            stopped = true;
                        }
                    }
                    if (!stopped)
                    {
                        newMedia = DownloadMedia(sessionId);
                        formConnection.resetProgressValue();
                        if (!isUploadThreadRunning)
                        {
                            SetStopping(e);
                            stopped = true;
                        }
                    }
                    if (!stopped)
                    {
                        newCalendar = DownloadCalendar(sessionId);
                        formConnection.resetProgressValue();
                        groupMedia = DownloadGroupMedia(sessionId);
                        formConnection.resetProgressValue();
                        if (!isUploadThreadRunning)
                        {
                            SetStopping(e);
                            stopped = true;
                        }
                    }
                    if (!stopped)
                    {
                        groupContacts = DownloadGroupContact(sessionId);
                        formConnection.resetProgressValue();
                        groupCalendar = DownloadGroupCalendar(sessionId);
                        formConnection.resetProgressValue();
                        if (!isUploadThreadRunning)
                        {
                            SetStopping(e);
                            result = false;
                            stopped = true;
                        }
                    }
                    if (!stopped)
                    {
                        // The worker thread cannot touch controls directly, so the status text is
                        // passed to the UI thread through Invoke.
                        this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { rm.GetString("UPDATE_SEND", ci) });
                        string command = "command=getAllUserSendProfile&mimeType=text/text&sessionID=" + sessionId + "&userID=" + Utilities.GetUserId();
                        Utilities.Logging("command=getAllUserSendProfile");
                        try
                        {
                            // Each server fetch is wrapped on its own, so a failed request or a
                            // parse error leaves the stored list unchanged and the next step still
                            // runs; the catch closes a reply that a parse error left open.
                            Stream resp = RequestServerData(serverUrl, ThreadNetwork.ConnectionType.USER_SEND, command);
                            if (resp != null)
                            {
                                Utilities.SetSendList(Utilities.ParseSendProfileXML(resp));
                                resp.Close();
                            }
                        }
                        catch { threadNetwork.CloseResp(); }
                        formConnection.resetProgressValue();
                        if (!isUploadThreadRunning)
                        {
                            SetStopping(e);
                            stopped = true;
                        }
                    }
                    if (!stopped)
                    {
                        this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { rm.GetString("UPDATE_USER_GROUP", ci) });
                        string command = "command=getAllUserGroup&mimeType=text/text&sessionID=" + sessionId + "&userID=" + Utilities.GetUserId();
                        Utilities.Logging("command=getAllUserGroup");
                        try
                        {
                            Stream resp = RequestServerData(serverUrl, ThreadNetwork.ConnectionType.USER_GROUP, command);
                            if (resp != null)
                            {
                                Utilities.SetGroupList(Utilities.ParseTagXML(resp));
                                resp.Close();
                            }
                        }
                        catch { threadNetwork.CloseResp(); }
                        formConnection.resetProgressValue();
                        if (!isUploadThreadRunning)
                        {
                            SetStopping(e);
                            result = false;
                            stopped = true;
                        }
                    }
                    if (!stopped)
                    {
                        this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { rm.GetString("UPDATE_TAGS", ci) });
                        string command = "command=getUserTag&mimeType=text/text&sessionID=" + sessionId + "&userID=" + Utilities.GetUserId();
                        Utilities.Logging("command=getUserTag");
                        try
                        {
                            Stream resp = RequestServerData(serverUrl, ThreadNetwork.ConnectionType.USER_TAG, command);
                            if (resp != null)
                            {
                                Utilities.SetTagList(Utilities.ParseTagXML(resp));
                                resp.Close();
                            }
                        }
                        catch { threadNetwork.CloseResp(); }
                        formConnection.resetProgressValue();
                        if (!isUploadThreadRunning)
                        {
                            SetStopping(e);
                            result = false;
                            stopped = true;
                        }
                    }
                    if (!stopped)
                    {
                        this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { rm.GetString("GET_SERVER_SETTING", ci) });
                        string command = "command=getUserFileSizeLimit&mimeType=text/text&sessionID=" + sessionId + "&userID=" + Utilities.GetUserId();
                        Utilities.Logging("command=getUserFileSizeLimit");
                        try
                        {
                            // The file-size limits are fetched through the USER_TAG connection
                            // type and parsed as a tag list. Entries 0, 1 and 2 are the image,
                            // audio and video limits.
                            Stream resp = RequestServerData(serverUrl, ThreadNetwork.ConnectionType.USER_TAG, command);
                            if (resp != null)
                            {
                                ArrayList sizes = Utilities.ParseTagXML(resp);
                                resp.Close();
                                if (sizes != null)
                                {
                                    // Each limit is set in its own try, so a list with only two
                                    // entries still updates image and audio, and the missing index
                                    // is skipped.
                                    try
                                    {
                                        Utilities.SetFileSize(sizes[0].ToString(), Constants.BinaryType.IMAGE);
                                    }
                                    catch { }
                                    try
                                    {
                                        Utilities.SetFileSize(sizes[1].ToString(), Constants.BinaryType.AUDIO);
                                    }
                                    catch { }
                                    try
                                    {
                                        Utilities.SetFileSize(sizes[2].ToString(), Constants.BinaryType.VIDEO);
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { threadNetwork.CloseResp(); }
                    }
                }

                // Check for updates and system messages
                if (!stopped && !isAuto)
                {
                    // Only when gRunOnce is set is the version check done. A true result marks the
                    // work complete, exits the application on the UI thread, and returns before
                    // logout and the summary; the finally block still closes the database.
                    if (gRunOnce)
                    {
                        this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { rm.GetString("CHECKING_UPDATES", ci) });
                        formConnection.resetProgressValue();
                        if (CheckAppVersion())
                        {
                            if (e != null)
                            {
                                e.Result = "Completed";
                                this.Invoke(new MethodInvoker(Application.Exit));
                            }
                            return true;
                        }
                    }
                    formConnection.resetProgressValue();
                    if (!isUploadThreadRunning)
                    {
                        SetStopping(e);
                        stopped = true;
                    }
                    if (!stopped)
                    {
                        this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { rm.GetString("GET_SERVER_SETTING", ci) });
                        string command = "command=getSystemMessages&sessionID=" + sessionId + "&mimeType=text/text&";
                        Utilities.Logging("command=getSystemMessages");
                        try
                        {
                            Stream resp = RequestServerData(serverUrl, ThreadNetwork.ConnectionType.USER_TAG, command);
                            if (resp != null)
                            {
                                ArrayList messages = Utilities.ParseTagXML(resp);
                                resp.Close();
                                if (messages != null)
                                {
                                    string lastMessage = Utilities.GetSystemMessage();
                                    try
                                    {
                                        string newMessage = messages[0].ToString();
                                        // A system message is shown only if it is non-empty and
                                        // differs from the stored one. It is then saved, so the
                                        // same text is not shown on the next run. A null stored
                                        // message throws and is swallowed.
                                        if (lastMessage.CompareTo(newMessage) != 0 && newMessage.Length > 0)
                                        {
                                            MessageBox.Show(newMessage);
                                            Utilities.SetSystemMessage(newMessage);
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { threadNetwork.CloseResp(); }
                    }
                }
                if (!stopped)
                {
                    bool loggedIn = false;
                    // The logout passes the quota strings by ref, so the summary below uses
                    // whatever values they hold after this call. A stopped run skips the logout.
                    MobileLogin(Constants.Logon.LOGOUT, "", "", ref sessionId, ref loggedIn, ref quotaUsed, ref quotaLimit, ref quotaFlag);
                }

                // Build the summary of this run
                int quotaLeft = 0;
                try
                {
                    used = !string.IsNullOrEmpty(quotaUsed) ? Convert.ToInt64(quotaUsed) : 0;
                    limit = !string.IsNullOrEmpty(quotaLimit) ? Convert.ToInt64(quotaLimit) : 0;
                    // The warning band is the last 1000000 below the limit. Example: limit
                    // 50000000 and used 49500000 give warningLevel 49000000, so a run with flag
                    // "0" that hit no limit error gets status 2.
                    long warningLevel = limit - 1000000;
                    // If limit minus used does not fit in an int, Convert.ToInt32 throws before
                    // the status check. The catch then leaves quotaLeft at 0 and limitStatus
                    // unchanged.
                    quotaLeft = Convert.ToInt32(limit - used);
                    if (quotaFlag == "0" && used <= limit && used >= warningLevel && limitStatus == 0)
                    {
                        limitStatus = 2;
                    }
                }
                catch { }
                // Closes any reply still held by the last network request.
                if (threadNetwork != null)
                {
                    threadNetwork.CloseResp();
                }
                // The summary has 18 entries in this order: the seven counters, new contacts,
                // calendar and media, group contacts, calendar and media, deleted contacts and
                // calendar, then used size, limitStatus and quotaLeft. Both the dialog and the
                // stored string depend on this order.
                ArrayList summary = new ArrayList();
                summary.Add(Counter[0]);
                summary.Add(Counter[1]);
                summary.Add(Counter[2]);
                summary.Add(Counter[3]);
                summary.Add(Counter[4]);
                if (Counter[5] < 0)
                {
                    summary.Add(0);
                }
                else
                {
                    summary.Add(Counter[5]);
                }
                if (Counter[6] < 0)
                {
                    summary.Add(0);
                }
                else
                {
                    summary.Add(Counter[6]);
                }
                summary.Add(newContacts);
                summary.Add(newCalendar);
                summary.Add(newMedia);
                summary.Add(groupContacts);
                summary.Add(groupCalendar);
                summary.Add(groupMedia);
                summary.Add(deletedContacts);
                summary.Add(deletedCalendar);
                // This conversion sits outside the inner try, so a non-numeric used value here
                // sends the whole run to the outer catch, and no summary is saved.
                long usedSize = !string.IsNullOrEmpty(quotaUsed) ? Convert.ToInt64(quotaUsed) : 0;
                summary.Add(usedSize);
                summary.Add(limitStatus);
                summary.Add(quotaLeft);
                // Only a manual run shows the summary dialog. Auto runs just store it.
                if (!isAuto)
                {
                    this.Invoke(new EventHandler(ShowSummaryReport), new object[] { summary });
                }
                // The values are joined with a trailing comma. For example, three contacts and
                // nothing else would begin "3,0,0,...", with 18 values in all.
                string lastItems = string.Empty;
                foreach (object value in summary)
                {
                    lastItems = lastItems + value.ToString() + ",";
                }
                Utilities.SetAutoBackupLastItem(lastItems);
                if (e != null)
                {
                    e.Result = "Completed";
                }
            }
            catch
            {
                // Any unexpected exception ends the run with false. No summary is stored and
                // e.Result is left unset.
                result = false;
            }
            finally
            {
                db.CloseCn();
                // A garbage collection is forced after every run, including runs that failed.
                GC.Collect();
            }
            return result;
        }

        private void SetStopping(OpenNETCF.ComponentModel.DoWorkEventArgs e)
        {
            // Marks the worker's result as cancelled. A null e is allowed so that callers passing
            // no event arguments do not fail here.
            if (e != null)
            {
                e.Result = "Stopping...";
                e.Cancel = true;
            }
        }

        private Stream RequestServerData(string serverUrl, ThreadNetwork.ConnectionType type, string command)
        {
            Stream resp = null;
            // The new ThreadNetwork is kept in a field so that ThreadUpload's catch blocks and
            // final cleanup can close its reply. The stream is returned only when the blocking
            // request succeeds, otherwise null, and the caller must close it.
            threadNetwork = new ThreadNetwork(this, serverUrl, type, null, command);
            if (threadNetwork.BlockingUpload(out resp))
            {
                return resp;
            }
            return null;
        }

        /// <summary>
        /// Type-specific post download processing
        /// </summary>
        public void DownloadComplete(Stream stream, ThreadNetwork.ConnectionType type, object data)
        {
            // Only the handled types set this flag and hide the progress form. Any other type
            // falls through without hiding it.
            bool bDownloadCompleted = false;
            switch (type)
            {
                case ThreadNetwork.ConnectionType.MARKUP:
                case ThreadNetwork.ConnectionType.IMAGE:
                    {
                        string errMsg = null;
                        // If the server reply reports an upload error, the user is asked whether
                        // to continue. Answering No stops the current network thread, while Yes
                        // lets it carry on.
                        if (!Utilities.processHttpResp(stream, out errMsg))
                        {
                            if (DialogResult.No == MessageBox.Show("There is an error during uploading your files [ " + errMsg + " ] \r\nContinue upload?", "Privodex",
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
                            {
                                threadNetwork.Stop();
                            }
                        }
                        if (stream != null)
                        {
                            stream.Close();
                        }

                        bDownloadCompleted = true;
                        SetHeaderTitle(null);
                        break;
                    }

                case ThreadNetwork.ConnectionType.USER_TAG:
                    {
                        StreamReader reader = new StreamReader(stream);
                        // The tag list is parsed straight from the reply stream and replaces the
                        // stored tag list.
                        ArrayList results = Utilities.ParseTagXML(stream);
                        Utilities.SetTagList(results);
                        if (stream != null) { stream.Close(); }
                        bDownloadCompleted = true;
                        break;
                    }

                case ThreadNetwork.ConnectionType.USER_GROUP:
                    {
                        StreamReader reader = new StreamReader(stream);
                        // The group reply uses the same tag-list parser and replaces the stored
                        // group list.
                        ArrayList results = Utilities.ParseTagXML(stream);
                        Utilities.SetGroupList(results);
                        if (stream != null) { stream.Close(); }
                        bDownloadCompleted = true;
                        break;
                    }

                case ThreadNetwork.ConnectionType.ERROR:
                    {
                        Exception ex = data as Exception;
                        // On a network error, the exception passed in data supplies the detail
                        // shown after the no-response text.
                        Utilities.DisplayError(Constants.ErrorLevel.INFORMATION, rm.GetString("NETWORK_NO_RESPONSE", ci) + "\r\n" + ex.Message);

                        bDownloadCompleted = true;
                        break;
                    }

                default:
                    break;
            }
            if (bDownloadCompleted)
            {
                // Pending UI messages are pumped before the progress form is hidden.
                Application.DoEvents();
                //Hide the progress form in the UIthread
                this.Invoke(new EventHandler(this.PopFormStack));
            }
        }

        private void PopFormStack(object sender, EventArgs e)
        {
            try
            {
                // Hides the shared progress form if one exists. Any error while hiding is ignored.
                Form frm = formConnection;
                if (frm != null) frm.Hide();
            }
            catch
            {
            }
        }


        private void PrepareSyncingData(ref ArrayList uploadList)
        {
            int i = 0;
            // The list is cleared first, so it holds only items that are checked right now.
            uploadList.Clear();

            //PREPARE contacts for syncing
            for (i = 0; i < lvContacts.Items.Count; i++)
            {
                // A list view row and the data list entry at the same index are assumed to be the
                // same item, so the view must be filled in list order for the right items to be
                // picked.
                if (lvContacts.Items[i].Checked)
                {
                    Contacts cont = Utilities.ContactsList[i];
                    uploadList.Add(cont);
                }
            }
            i = 0;
            //PREPARE call logs for syncing

            for (i = 0; i < lstvCallLogs.Items.Count; i++)
            {
                if (lstvCallLogs.Items[i].Checked)
                {
                    CallLogs call = Utilities.CallLogsList[i];
                    uploadList.Add(call);
                }
            }
            //PREPARE message for syncing
            int j = lvMessages.Items.Count - 1;
            // Messages are scanned from the last row to the first. For example, with three rows, j
            // is 2 and rows 2, 1 and 0 are checked in that order, so checked messages are added
            // newest-row-first.
            for (i = 0; i <= j; i++)
            {
                if (lvMessages.Items[j - i].Checked)
                {

                    Messages msg = Utilities.MessageList[j - i];

                    uploadList.Add(msg);
                }
            }
            //PREPARE Images for syncing
            for (i = 0; i < lvGallery.Items.Count; i++)
            {
                if (lvGallery.Items[i].Checked)
                {
                    Gallery img = Utilities.ImageList[i];
                    uploadList.Add(img);
                }
            }
            //PREPARE Audios for syncing

            for (i = 0; i < lvAudio.Items.Count; i++)
            {
                if (lvAudio.Items[i].Checked)
                {
                    Gallery audio = Utilities.AudioList[i];
                    uploadList.Add(audio);
                }
            }
            //PREPARE Videos for syncing
            for (i = 0; i < lvVideo.Items.Count; i++)
            {
                if (lvVideo.Items[i].Checked)
                {
                    Gallery video = Utilities.VideoList[i];
                    uploadList.Add(video);
                }
            }
            //PREPARE Calendar for syncing
            for (i = 0; i < lvCalendar.Items.Count; i++)
            {
                if (lvCalendar.Items[i].Checked)
                {
                    Calendar cal = Utilities.CalendarList[i];
                    uploadList.Add(cal);
                }
            }
        }
        //End of Media backup-syncing precedure

        #endregion

        #region Helper
        private void ToggleNoItemDisplay(ListView lv, string msg)
        {
            // A list with any items hides the hint label. An empty list shows msg, which is either
            // the refreshing text or the empty text chosen by the caller.
            if (lv.Items.Count > 0)
                archivedStatus.Visible = false;
            else
            {
                archivedStatus.Visible = true;
                archivedStatus.Text = msg;
            }
        }

        // Handle Tab switching events here

        public void SetTabIndex(int Index)
        {
            // All seven panels are hidden first, and each case then shows only its own panel.
            panelCallLogs.Visible = false;
            panelMessages.Visible = false;
            panelGallery.Visible = false;
            panelAudio.Visible = false;
            panelVideo.Visible = false;
            panelContacts.Visible = false;
            panelCalendar.Visible = false;

            spTab.SelectedIndex = Index;
            switch (Index)
            {
                case 0:
                    // While a tab's collector is still running, the refreshing hint is shown
                    // instead of the empty hint. A refresh is requested unless that tab is showing
                    // search results.
                    if (isCallLogRunning)
                    {
                        ToggleNoItemDisplay(lstvCallLogs, rm.GetString("DEFAULT_REFRESH_CALL", ci));
                    }
                    else
                    {
                        ToggleNoItemDisplay(lstvCallLogs, rm.GetString("DEFAULT_EMPTY_CALL", ci));
                    }
                    if (!isSearch[0])
                    {

                        menuRefresh_Click(null, null);

                    }


                    panelCallLogs.Visible = true;
                    break;

                case 1:

                    if (isMessagesRunning)
                    {
                        ToggleNoItemDisplay(lvMessages, rm.GetString("DEFAULT_REFRESH_MSG", ci));
                    }
                    else
                    {
                        ToggleNoItemDisplay(lvMessages, rm.GetString("DEFAULT_EMPTY_MSG", ci));
                    }
                    if (!isSearch[1])
                    {

                        menuRefresh_Click(null, null);

                    }



                    panelMessages.Visible = true;

                    lvMessages.Invalidate();
                    break;

                case 2:
                    if (isImageRunning)
                    {
                        ToggleNoItemDisplay(lvGallery, rm.GetString("DEFAULT_REFRESH_IMG", ci));
                    }
                    else
                    {
                        ToggleNoItemDisplay(lvGallery, rm.GetString("DEFAULT_EMPTY_IMG", ci));
                    }
                    if (!isSearch[2])
                    {

                        menuRefresh_Click(null, null);

                    }


                    panelGallery.Visible = true;
                    lvGallery.Invalidate();
                    break;

                case 3:
                    if (isAudioRunning)
                    {
                        ToggleNoItemDisplay(lvAudio, rm.GetString("DEFAULT_REFRESH_AUDIO", ci));
                    }
                    else
                    {
                        ToggleNoItemDisplay(lvAudio, rm.GetString("DEFAULT_EMPTY_AUDIO", ci));
                    }
                    // The audio tab reads search flag 4, and the video tab below reads flag 3.
                    if (!isSearch[4])
                    {

                        menuRefresh_Click(null, null);

                    }


                    panelAudio.Visible = true;
                    break;

                case 4:
                    if (isVideoRunning)
                    {
                        ToggleNoItemDisplay(lvVideo, rm.GetString("DEFAULT_REFRESH_VIDEO", ci));
                    }
                    else
                    {
                        ToggleNoItemDisplay(lvVideo, rm.GetString("DEFAULT_EMPTY_VIDEO", ci));
                    }
                    if (!isSearch[3])
                    {

                        menuRefresh_Click(null, null);

                    }



                    panelVideo.Visible = true;
                    break;

                case 5:
                    if (isContactRunning)
                    {
                        ToggleNoItemDisplay(lvContacts, rm.GetString("DEFAULT_REFRESH_CONTACT", ci));
                    }
                    else
                    {
                        ToggleNoItemDisplay(lvContacts, rm.GetString("DEFAULT_EMPTY_CONTACT", ci));
                    }
                    if (!isSearch[5])
                    {

                        menuRefresh_Click(null, null);

                    }


                    panelContacts.Visible = true;
                    break;

                case 6:
                    if (isCalendarRunning)
                    {
                        ToggleNoItemDisplay(lvCalendar, rm.GetString("DEFAULT_REFRESH_CAL", ci));
                    }
                    else
                    {
                        ToggleNoItemDisplay(lvCalendar, rm.GetString("DEFAULT_EMPTY_CAL", ci));
                    }
                    if (!isSearch[6])
                    {

                        menuRefresh_Click(null, null);

                    }


                    panelCalendar.Visible = true;
                    break;
            }
        }
        /// <summary>
        /// Start of thread to crawl for data to sync
        /// </summary>
        public void StartGetData()
        {
            // A new collection is refused while any of the seven collectors is still running.
            if (this.isAudioRunning || this.isCalendarRunning || this.isCallLogRunning || this.isContactRunning || this.isImageRunning || this.isMessagesRunning || this.isVideoRunning)
            {
                Utilities.DisplayError(Constants.ErrorLevel.INFORMATION, rm.GetString("PRIVODEX_BUSY", ci));
            }
            else
            {
                // The stop flag is cleared before collecting starts, so a stop from an earlier run
                // does not end this one at once.
                _bStopSearchData = false;
                GetSyncData();
            }
        }
        #endregion
    }
}

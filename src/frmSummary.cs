/*
 * Builds the start screen as eight rows in a SummaryListView: seven for the kinds of data frmMain
 * shows, and row 7 for archiving. The constructor applies the saved server address and language to
 * Constants and creates the one frmMain kept for this form's life. It then reads the row titles
 * from the file-based resources, subscribes to frmMain's static updateSyncData event, and only
 * then starts the searches. Search reports arrive through that event and are moved onto the UI
 * thread, where they change a row's second line and processing flag, or the archive total. Opening
 * a row shows frmMain at that tab and hides this form; when the user closes frmMain, this form
 * comes back.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

namespace Belvizo
{
    /// <summary>
    /// The start form: one row for each kind of data with its search figures, and an archive row
    /// with the last archive run. Choosing a kind opens frmMain at that tab; choosing the archive
    /// row starts the archive run.
    /// </summary>
    public class frmSummary : System.Windows.Forms.Form
    {
        /// <summary>
        /// Rows 0-6 are both the tab index passed to frmMain.SetTabIndex and the dataType a search
        /// reports. Row 7 is the archive row, so it must be the eighth item added.
        /// </summary>
        private const int ARCHIVE_ROW = 7;

        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuOpen;
        private System.Windows.Forms.MenuItem menuExit;
        private SummaryListView summaryList;

        private frmMain mainForm;
        private ResourceManager rm;
        private CultureInfo ci;
        /// <summary>
        /// Stays empty until a report with dataType 7 arrives; after that it is shown in brackets
        /// in the archive row's title.
        /// </summary>
        private string archiveTotal = "";

        public frmSummary(string[] args)
        {
            InitializeComponent();

            // The settings read at start: the server address and the language.
            string url = Utilities.GetServerPath();
            // An empty or null value keeps the Constants default.
            if (!string.IsNullOrEmpty(url))
            {
                Constants.URL_SERVER = url;
            }
            string lang = Utilities.GetDefaultLanguage();
            if (!string.IsNullOrEmpty(lang))
            {
                Constants.languageLocale = lang;
            }

            mainForm = new frmMain();
            mainForm.parentForm = this;
            // This handler turns a user's close of frmMain into a return to this form.
            mainForm.FormClosing += new FormClosingEventHandler(mainForm_FormClosing);

            // frmMain falls back to en-GB when the language cannot be loaded, so the strings are
            // read after it is made.
            rm = ResourceManager.CreateFileBasedResourceManager("belvizo", Utilities.GetDir(), null);
            ci = new CultureInfo(Constants.languageLocale);

            menuOpen.Text = rm.GetString("OPEN", ci);
            // Keep this order: item i must be the row for tab i and dataType i.
            summaryList.Items.Add(new ListItem(BelvizoIcon.callLogs, rm.GetString("CALLHISTORY", ci), "", null, false));
            summaryList.Items.Add(new ListItem(BelvizoIcon.messages, rm.GetString("MESSAGES", ci), "", null, false));
            summaryList.Items.Add(new ListItem(BelvizoIcon.images, rm.GetString("IMAGES", ci), "", null, false));
            summaryList.Items.Add(new ListItem(BelvizoIcon.audio, rm.GetString("AUDIO", ci), "", null, false));
            summaryList.Items.Add(new ListItem(BelvizoIcon.video, rm.GetString("VIDEOS", ci), "", null, false));
            summaryList.Items.Add(new ListItem(BelvizoIcon.contacts, rm.GetString("CONTACT", ci), "", null, false));
            summaryList.Items.Add(new ListItem(BelvizoIcon.calendar, rm.GetString("CALENDAR_TASK", ci), "", null, false));
            summaryList.Items.Add(new ListItem(BelvizoIcon.archive, rm.GetString("START_ARCHIVING", ci), "", null, false));
            // Must come after the eighth row is added, because UpdateArchiveRow reads Items[7].
            UpdateArchiveRow();
            summaryList.SelectedIndex = 0;

            // Subscribes before StartGetData so that no early report is missed. The event is
            // static, so frmSummary_Closed must remove the handler.
            frmMain.updateSyncData += new UpdateSyncDataHandler(frmMain_updateSyncData);

            // The searches report through Invoke/BeginInvoke, which need both windows' handles.
            IntPtr handle = this.Handle;
            // Reading Handle creates the window without showing it; the local variable is
            // overwritten and never used.
            handle = mainForm.Handle;
            mainForm.StartGetData();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuOpen = new System.Windows.Forms.MenuItem();
            this.menuExit = new System.Windows.Forms.MenuItem();
            this.summaryList = new SummaryListView();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuOpen);
            this.mainMenu.MenuItems.Add(this.menuExit);
            // 
            // menuOpen
            // 
            this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
            // 
            // menuExit
            // 
            this.menuExit.Text = "Exit";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // summaryList
            // 
            this.summaryList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.summaryList.Location = new System.Drawing.Point(0, 0);
            this.summaryList.Name = "summaryList";
            this.summaryList.Size = new System.Drawing.Size(240, 268);
            this.summaryList.TabIndex = 0;
            this.summaryList.Click += new System.EventHandler(this.summaryList_Click);
            this.summaryList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.summaryList_KeyDown);
            // 
            // frmSummary
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.summaryList);
            this.Menu = this.mainMenu;
            this.Name = "frmSummary";
            this.Text = "Rseven 1.0.9";
            this.Activated += new System.EventHandler(this.frmSummary_Activated);
            this.Closed += new System.EventHandler(this.frmSummary_Closed);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Raised by frmMain's searches, often on their threads: the row is changed on the UI
        /// thread, before the search goes on, so that a search's reports are shown in their order.
        /// </summary>
        private void frmMain_updateSyncData(object sender, UpdateSyncDataEventArgs e)
        {
            // Invoke blocks the reporting thread until the row is updated. Any exception is
            // swallowed, such as the ObjectDisposedException that Invoke throws once this form is
            // gone, so a report never fails the search that sent it.
            try
            {
                this.Invoke(new UpdateSyncDataHandler(UpdateSyncDataUI), new object[] { sender, e });
            }
            catch
            {
            }
        }

        private void UpdateSyncDataUI(object sender, UpdateSyncDataEventArgs e)
        {
            // Indices 0-6 update that row and 7 updates only the total. Any other value changes no
            // row, but the archive row is still rebuilt and the list repainted.
            if (e.dataType >= 0 && e.dataType < ARCHIVE_ROW)
            {
                ListItem item = (ListItem)summaryList.Items[e.dataType];
                item.line2 = e.line;
                item.processing = e.processing;
            }
            else if (e.dataType == ARCHIVE_ROW)
            {
                // The total size of what is selected.
                archiveTotal = e.line;
            }
            UpdateArchiveRow();
            summaryList.Invalidate();
        }

        /// <summary>
        /// Rebuilds the archive title from the resource string each time, so the total is never
        /// appended twice: with archiveTotal "X", the title is the START_ARCHIVING string plus "
        /// (X)". The second line is the DATE string followed by the last run, or empty when no run
        /// is recorded.
        /// </summary>
        private void UpdateArchiveRow()
        {
            ListItem item = (ListItem)summaryList.Items[ARCHIVE_ROW];
            item.line1 = rm.GetString("START_ARCHIVING", ci);
            if (!string.IsNullOrEmpty(archiveTotal))
            {
                item.line1 += " (" + archiveTotal + ")";
            }
            string lastRun = Utilities.GetLastArchiveRun();
            item.line2 = string.IsNullOrEmpty(lastRun) ? "" : rm.GetString("DATE", ci) + lastRun;
        }

        /// <summary>
        /// Rows 0-6 switch to frmMain. Row 7 starts the archive run while this form stays shown. A
        /// SelectedIndex of -1 does nothing.
        /// </summary>
        private void OpenRow(int index)
        {
            if (index >= 0 && index < ARCHIVE_ROW)
            {
                mainForm.SetTabIndex(index);
                mainForm.Show();
                this.Hide();
            }
            else if (index == ARCHIVE_ROW)
            {
                mainForm.StartSyncing();
            }
        }

        private void summaryList_Click(object sender, EventArgs e)
        {
            OpenRow(summaryList.SelectedIndex);
        }

        private void summaryList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Marks the Enter key as handled so it is not processed further.
                e.Handled = true;
                OpenRow(summaryList.SelectedIndex);
            }
        }

        private void menuOpen_Click(object sender, EventArgs e)
        {
            OpenRow(summaryList.SelectedIndex);
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void frmSummary_Activated(object sender, EventArgs e)
        {
            // The last archive run may have changed while frmMain was shown.
            UpdateArchiveRow();
            summaryList.Invalidate();
            // Gives the list the focus so the arrow and Enter keys reach it.
            summaryList.Focus();
        }

        /// <summary>
        /// Closing frmMain's window goes back here instead, as its Home does.
        /// </summary>
        private void mainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close by the user is turned back. Closes for other reasons, such as
            // Application.Exit, go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                mainForm.ReturnToHOMEScreen();
            }
        }

        private void frmSummary_Closed(object sender, EventArgs e)
        {
            // Removing a new delegate for the same method and instance detaches the one added in
            // the constructor. Without this, the static event would keep this form reachable and
            // keep calling it.
            frmMain.updateSyncData -= new UpdateSyncDataHandler(frmMain_updateSyncData);
        }
    }
}

/*
 * Lets the user edit the three media scan folders, the three restore folders and the automatic
 * backup schedule, and writes them back through Utilities on OK. The constructor builds every
 * control in code, stacking rows down a scrolling panel with AddHeading and AddRow, and then
 * LoadSettings fills them from Utilities. The day list depends on the chosen frequency: FillDays
 * rebuilds it whenever the frequency changes, including when LoadSettings sets the frequency, so
 * the stored day can only be matched after that rebuild. OK checks the time, compares each scan
 * folder with the value kept in oldScan to set isChanged, and saves everything.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Belvizo
{
    /// <summary>
    /// Settings: the folders scanned for images, audio and video, the folders restored files go
    /// to, and the automatic backup schedule. OK saves them (Utilities.SetPath, SetRestorePath,
    /// SetScheduler); Cancel leaves them. isChanged is true after OK changed a scan folder.
    /// Schedule values: status "1" on / "0" off; frequency Daily, Weekly or Monthly; day a week day
    /// name (Weekly) or a day of the month 1-31 (Monthly), empty for Daily; time "HH:mm".
    /// </summary>
    public class frmSettings : Form
    {
        /// <summary>
        /// The order matters: item i of cboFrequency is Frequencies[i]. MediaTypes and MediaNames
        /// are parallel arrays, so txtScan[i] and txtRestore[i] always belong to MediaTypes[i].
        /// </summary>
        private static readonly string[] Frequencies = new string[] { Schedule.DAILY, Schedule.WEEKLY, Schedule.MONTHLY };
        private static readonly Constants.BinaryType[] MediaTypes = new Constants.BinaryType[] { Constants.BinaryType.IMAGE, Constants.BinaryType.AUDIO, Constants.BinaryType.VIDEO };
        private static readonly string[] MediaNames = new string[] { "Images", "Audio", "Video" };

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuOK;
        private System.Windows.Forms.MenuItem menuCancel;
        private System.Windows.Forms.Panel panelSettings;
        /// <summary>
        /// The arrays hold three boxes each, indexed like MediaTypes; the TextBox objects are
        /// created in InitializeComponent.
        /// </summary>
        private TextBox[] txtScan = new TextBox[3];
        private TextBox[] txtRestore = new TextBox[3];
        private CheckBox chkSchedule;
        private ComboBox cboFrequency;
        private ComboBox cboDay;
        private TextBox txtTime;

        /// <summary>
        /// Holds the scan folders as LoadSettings read them, so that OK can tell whether one
        /// changed.
        /// </summary>
        private string[] oldScan = new string[3];

        /// <summary>
        /// True when OK saved a scan folder that differs from before.
        /// </summary>
        public bool isChanged = false;

        private Font appFont = new Font("Tahoma", 8, FontStyle.Regular);

        public frmSettings()
        {
            // InitializeComponent must run first, because LoadSettings writes into the boxes it
            // creates.
            InitializeComponent();
            LoadSettings();
        }

        /// <summary>
        /// The rows end near y 298, below the 268-pixel client height, so only the panel's
        /// AutoScroll makes the last rows reachable.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuOK = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.panelSettings = new System.Windows.Forms.Panel();
            this.chkSchedule = new System.Windows.Forms.CheckBox();
            this.cboFrequency = new System.Windows.Forms.ComboBox();
            this.cboDay = new System.Windows.Forms.ComboBox();
            this.txtTime = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuOK);
            this.mainMenu1.MenuItems.Add(this.menuCancel);
            // 
            // menuOK
            // 
            this.menuOK.Text = "OK";
            this.menuOK.Click += new System.EventHandler(this.menuOK_Click);
            // 
            // menuCancel
            // 
            this.menuCancel.Text = "Cancel";
            this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
            // 
            // panelSettings
            // 
            this.panelSettings.AutoScroll = true;
            this.panelSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSettings.Name = "panelSettings";

            // One label and one box per row, top to bottom.
            int y = 4;
            y = AddHeading("Scan folders", y);
            for (int i = 0; i < 3; i++)
            {
                this.txtScan[i] = new TextBox();
                y = AddRow(MediaNames[i], this.txtScan[i], y);
            }
            y = AddHeading("Restore folders", y);
            for (int i = 0; i < 3; i++)
            {
                this.txtRestore[i] = new TextBox();
                y = AddRow(MediaNames[i], this.txtRestore[i], y);
            }
            y = AddHeading("Automatic backup", y);
            // 
            // chkSchedule
            // 
            this.chkSchedule.Font = appFont;
            this.chkSchedule.Location = new System.Drawing.Point(4, y);
            this.chkSchedule.Size = new System.Drawing.Size(200, 20);
            this.chkSchedule.Text = "On";
            this.panelSettings.Controls.Add(this.chkSchedule);
            y += 24;
            // 
            // cboFrequency
            // 
            this.cboFrequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFrequency.Items.AddRange(Frequencies);
            this.cboFrequency.SelectedIndexChanged += new System.EventHandler(this.cboFrequency_SelectedIndexChanged);
            y = AddRow("Frequency", this.cboFrequency, y);
            // 
            // cboDay
            // 
            this.cboDay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            y = AddRow("Day", this.cboDay, y);
            // 
            // txtTime
            // 
            y = AddRow("Time (HH:mm)", this.txtTime, y);
            // 
            // frmSettings
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.panelSettings);
            this.Menu = this.mainMenu1;
            this.Name = "frmSettings";
            this.Text = "Settings";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Adds a bold label at y and returns the y for the next row, 18 pixels lower. For example,
        /// the first heading sits at 4 and the first row then starts at 22.
        /// </summary>
        private int AddHeading(string text, int y)
        {
            Label label = new Label();
            label.Font = new Font("Tahoma", 8, FontStyle.Bold);
            label.Location = new Point(2, y);
            label.Size = new Size(200, 16);
            label.Text = text;
            this.panelSettings.Controls.Add(label);
            return y + 18;
        }

        /// <summary>
        /// Puts the label at x 6, 3 pixels lower than the box at x 88 so their text lines up, and
        /// returns y + 24. The scan rows land at 22, 46 and 70, and the next heading at 94.
        /// </summary>
        private int AddRow(string text, Control box, int y)
        {
            Label label = new Label();
            label.Font = appFont;
            label.Location = new Point(6, y + 3);
            label.Size = new Size(80, 16);
            label.Text = text;
            box.Font = appFont;
            box.Location = new Point(88, y);
            box.Size = new Size(130, 20);
            this.panelSettings.Controls.Add(label);
            this.panelSettings.Controls.Add(box);
            return y + 24;
        }

        private void LoadSettings()
        {
            for (int i = 0; i < 3; i++)
            {
                // Keeps GetPath's result as read, with any leading "\", because menuOK_Click
                // compares against it after putting one "\" back.
                oldScan[i] = Utilities.GetPath(MediaTypes[i]);
                txtScan[i].Text = oldScan[i];
                txtRestore[i].Text = Utilities.GetRestorePath(MediaTypes[i]);
            }

            string status = "", frequency = "", day = "", time = "";
            Utilities.GetScheduler(ref status, ref frequency, ref day, ref time);
            chkSchedule.Checked = (status == "1");
            // A frequency that is empty or unknown keeps index 0, Daily. The comparison ignores
            // case, so "weekly" selects Weekly.
            int f = 0;
            for (int i = 0; i < Frequencies.Length; i++)
            {
                if (string.Compare(Frequencies[i], frequency, true, CultureInfo.InvariantCulture) == 0)
                {
                    f = i;
                }
            }
            // SelectedIndex starts at -1, so this assignment always raises SelectedIndexChanged,
            // which fills the day list. FillDays below fills it again; clearing the list first
            // keeps that repeat harmless.
            cboFrequency.SelectedIndex = f;
            FillDays();
            // Matches the stored day ignoring case. For Monthly with day "15", index 14 is
            // selected. With no match, the first entry chosen by FillDays stays selected. For
            // Daily the list is empty and nothing is chosen.
            for (int i = 0; i < cboDay.Items.Count; i++)
            {
                if (string.Compare(cboDay.Items[i].ToString(), day, true, CultureInfo.InvariantCulture) == 0)
                {
                    cboDay.SelectedIndex = i;
                }
            }
            // Shows the stored time unchecked; it is checked only on OK, and only when the
            // schedule is on.
            txtTime.Text = time;
        }

        // Week days for Weekly, days of the month for Monthly, none for Daily.
        private void FillDays()
        {
            cboDay.Items.Clear();
            string frequency = (string)cboFrequency.SelectedItem;
            // SelectedItem is one of the Frequencies strings, so == matches the Schedule
            // constants. A null selection falls through like Daily and leaves the list empty.
            if (frequency == Schedule.WEEKLY)
            {
                // Lists the days Monday first, not in DayOfWeek's Sunday-first order. ToString
                // gives the enum's English names whatever the culture.
                DayOfWeek[] days = new DayOfWeek[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday };
                foreach (DayOfWeek d in days)
                {
                    cboDay.Items.Add(d.ToString());
                }
            }
            else if (frequency == Schedule.MONTHLY)
            {
                // Offers 1 to 31 for every month; nothing here limits the list to a month's
                // length.
                for (int i = 1; i <= 31; i++)
                {
                    cboDay.Items.Add(i.ToString());
                }
            }
            // For Weekly and Monthly the first entry is selected, so OK always has a day to save.
            // For Daily the box is disabled and its selection is null.
            cboDay.Enabled = cboDay.Items.Count > 0;
            if (cboDay.Items.Count > 0)
            {
                cboDay.SelectedIndex = 0;
            }
        }

        private void cboFrequency_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillDays();
        }

        private void menuOK_Click(object sender, EventArgs e)
        {
            DateTime parsed;
            string time = txtTime.Text.Trim();
            // "H:mm" takes a one- or two-digit hour from 0 to 23 and exactly two minute digits.
            // "2:30" and "02:30" pass, while "2:3" and "24:00" fail. On failure the form stays
            // open and nothing is saved.
            if (chkSchedule.Checked && !DateTime.TryParseExact(time, "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                MessageBox.Show("Enter the backup time as HH:mm, e.g. 02:30.", this.Text);
                return;
            }

            // The settings keep folders without their leading "\", which GetPath and
            // GetRestorePath add back.
            for (int i = 0; i < 3; i++)
            {
                string scan = txtScan[i].Text.Trim().TrimStart('\\');
                // TrimStart removes every leading "\", so "Images" and "\\Images" both become
                // "Images". The comparison is case-sensitive, so changing only the case sets
                // isChanged.
                if ("\\" + scan != oldScan[i])
                {
                    isChanged = true;
                }
                // Writes every folder, even when it has not changed.
                Utilities.SetPath(scan, MediaTypes[i]);
                Utilities.SetRestorePath(txtRestore[i].Text.Trim().TrimStart('\\'), MediaTypes[i]);
            }
            // Saves the day as "" when the list is empty (Daily). With the schedule off, the time
            // is saved as typed and unchecked.
            Utilities.SetScheduler(chkSchedule.Checked ? "1" : "0", (string)cboFrequency.SelectedItem,
                cboDay.SelectedItem == null ? "" : cboDay.SelectedItem.ToString(), time);

            // Setting DialogResult ends a ShowDialog call with this result.
            this.DialogResult = DialogResult.OK;
        }

        private void menuCancel_Click(object sender, EventArgs e)
        {
            // Nothing is written and isChanged stays false.
            this.DialogResult = DialogResult.Cancel;
        }
    }
}

namespace Belvizo
{
    partial class frmMain
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuHome = new System.Windows.Forms.MenuItem();
            this.menuMenu = new System.Windows.Forms.MenuItem();
            this.menuOpen = new System.Windows.Forms.MenuItem();
            this.menuSelect = new System.Windows.Forms.MenuItem();
            this.menuSelectAll = new System.Windows.Forms.MenuItem();
            this.menuUnselectAll = new System.Windows.Forms.MenuItem();
            this.menuToggleSelect = new System.Windows.Forms.MenuItem();
            this.menuShowArchived = new System.Windows.Forms.MenuItem();
            this.menuRefresh = new System.Windows.Forms.MenuItem();
            this.menuSettings = new System.Windows.Forms.MenuItem();
            this.panelCallLogs = new System.Windows.Forms.Panel();
            this.lstvCallLogs = new System.Windows.Forms.ListView();
            this.colNumber = new System.Windows.Forms.ColumnHeader();
            this.colDirection = new System.Windows.Forms.ColumnHeader();
            this.imglCallLogs = new System.Windows.Forms.ImageList(this.components);
            this.panelMessages = new System.Windows.Forms.Panel();
            this.lvMessages = new System.Windows.Forms.ListView();
            this.colAccount = new System.Windows.Forms.ColumnHeader();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.panelGallery = new System.Windows.Forms.Panel();
            this.lvGallery = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.imgThumbNail = new System.Windows.Forms.ImageList(this.components);
            this.panelAudio = new System.Windows.Forms.Panel();
            this.lvAudio = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.panelVideo = new System.Windows.Forms.Panel();
            this.lvVideo = new System.Windows.Forms.ListView();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.panelContacts = new System.Windows.Forms.Panel();
            this.lvContacts = new System.Windows.Forms.ListView();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.panelCalendar = new System.Windows.Forms.Panel();
            this.lvCalendar = new System.Windows.Forms.ListView();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.panelCallLogs.SuspendLayout();
            this.panelMessages.SuspendLayout();
            this.panelGallery.SuspendLayout();
            this.panelAudio.SuspendLayout();
            this.panelVideo.SuspendLayout();
            this.panelContacts.SuspendLayout();
            this.panelCalendar.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuHome);
            this.mainMenu.MenuItems.Add(this.menuMenu);
            // 
            // menuHome
            // 
            this.menuHome.Click += new System.EventHandler(this.menuHome_Click);
            // 
            // menuMenu
            // 
            this.menuMenu.MenuItems.Add(this.menuOpen);
            this.menuMenu.MenuItems.Add(this.menuSelect);
            this.menuMenu.MenuItems.Add(this.menuShowArchived);
            this.menuMenu.MenuItems.Add(this.menuRefresh);
            this.menuMenu.MenuItems.Add(this.menuSettings);
            // 
            // menuOpen
            // 
            this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
            // 
            // menuSelect
            // 
            this.menuSelect.MenuItems.Add(this.menuSelectAll);
            this.menuSelect.MenuItems.Add(this.menuUnselectAll);
            this.menuSelect.MenuItems.Add(this.menuToggleSelect);
            // 
            // menuSelectAll
            // 
            this.menuSelectAll.Click += new System.EventHandler(this.menuSelectAll_Click);
            // 
            // menuUnselectAll
            // 
            this.menuUnselectAll.Click += new System.EventHandler(this.menuUnselectAll_Click);
            // 
            // menuToggleSelect
            // 
            this.menuToggleSelect.Click += new System.EventHandler(this.menuToggleSelect_Click);
            // 
            // menuRefresh
            // 
            this.menuRefresh.Click += new System.EventHandler(this.menuRefresh_Click);
            // 
            // menuSettings
            // 
            this.menuSettings.Text = "Settings";
            this.menuSettings.Click += new System.EventHandler(this.menuSettings_Click);
            // 
            // panelCallLogs
            // 
            this.panelCallLogs.Controls.Add(this.lstvCallLogs);
            this.panelCallLogs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCallLogs.Location = new System.Drawing.Point(0, 24);
            this.panelCallLogs.Name = "panelCallLogs";
            this.panelCallLogs.Size = new System.Drawing.Size(240, 244);
            this.panelCallLogs.Visible = false;
            // 
            // lstvCallLogs
            // 
            this.lstvCallLogs.CheckBoxes = true;
            this.lstvCallLogs.Columns.Add(this.colNumber);
            this.lstvCallLogs.Columns.Add(this.colDirection);
            this.lstvCallLogs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstvCallLogs.FullRowSelect = true;
            this.lstvCallLogs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstvCallLogs.Location = new System.Drawing.Point(0, 0);
            this.lstvCallLogs.Name = "lstvCallLogs";
            this.lstvCallLogs.Size = new System.Drawing.Size(240, 244);
            this.lstvCallLogs.SmallImageList = this.imglCallLogs;
            this.lstvCallLogs.TabIndex = 0;
            this.lstvCallLogs.View = System.Windows.Forms.View.Details;
            this.lstvCallLogs.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstvCallLogs_ItemCheck);
            this.lstvCallLogs.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstvCallLogs_KeyDown);
            // 
            // colNumber
            // 
            this.colNumber.Text = "Number";
            this.colNumber.Width = 230;
            // 
            // colDirection
            // 
            this.colDirection.Text = "Direction";
            this.colDirection.Width = 0;
            // 
            // imglCallLogs
            // 
            this.imglCallLogs.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.imglCallLogs.ImageSize = new System.Drawing.Size(16, 16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.phone16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.phone16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.phone16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.mail16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.mail16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.mail16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.mail16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.mail16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.mail16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.audio16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.video16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.calendar16);
            this.imglCallLogs.Images.Add(Belvizo.Properties.Resources.contacts16);
            // 
            // panelMessages
            // 
            this.panelMessages.Controls.Add(this.lvMessages);
            this.panelMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMessages.Location = new System.Drawing.Point(0, 24);
            this.panelMessages.Name = "panelMessages";
            this.panelMessages.Size = new System.Drawing.Size(240, 244);
            this.panelMessages.Visible = false;
            // 
            // lvMessages
            // 
            this.lvMessages.CheckBoxes = true;
            this.lvMessages.Columns.Add(this.colAccount);
            this.lvMessages.Columns.Add(this.columnHeader1);
            this.lvMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvMessages.FullRowSelect = true;
            this.lvMessages.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvMessages.Location = new System.Drawing.Point(0, 0);
            this.lvMessages.Name = "lvMessages";
            this.lvMessages.Size = new System.Drawing.Size(240, 244);
            this.lvMessages.SmallImageList = this.imglCallLogs;
            this.lvMessages.TabIndex = 0;
            this.lvMessages.View = System.Windows.Forms.View.Details;
            this.lvMessages.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvMessages_ItemCheck);
            this.lvMessages.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvMessages_KeyDown);
            // 
            // colAccount
            // 
            this.colAccount.Width = 79;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 159;
            // 
            // panelGallery
            // 
            this.panelGallery.Controls.Add(this.lvGallery);
            this.panelGallery.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGallery.Location = new System.Drawing.Point(0, 24);
            this.panelGallery.Name = "panelGallery";
            this.panelGallery.Size = new System.Drawing.Size(240, 244);
            this.panelGallery.Visible = false;
            // 
            // lvGallery
            // 
            this.lvGallery.CheckBoxes = true;
            this.lvGallery.Columns.Add(this.columnHeader2);
            this.lvGallery.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvGallery.FullRowSelect = true;
            this.lvGallery.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvGallery.Location = new System.Drawing.Point(0, 0);
            this.lvGallery.Name = "lvGallery";
            this.lvGallery.Size = new System.Drawing.Size(240, 244);
            this.lvGallery.SmallImageList = this.imgThumbNail;
            this.lvGallery.TabIndex = 0;
            this.lvGallery.View = System.Windows.Forms.View.Details;
            this.lvGallery.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvGallery_ItemCheck);
            this.lvGallery.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvGallery_KeyDown);
            // 
            // columnHeader2
            // 
            this.columnHeader2.Width = 238;
            // 
            // imgThumbNail
            // 
            this.imgThumbNail.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.imgThumbNail.ImageSize = new System.Drawing.Size(48, 48);
            // 
            // panelAudio
            // 
            this.panelAudio.Controls.Add(this.lvAudio);
            this.panelAudio.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelAudio.Location = new System.Drawing.Point(0, 24);
            this.panelAudio.Name = "panelAudio";
            this.panelAudio.Size = new System.Drawing.Size(240, 244);
            this.panelAudio.Visible = false;
            // 
            // lvAudio
            // 
            this.lvAudio.CheckBoxes = true;
            this.lvAudio.Columns.Add(this.columnHeader3);
            this.lvAudio.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvAudio.FullRowSelect = true;
            this.lvAudio.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvAudio.Location = new System.Drawing.Point(0, 0);
            this.lvAudio.Name = "lvAudio";
            this.lvAudio.Size = new System.Drawing.Size(240, 244);
            this.lvAudio.SmallImageList = this.imglCallLogs;
            this.lvAudio.TabIndex = 0;
            this.lvAudio.View = System.Windows.Forms.View.Details;
            this.lvAudio.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvAudio_ItemCheck);
            this.lvAudio.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvAudio_KeyDown);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Width = 238;
            // 
            // panelVideo
            // 
            this.panelVideo.Controls.Add(this.lvVideo);
            this.panelVideo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelVideo.Location = new System.Drawing.Point(0, 24);
            this.panelVideo.Name = "panelVideo";
            this.panelVideo.Size = new System.Drawing.Size(240, 244);
            this.panelVideo.Visible = false;
            // 
            // lvVideo
            // 
            this.lvVideo.CheckBoxes = true;
            this.lvVideo.Columns.Add(this.columnHeader4);
            this.lvVideo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvVideo.FullRowSelect = true;
            this.lvVideo.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvVideo.Location = new System.Drawing.Point(0, 0);
            this.lvVideo.Name = "lvVideo";
            this.lvVideo.Size = new System.Drawing.Size(240, 244);
            this.lvVideo.SmallImageList = this.imglCallLogs;
            this.lvVideo.TabIndex = 0;
            this.lvVideo.View = System.Windows.Forms.View.Details;
            this.lvVideo.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvVideo_ItemCheck);
            this.lvVideo.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvVideo_KeyDown);
            // 
            // columnHeader4
            // 
            this.columnHeader4.Width = 238;
            // 
            // panelContacts
            // 
            this.panelContacts.Controls.Add(this.lvContacts);
            this.panelContacts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelContacts.Location = new System.Drawing.Point(0, 24);
            this.panelContacts.Name = "panelContacts";
            this.panelContacts.Size = new System.Drawing.Size(240, 244);
            this.panelContacts.Visible = false;
            // 
            // lvContacts
            // 
            this.lvContacts.CheckBoxes = true;
            this.lvContacts.Columns.Add(this.columnHeader5);
            this.lvContacts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvContacts.FullRowSelect = true;
            this.lvContacts.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvContacts.Location = new System.Drawing.Point(0, 0);
            this.lvContacts.Name = "lvContacts";
            this.lvContacts.Size = new System.Drawing.Size(240, 244);
            this.lvContacts.SmallImageList = this.imglCallLogs;
            this.lvContacts.TabIndex = 0;
            this.lvContacts.View = System.Windows.Forms.View.Details;
            this.lvContacts.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvContacts_ItemCheck);
            this.lvContacts.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvContacts_KeyDown);
            // 
            // columnHeader5
            // 
            this.columnHeader5.Width = 238;
            // 
            // panelCalendar
            // 
            this.panelCalendar.Controls.Add(this.lvCalendar);
            this.panelCalendar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCalendar.Location = new System.Drawing.Point(0, 24);
            this.panelCalendar.Name = "panelCalendar";
            this.panelCalendar.Size = new System.Drawing.Size(240, 244);
            this.panelCalendar.Visible = false;
            // 
            // lvCalendar
            // 
            this.lvCalendar.CheckBoxes = true;
            this.lvCalendar.Columns.Add(this.columnHeader6);
            this.lvCalendar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvCalendar.FullRowSelect = true;
            this.lvCalendar.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvCalendar.Location = new System.Drawing.Point(0, 0);
            this.lvCalendar.Name = "lvCalendar";
            this.lvCalendar.Size = new System.Drawing.Size(240, 244);
            this.lvCalendar.SmallImageList = this.imglCallLogs;
            this.lvCalendar.TabIndex = 0;
            this.lvCalendar.View = System.Windows.Forms.View.Details;
            this.lvCalendar.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvCalendar_ItemCheck);
            this.lvCalendar.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvCalendar_KeyDown);
            // 
            // columnHeader6
            // 
            this.columnHeader6.Width = 238;
            // 
            // spTab
            // 
            this.spTab.Dock = System.Windows.Forms.DockStyle.Top;
            this.spTab.Location = new System.Drawing.Point(0, 0);
            this.spTab.Name = "spTab";
            this.spTab.Size = new System.Drawing.Size(240, 24);
            this.spTab.TabIndex = 0;
            this.spTab.SelectedIndexChanging += new System.ComponentModel.CancelEventHandler(this.spTab_SelectedIndexChanging);
            this.spTab.SelectedIndexChanged += new System.EventHandler(this.spTab_SelectedIndexChanged);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.panelCallLogs);
            this.Controls.Add(this.panelMessages);
            this.Controls.Add(this.panelGallery);
            this.Controls.Add(this.panelAudio);
            this.Controls.Add(this.panelVideo);
            this.Controls.Add(this.panelContacts);
            this.Controls.Add(this.panelCalendar);
            this.Controls.Add(this.spTab);
            this.Menu = this.mainMenu;
            this.Name = "frmMain";
            this.Text = "Rseven 1.0.9";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Activated += new System.EventHandler(this.frmMain_Activated);
            this.Deactivate += new System.EventHandler(this.frmMain_Deactivate);
            this.panelCallLogs.ResumeLayout(false);
            this.panelMessages.ResumeLayout(false);
            this.panelGallery.ResumeLayout(false);
            this.panelAudio.ResumeLayout(false);
            this.panelVideo.ResumeLayout(false);
            this.panelContacts.ResumeLayout(false);
            this.panelCalendar.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}

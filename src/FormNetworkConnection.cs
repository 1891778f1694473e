/*
 * Shows a busy screen during a network transfer, with a sprite animation drawn on a timer, a
 * heading label and a byte or kilobyte progress line. On Load the form builds the sprite and a
 * Graphics object, starts the timer and subscribes to the static ThreadNetwork.updateProgressBar
 * event, and Dispose unsubscribes. Each progress event adds to a running byte total, formats
 * DisplayStr from localized resource strings and hands it to UpdateUIProgress through Invoke. The
 * Cancel menu raises the static CancelDownloadHandler event, and a close request is turned into
 * hiding, so the form object survives it. Callers reset the total with resetProgressValue, and may
 * set a maximum, before each transfer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Resources;

namespace Belvizo
{
    /// <summary>
    /// This form display the network connection in process.
    /// Display animated image and text message
    /// Has CancelDownloadingHandler to cancel network operation or not
    /// </summary>
    public class FormNetworkConnection : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Timer timerAnimation;
        private Sprite spriteAnimation;
        private System.Windows.Forms.Label labelDisplayText;
        /// <summary>
        /// Created once in Load and reused by every timer tick; it stays null if Load never ran,
        /// which Dispose checks.
        /// </summary>
        private Graphics graphics;

        /// <summary>
        /// Heading text passed to the constructor; Load and CenterForm copy it into
        /// labelDisplayText.
        /// </summary>
        private string displayText;
        private Label lblDownload;
        private ProgressBar progressBar;
        private MenuItem menuItem1;
        /// <summary>
        /// Progress line written by ThreadNetwork_updateProgress and read by UpdateUIProgress after
        /// the Invoke hand-off.
        /// </summary>
        private string DisplayStr;

        /// <summary>
        /// Static, so handlers added through CancelDownloadHandler are shared by every instance of
        /// the form and stay until removed.
        /// </summary>
        private static CancelDownloadingHandler _cancelDownloadHandler;
        /// <summary>
        /// _progressValue is a running byte total built from event increments; a _maxProgressValue
        /// of zero selects the client formatting branch, and any other value selects the connector
        /// branch.
        /// </summary>
        private int
            _progressValue,
            _maxProgressValue;   //Cater connector
        #region Language
        /// <summary>
        /// Both are set in the constructor and used for every localized string; GetString gives
        /// null for a missing key, which string concatenation shows as empty text.
        /// </summary>
        ResourceManager rm;
        System.Globalization.CultureInfo ci;
        #endregion

        /// <summary>
        /// Used by labelDisplayText and disposed together with the form.
        /// </summary>
        private System.Drawing.Font appFont = new System.Drawing.Font("Tahoma", 8, FontStyle.Regular);

        public FormNetworkConnection( string displayText)
        {
            this.displayText = displayText;		
            InitializeComponent();

            // Reads resource files with base name belvizo from the directory given by
            // Utilities.GetDir(); the culture comes from Constants.languageLocale.
            rm = ResourceManager.CreateFileBasedResourceManager("belvizo", Utilities.GetDir(), null);           
            ci = new CultureInfo(Constants.languageLocale);
        }

        /// <summary>
        /// Needed before each new transfer, because the update handler only adds increments and
        /// never clears the total.
        /// </summary>
        public void resetProgressValue()
        {
            _progressValue = 0;
        }

        /// <summary>
        /// Write-only; a value of 0 keeps the client formatting, so set it before progress events
        /// arrive for a connector transfer.
        /// </summary>
        public int setMaxProgressValue
        {
            set
            {
                //Allow connector to set the maximum value
                _maxProgressValue = value;
            }
        }

        /// <summary>
        /// Runs on the form's thread through Invoke; Refresh repaints the label at once instead of
        /// waiting for the message loop.
        /// </summary>
        private void UpdateUIProgress(object sender, EventArgs e)
        {                       
            lblDownload.Visible = true;
            lblDownload.Text = DisplayStr;            
            lblDownload.Refresh();
        }

        private void ThreadNetwork_updateProgress(object sender, UpdateProgressEventArgs e)
        {
            // Any exception from formatting or from Invoke is swallowed, so a failed update leaves
            // the previous text on screen while the running total has already grown.
            try
            {
                //Update progress
                _progressValue = _progressValue + e.ProgressValue;                

                #region Language
                string transferringText, ofText;
                transferringText = rm.GetString("TRANSFERING", ci);
                ofText = rm.GetString("OF", ci);
                #endregion
                // Client case with integer division: a TotalProgress of 5000 and a running total
                // of 3000 give 3000/1024 = 2 KB of 5000/1024 = 4 KB.
                if (_maxProgressValue == 0)
                {//< Client applications
                    // Totals of 1024 bytes or less are shown in bytes only.
                    if (e.TotalProgress > 1024)
                    {
                        if (_progressValue > 1024)
                        {
                            DisplayStr = transferringText + _progressValue / 1024 + " " + rm.GetString("KBYTES", ci) + " " +
                                                ofText + e.TotalProgress / 1024 + " " + rm.GetString("KBYTES", ci) + " ";
                        }
                        else
                        {
                            // The total is above 1 KB but the running count is still small, so the
                            // count is shown in bytes and the total in kilobytes.
                            DisplayStr = transferringText + _progressValue + " " + rm.GetString("BYTES", ci) + " " +
                                                ofText + e.TotalProgress / 1024 + " " + rm.GetString("KBYTES", ci) + " ";
                        }
                    }
                    else
                    {
                        DisplayStr = 
                            transferringText + _progressValue + " " + rm.GetString("BYTES", ci) + " " +
                            ofText + e.TotalProgress + " " + rm.GetString("BYTES",ci) + " ";
                    }
                }
                else
                {//> For Connector only. This where the maximum value is greater than the progressbar maximum value
                    // Connector case with a maximum of 4096: a running total of 5000 exceeds it,
                    // so both figures show 5000/1024 = 4 KB, while 800 shows 800 bytes of 4 KB.
                    if (_maxProgressValue > 1024)
                    {
                        if (_progressValue > _maxProgressValue)
                        {//> Progress has ended
                            if (_progressValue > 1024)
                            {
                                DisplayStr = 
                                    transferringText + _progressValue / 1024 + " " + rm.GetString("KBYTES", ci) + " " +
                                    ofText + _progressValue / 1024 + " " + rm.GetString("KBYTES", ci) + " ";
                            }
                            else
                            {
                                DisplayStr = transferringText + _progressValue + " " + rm.GetString("BYTES", ci) + " " +
                                                        ofText + _progressValue + " " + rm.GetString("BYTES", ci) + " ";
                            }
                        }
                        else
                        {//In between                        
                            if (_progressValue > 1024)
                            {
                                DisplayStr = transferringText + _progressValue / 1024 + " " + rm.GetString("KBYTES", ci) + " " +
                                                    ofText + _maxProgressValue / 1024 + " " + rm.GetString("KBYTES", ci) + " ";
                            }
                            else
                            {
                                DisplayStr = transferringText + _progressValue + " " + rm.GetString("BYTES", ci) + " " +
                                                    ofText + _maxProgressValue / 1024 + " " + rm.GetString("KBYTES", ci) + " ";
                            }

                        }
                    }
                    else
                    {
                        // A maximum of 1024 or less keeps both figures in bytes.
                        DisplayStr = transferringText + _progressValue + " " + rm.GetString("BYTES", ci) + " " +
                            ofText + _maxProgressValue + " " + rm.GetString("BYTES", ci) + " ";
                    }

                }
                // Invoke blocks until UpdateUIProgress has run on the thread that owns the form,
                // since controls may only be touched there.
                this.Invoke(new EventHandler(UpdateUIProgress));
            }
            catch { 
                //ignore
            }
        }
        protected override void Dispose( bool disposing)
        {
            if (disposing)
            {
                // The progress event is static, so a disposed form stops listening to it.
                ThreadNetwork.updateProgressBar -= new UpdateProgressHandler(ThreadNetwork_updateProgress);
                // Stops further ticks, so no frame is drawn after the graphics object is disposed
                // next.
                timerAnimation.Dispose();
                // graphics is created only in Load.
                if (graphics != null)
                {
                    graphics.Dispose();
                }
                appFont.Dispose();
            }
            base.Dispose( disposing);
        }

        /// <summary>
        /// Builds the controls with fixed sizes; Load later resizes and moves several of them and
        /// replaces the heading and menu text with the constructor text and localized strings.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.timerAnimation = new System.Windows.Forms.Timer();
            this.labelDisplayText = new System.Windows.Forms.Label();
            this.lblDownload = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            // 
            // timerAnimation
            // 
            this.timerAnimation.Interval = 100;
            this.timerAnimation.Tick += new System.EventHandler(this.timerAnimation_Tick);
            // 
            // labelDisplayText
            // 
            this.labelDisplayText.Location = new System.Drawing.Point(13, 4);
            this.labelDisplayText.Name = "labelDisplayText";
            this.labelDisplayText.Size = new System.Drawing.Size(152, 22);
            this.labelDisplayText.Text = "Downloading...";
            this.labelDisplayText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblDownload
            // 
            this.lblDownload.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblDownload.Location = new System.Drawing.Point(3, 165);
            this.lblDownload.Name = "lblDownload";
            this.lblDownload.Size = new System.Drawing.Size(170, 15);
            this.lblDownload.Text = "wating to connect...";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(3, 150);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(170, 12);
            this.progressBar.Visible = false;
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Cancel";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click_1);
            // 
            // FormNetworkConnection
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblDownload);
            this.Controls.Add(this.labelDisplayText);
            this.Menu = this.mainMenu1;
            this.Name = "FormNetworkConnection";
            this.Text = "Rseven";
            this.Deactivate += new System.EventHandler(this.FormNetworkConnection_Deactivate);
            this.Load += new System.EventHandler(this.FormNetworkConnection_Load);
            this.Activated += new System.EventHandler(this.FormNetworkConnection_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormNetworkConnection_Closing);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FormNetworkConnection_KeyPress);
            this.ResumeLayout(false);
        }

        private void FormNetworkConnection_Load(object sender, EventArgs e)
        {
            // Layout is taken from the client area, so the widths below follow the actual form
            // size.
            Rectangle formClientRectangle = this.ClientRectangle;

            //Display text control
            this.labelDisplayText.Visible = true;
            this.labelDisplayText.Font = appFont;
            this.labelDisplayText.Left = 0;
            this.labelDisplayText.Width = formClientRectangle.Width;
            this.labelDisplayText.Text = displayText;

            // Get the internal animation object			
            Rectangle animateClientArea = new Rectangle( 0, 0, 100, 100);
            // Get the icon assembly 
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Create an image from the new texture                     
            Image img = new Bitmap(Belvizo.Properties.Resources.indeterminate);

            // Centres the sprite: a form width of 176 and an image width of 40 give sx = 68, and
            // sy centres the height of one frame vertically.
            int sx = (this.Width - img.Width) / 2;
            int nHeight = img.Height / 8; // each bmp split into 8 frames
            int sy = (this.Height - nHeight) / 2;

            // The sprite and graphics must both exist before the timer is enabled below, because
            // every tick draws the next frame with them.
            spriteAnimation = new Sprite( img, sx, sy, animateClientArea, 6);                     

			graphics = this.CreateGraphics( );

            ///------------------Progress bar control -------------
            timerAnimation.Enabled = true;
            // The progress bar is sized and placed here but stays hidden, because
            // InitializeComponent set Visible to false and no code in this form shows it.
            progressBar.Width = formClientRectangle.Width - 10;
            progressBar.Top = formClientRectangle.Height/2;

            lblDownload.Width = formClientRectangle.Width - 20;
            // Pins the label 5 pixels above the bottom: a client height of 180 and a label height
            // of 15 give Top = 160.
            lblDownload.Top = formClientRectangle.Height - lblDownload.Height - 5;
            lblDownload.Visible = true;                      
            this.BringToFront();

            //Add event handler
            ThreadNetwork.updateProgressBar += new UpdateProgressHandler(ThreadNetwork_updateProgress);

            #region Language
            // rm is already set here, because the constructor runs before Load.
            this.menuItem1.Text = rm.GetString("CANCEL", ci);
            #endregion
        }

        /// <summary>
        /// Animate the image always
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerAnimation_Tick(object sender, System.EventArgs e)
        {
            // Draws straight onto the form through the stored Graphics every 100 ms, outside the
            // normal paint cycle.
            spriteAnimation.DrawNextFrame(graphics);
        }

        private void FormNetworkConnection_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)27) // disable the ESC key, so it does not exit the application
                e.Handled = true;
        }

        /// <summary>
        /// Repeats Load's layout of the heading, sprite and download label, but reads the image
        /// from a manifest resource stream and places the label flush with the bottom edge.
        /// </summary>
        private void CenterForm()
        {
            Rectangle formClientRectangle = this.ClientRectangle;
            //Text
            this.labelDisplayText.Left = 0;
            this.labelDisplayText.Width = formClientRectangle.Width;
            this.labelDisplayText.Text = displayText;

            // animation
            Rectangle animateClientArea = new Rectangle(0, 0, 100, 100);

            // Get the icon assembly
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream str = assembly.GetManifestResourceStream("MobileAd.Resources.indeterminate.png");
            Image img = new Bitmap(str);

            // Get the drawing starting point 			
            int sx = (this.Width - img.Width) / 2;
            int nHeight = img.Height / 8; // each bmp split into 8 frames
            int sy = (this.Height - nHeight) / 2;
            spriteAnimation = new Sprite(img, sx, sy, animateClientArea, 6);

            lblDownload.Width = formClientRectangle.Width - 20;
            lblDownload.Top = formClientRectangle.Height - lblDownload.Height;
        }

        /// <summary>
        /// Hide the label when form is deactivated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormNetworkConnection_Deactivate(object sender, EventArgs e)
        {
            lblDownload.Visible = false;
        }
        /// <summary>
        /// Show the label when the form is activated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormNetworkConnection_Activated(object sender, EventArgs e)
        {
            lblDownload.Visible = true;
            #region Language
            // Overwrites any progress text until the next progress event sets it again.
            lblDownload.Text = rm.GetString("WAITING_TO_CONNECT", ci);
            #endregion
        }

        /// <summary>
        /// Change the display string 
        /// </summary>
        /// <param name="labelText"></param>
        public void SetStatusText(string labelText)
        {
            // Unlike progress updates this does not go through Invoke, so it must be called on the
            // form's thread.
            this.labelDisplayText.Text = labelText;
            this.Refresh();
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            // Goes through FormNetworkConnection_Closing, which cancels the close and hides the
            // form.
            Close();
        }

        /// <summary>
        /// Hide the form instead of closing it when user press close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param> 
        private void FormNetworkConnection_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {            
            // Cancelling the close keeps the form and its progress subscription alive; only
            // Dispose unsubscribes.
            e.Cancel = true;
            this.Hide();            
        }

        /// <summary>
        /// Cancel network operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem1_Click_1(object sender, EventArgs e)
        {            
            // Raises the cancel event first and then retitles the form with the localized cancel
            // text; the form itself stays open.
            this.CancelDownload();
            this.Text = rm.GetString("CANCEL", ci);                                               
        }

        protected void CancelDownload()
        {
            // With no subscribers a cancel click does nothing beyond retitling.
            if (_cancelDownloadHandler != null)
            {
                CancelDownloadEventArgs arg = new CancelDownloadEventArgs();
                arg.CancelDownload = true;
                // Handlers run synchronously on the UI thread before the title changes.
                _cancelDownloadHandler(this, arg);
            }
        }

        /// <summary>
        /// Custom accessors let add and remove update the static delegate field directly.
        /// </summary>
        public static event CancelDownloadingHandler CancelDownloadHandler
        {
            // Synchronized on a static accessor locks on the type, so concurrent subscriptions
            // from other threads do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _cancelDownloadHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _cancelDownloadHandler -= value;
            }
        }
    }
}

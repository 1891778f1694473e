/*
 * Opens a read-only view of one item, titled with the OpenType name such as "CallLogs". A text box
 * fills the form and stays empty until UpdateDetailsText is called. A gallery item instead
 * replaces the text box with a zoomed picture read from its file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belvizo
{
    /// <summary>
    /// Shows the details of one item (a call, a message, a file, a contact or a calendar item)
    /// as read-only text, with a Close menu.
    /// </summary>
    public class frmDetails : Form
    {
        public enum OpenType
        {
            CallLogs,
            Messages,
            Galery,
            Audio,
            Video,
            Contact,
            Calendar
        }

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuClose;
        private System.Windows.Forms.TextBox txtDetails;

        public frmDetails(OpenType openType, object item)
        {
            InitializeComponent();
            this.Text = openType.ToString();
            // An image is opened without text: the picture itself is shown.
            if (openType == OpenType.Galery && item is Gallery)
            {
                ShowPicture((Gallery)item);
            }
        }

        /// <summary>
        /// The decoded image is copied into a new Bitmap so the file stream and the first image can
        /// be disposed, which closes the file, while the copy stays on screen.
        /// </summary>
        private void ShowPicture(Gallery image)
        {
            PictureBox picture = new PictureBox();
            picture.Dock = DockStyle.Fill;
            picture.SizeMode = PictureBoxSizeMode.Zoom;
            using (System.IO.Stream stream = System.IO.File.OpenRead(image.fullPath))
            using (Image read = Image.FromStream(stream))
            {
                picture.Image = new Bitmap(read);
            }
            this.Controls.Remove(this.txtDetails);
            this.Controls.Add(picture);
            this.Text = image.fileName;
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuClose = new System.Windows.Forms.MenuItem();
            this.txtDetails = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuClose);
            // 
            // menuClose
            // 
            this.menuClose.Text = "Close";
            this.menuClose.Click += new System.EventHandler(this.menuClose_Click);
            // 
            // txtDetails
            // 
            this.txtDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtDetails.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.txtDetails.Multiline = true;
            this.txtDetails.Name = "txtDetails";
            this.txtDetails.ReadOnly = true;
            this.txtDetails.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDetails.WordWrap = true;
            // 
            // frmDetails
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.txtDetails);
            this.Menu = this.mainMenu1;
            this.Name = "frmDetails";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Clearing the selection puts the caret at the start, so long text is shown from its first
        /// line.
        /// </summary>
        public void UpdateDetailsText(string text)
        {
            this.txtDetails.Text = text;
            this.txtDetails.SelectionStart = 0;
            this.txtDetails.SelectionLength = 0;
        }

        private void menuClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }
    }
}

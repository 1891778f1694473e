/*
 * Shows a phone item and a server item side by side as read-only lines, and hands the user's
 * choice back through DialogResult. Each constructor builds the form, sets the title and fills the
 * two text boxes from one pair of objects. Line turns every field into a labelled line of text.
 * The caller shows the form modally and reads the result once one of the three menu handlers has
 * set it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;

namespace Belvizo
{
    /// <summary>
    /// Asked when an item changed both on the phone and on the server: shows the two side by side.
    /// The answers, as the download code reads them:
    /// Yes ("Use server") writes the server's item over the phone's;
    /// No ("Keep both") keeps the phone's item and adds the server's as a new one;
    /// Cancel: for contacts, leaves this one as it is and overwrites the later conflicts of the
    /// run without asking; for calendar items it acts as Yes.
    /// </summary>
    class frmConflict : Form
    {
        public enum ConflictType
        {
            task,
            appointment,
            contact
        }

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuServer;
        private System.Windows.Forms.MenuItem menuBoth;
        private System.Windows.Forms.MenuItem menuCancel;
        private System.Windows.Forms.TableLayoutPanel tableLayout;
        private System.Windows.Forms.Label lblQuestion;
        private System.Windows.Forms.Label lblPhone;
        private System.Windows.Forms.Label lblServer;
        private System.Windows.Forms.TextBox txtPhone;
        private System.Windows.Forms.TextBox txtServer;

        /// <summary>
        /// One font object is shared by the question label and both text boxes; the column headings
        /// get their own bold fonts.
        /// </summary>
        private Font appFont = new Font("Tahoma", 8, FontStyle.Regular);

        /// <summary>
        /// The task's dates are rendered with their own ToString, so they appear in the current
        /// culture's default format.
        /// </summary>
        public frmConflict(Task local, Calendar server, ConflictType type)
        {
            InitializeComponent();
            this.Text = "Task conflict";
            txtPhone.Text = Line("Subject", local.Subject) + Line("Start", local.StartDate) + Line("Due", local.DueDate)
                + Line("Categories", local.Categories) + Line("Notes", local.Body);
            // As AssignTaskItems will write them: the text fields come URL-encoded.
            txtServer.Text = Line("Subject", HttpUtility.UrlDecode(server.subject)) + Line("Start", server.startDateTime) + Line("Due", server.endDateTime)
                + Line("Categories", HttpUtility.UrlDecode(server.categories)) + Line("Notes", HttpUtility.UrlDecode(server.calendarDetails));
        }

        public frmConflict(Appointment local, Calendar server, ConflictType type)
        {
            InitializeComponent();
            this.Text = "Appointment conflict";
            txtPhone.Text = Line("Subject", local.Subject) + Line("Location", local.Location) + Line("Start", local.Start)
                + Line("End", local.End) + Line("Categories", local.Categories) + Line("Notes", local.Body);
            // As AssignAppointmentItems will write them: only the categories come URL-encoded.
            txtServer.Text = Line("Subject", server.subject) + Line("Location", server.location) + Line("Start", server.startDateTime)
                + Line("End", server.endDateTime) + Line("Categories", HttpUtility.UrlDecode(server.categories)) + Line("Notes", server.calendarDetails);
        }

        /// <summary>
        /// Both sides go through ContactText, so the phone and server columns list the same nine
        /// fields in the same order and can be compared line by line.
        /// </summary>
        public frmConflict(Contact local, Contact server, ConflictType type)
        {
            InitializeComponent();
            this.Text = "Contact conflict";
            txtPhone.Text = ContactText(local);
            txtServer.Text = ContactText(server);
        }

        /// <summary>
        /// Each line ends with a carriage return and line feed so the multiline text box breaks it
        /// there; a null value leaves just the label, so Line("Email", null) gives "Email: "
        /// followed by the line break.
        /// </summary>
        private static string Line(string label, object value)
        {
            return label + ": " + (value == null ? "" : value.ToString()) + "\r\n";
        }

        private static string ContactText(Contact contact)
        {
            return Line("File as", contact.FileAs) + Line("First name", contact.FirstName) + Line("Last name", contact.LastName)
                + Line("Company", contact.CompanyName) + Line("Mobile", contact.MobileTelephoneNumber)
                + Line("Home tel", contact.HomeTelephoneNumber) + Line("Work tel", contact.BusinessTelephoneNumber)
                + Line("Work fax", contact.BusinessFaxNumber) + Line("Email", contact.Email1Address);
        }

        /// <summary>
        /// The table has two equal columns and three rows: 32 pixels for the question, which spans
        /// both columns, 18 for the Phone and Server headings, and the rest for the two text boxes.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuServer = new System.Windows.Forms.MenuItem();
            this.menuBoth = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.lblQuestion = new System.Windows.Forms.Label();
            this.lblPhone = new System.Windows.Forms.Label();
            this.lblServer = new System.Windows.Forms.Label();
            this.txtPhone = new System.Windows.Forms.TextBox();
            this.txtServer = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuServer);
            this.mainMenu1.MenuItems.Add(this.menuBoth);
            this.mainMenu1.MenuItems.Add(this.menuCancel);
            // 
            // menuServer
            // 
            this.menuServer.Text = "Use server";
            this.menuServer.Click += new System.EventHandler(this.menuServer_Click);
            // 
            // menuBoth
            // 
            this.menuBoth.Text = "Keep both";
            this.menuBoth.Click += new System.EventHandler(this.menuBoth_Click);
            // 
            // menuCancel
            // 
            this.menuCancel.Text = "Cancel";
            this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
            // 
            // lblQuestion
            // 
            this.lblQuestion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblQuestion.Font = appFont;
            this.lblQuestion.Text = "Changed on the phone and on the server. Use the server's, or keep both?";
            // 
            // lblPhone
            // 
            this.lblPhone.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPhone.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.lblPhone.Text = "Phone";
            // 
            // lblServer
            // 
            this.lblServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblServer.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.lblServer.Text = "Server";
            // 
            // txtPhone
            // 
            this.txtPhone.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPhone.Font = appFont;
            this.txtPhone.Multiline = true;
            this.txtPhone.Name = "txtPhone";
            this.txtPhone.ReadOnly = true;
            this.txtPhone.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtPhone.TabStop = false;
            // 
            // txtServer
            // 
            this.txtServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtServer.Font = appFont;
            this.txtServer.Multiline = true;
            this.txtServer.Name = "txtServer";
            this.txtServer.ReadOnly = true;
            this.txtServer.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtServer.TabStop = false;
            // 
            // tableLayout
            // 
            this.tableLayout.ColumnCount = 2;
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayout.RowCount = 3;
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 18F));
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayout.Controls.Add(this.lblQuestion, 0, 0);
            this.tableLayout.SetColumnSpan(this.lblQuestion, 2);
            this.tableLayout.Controls.Add(this.lblPhone, 0, 1);
            this.tableLayout.Controls.Add(this.lblServer, 1, 1);
            this.tableLayout.Controls.Add(this.txtPhone, 0, 2);
            this.tableLayout.Controls.Add(this.txtServer, 1, 2);
            this.tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayout.Name = "tableLayout";
            // 
            // frmConflict
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.tableLayout);
            this.Menu = this.mainMenu1;
            this.Name = "frmConflict";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Setting DialogResult on a form shown with ShowDialog closes it and makes ShowDialog
        /// return this value.
        /// </summary>
        private void menuServer_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Yes;
        }

        private void menuBoth_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.No;
        }

        private void menuCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}

/*
 * Draws a scrolling list of two-line rows, each with a 16-pixel style icon, for use with an
 * owner-drawn list base. Each entry in Items is expected to be a ListItem; its icon value picks a
 * built-in resource image, or the item's own bitmap is used. The constructor sizes each row from
 * the measured height of the bold font. OnPaint renders every visible row into an offscreen bitmap
 * and copies that bitmap to the screen in one call. OnPaintBackground is left empty so the
 * background is never erased before that copy.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Belvizo.Properties;
using Microsoft.WindowsCE.Forms;

namespace Belvizo
{
    /// <summary>
    /// Row data for SummaryListView; when processing is set, line1 is drawn a second time with a
    /// searching suffix.
    /// </summary>
    class ListItem
    {
        public BelvizoIcon icon;
        public String line1;
        public String line2;
        public Bitmap iconImg;
        public bool processing;       

        public ListItem(BelvizoIcon icon, String line1, String line2, Bitmap iconImg, bool process)
        {
            this.icon = icon;
            this.line1 = line1;
            this.line2 = line2;
            this.iconImg = iconImg;
            this.processing = process;
        }
    }

    class SummaryListView : OwnerDrawnList
    {

        private const int Column1Left = 5;
        private const int Column2Left = 20;
        private const int Column3Left = 45;
        /// <summary>
        /// Created on the first paint at the client size of that moment, then reused by every later
        /// paint.
        /// </summary>
        private Bitmap m_bmpOffscreen;
        private string currLine = String.Empty;
        private string prevLine = String.Empty;

        public SummaryListView()
        {
            Graphics g = this.CreateGraphics();
            Font fnt = new Font("Tahoma", 8, FontStyle.Bold);
            // Measured height is scaled by 1.1 and truncated; for example, 13 px gives 14, so
            // ItemHeight is 14 * 2 + 6 = 34.
            int fontHeight = (int)(g.MeasureString("A", fnt).Height * 1.1);
            ItemHeight = (fontHeight * 2) + 6;
            BackColor = SystemColors.AppWorkspace;

            g.Dispose();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                base.OnPaint(e);
                if (m_bmpOffscreen == null)
                {
                    m_bmpOffscreen = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
                }
                Graphics g = Graphics.FromImage(m_bmpOffscreen);
                g.FillRectangle(new SolidBrush(this.BackColor), this.ClientRectangle);

                int ypos = 0;
                Font f, fsm;
                Color fore;
                // Starts at the first visible index taken from the scroll bar and draws DrawCount
                // rows, moving down one ItemHeight per row.
                for (int i = this.VScrollBar.Value; i < this.VScrollBar.Value + DrawCount; i++)
                {
                    // Even indices get an AliceBlue stripe; the width leaves out the scroll bar
                    // when it is shown.
                    g.FillRectangle(i % 2 == 0 ? new SolidBrush(Color.AliceBlue) : new SolidBrush(this.BackColor), 0, ypos, this.ClientSize.Width - (this.VScrollBar.Visible ? VScrollBar.Width : 0), ItemHeight);

                    // The selected row is painted over the stripe, and its text color comes from
                    // CalcTextColor for the highlight color.
                    if (i == SelectedIndex)
                    {
                        g.FillRectangle(new SolidBrush(SystemColors.Highlight), 0, ypos, this.ClientSize.Width - (this.VScrollBar.Visible ? VScrollBar.Width : 0), ItemHeight);
                        fore = CalcTextColor(SystemColors.Highlight);
                    }
                    else
                    {
                        fore = this.ForeColor;
                    }
                    Pen pen = new Pen(Color.LightGray);
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    // Dashed separator along the bottom edge of the row.
                    g.DrawLine(pen, 1, ypos + ItemHeight, this.ClientSize.Width - (this.VScrollBar.Visible ? VScrollBar.Width : 2), ypos + ItemHeight);

                    // Any entry that is not a ListItem throws here and ends the paint through the
                    // catch below.
                    ListItem li = (ListItem)(Items[i]);


                    Bitmap img = li.iconImg;
                    // A matching icon value replaces the item's own bitmap with a resource image;
                    // with no match, li.iconImg is drawn.
                    if (li.icon == BelvizoIcon.callLogs)
                        img = Resources.phone16;
                    else if (li.icon == BelvizoIcon.messages)
                        img = Resources.mail16;
                    else if (li.icon == BelvizoIcon.images)
                        img = Resources.images16;
                    else if (li.icon == BelvizoIcon.audio)
                        img = Resources.audio16;
                    else if (li.icon == BelvizoIcon.video)
                        img = Resources.video16;
                    else if (li.icon == BelvizoIcon.contacts)
                        img = Resources.contacts16;
                    else if (li.icon == BelvizoIcon.calendar)
                        img = Resources.calendar16;
                    else if (li.icon == BelvizoIcon.archive)
                        img = Resources.arrow;

                    f = new Font("Tahoma", 8, FontStyle.Bold);
                    fsm = new Font("Tahoma", 8, System.Drawing.FontStyle.Regular);
                    // Icon sits 5 px from the left and 9 px below the row top.
                    Rectangle r = new Rectangle(Column1Left, ypos + 9, img.Width, img.Height);
                    ImageAttributes ia = new ImageAttributes();
                    // Pure red pixels in the icon are treated as transparent.
                    ia.SetColorKey(Color.Red, Color.Red);
                    g.DrawImage(img, r, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);

                    g.DrawString(li.line1, f, new SolidBrush(fore), Column3Left, ypos + 3);
                    // Second line starts halfway down the row; with ItemHeight 34 that is ypos +
                    // 20.
                    g.DrawString(li.line2, fsm, new SolidBrush(fore), Column3Left, ypos + 3 + ItemHeight / 2);
                    if (li.processing)
                    {                        
                        // Drawn at the same spot as line1, so the extra text appears after the
                        // title already drawn there.
                        currLine = li.line1 + " - Searching...";
                        g.DrawString(currLine, f, new SolidBrush(fore), Column3Left, ypos + 3);
                        prevLine = currLine;
                        
                    }
                    fsm.Dispose();
                    f.Dispose();
                    pen.Dispose();
                    ia.Dispose();
                    // The item's own bitmap is drawn again on the next paint; only the icons
                    // fetched for this row are disposed.
                    if (img != null && img != li.iconImg)
                    {
                        img.Dispose();
                    }
                    
                    
                    ypos += ItemHeight;
                }
                // The whole list reaches the screen in this single draw.
                e.Graphics.DrawImage(m_bmpOffscreen, 0, 0);
                g.Dispose();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Left empty so no background erase happens before OnPaint covers the control.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {

        }

    }
}

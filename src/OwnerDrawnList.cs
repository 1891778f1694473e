using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Belvizo
{
    /// <summary>
    /// Base of the owner-drawn lists: holds the items, the selected row and a vertical scrollbar.
    /// A subclass draws the rows from VScrollBar.Value for DrawCount rows of ItemHeight pixels.
    /// Up and Down move the selection, a mouse click selects the row under it (Click is raised by
    /// Control as usual), and the list scrolls so the selected row stays visible.
    /// </summary>
    class OwnerDrawnList : Control
    {
        private ArrayList items = new ArrayList();
        private System.Windows.Forms.VScrollBar vScroll = new System.Windows.Forms.VScrollBar();
        private int itemHeight = 16;
        private int selectedIndex = -1;

        public OwnerDrawnList()
        {
            vScroll.Dock = DockStyle.Right;
            vScroll.Visible = false;
            vScroll.TabStop = false;
            vScroll.ValueChanged += new EventHandler(this.vScroll_ValueChanged);
            this.Controls.Add(vScroll);
        }

        /// <summary>
        /// The rows; a subclass decides what they hold. After changing it, call Invalidate: the
        /// scrollbar follows the count at the next paint.
        /// </summary>
        public ArrayList Items
        {
            get { return items; }
        }

        public int ItemHeight
        {
            get { return itemHeight; }
            set
            {
                itemHeight = value;
                UpdateScrollBar();
                this.Invalidate();
            }
        }

        public System.Windows.Forms.VScrollBar VScrollBar
        {
            get { return vScroll; }
        }

        /// <summary>
        /// How many rows are drawn from VScrollBar.Value: the rows that fit (the last one may be
        /// cut off), but no more than the items left.
        /// </summary>
        public int DrawCount
        {
            get
            {
                if (itemHeight <= 0)
                {
                    return 0;
                }
                int fit = (this.ClientSize.Height + itemHeight - 1) / itemHeight;
                return Math.Max(0, Math.Min(fit, items.Count - vScroll.Value));
            }
        }

        /// <summary>
        /// The selected row, or -1 when none is.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < -1 || value >= items.Count)
                {
                    value = -1;
                }
                if (value == selectedIndex)
                {
                    return;
                }
                selectedIndex = value;
                EnsureVisible(selectedIndex);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Black or white, whichever reads better on the given background.
        /// </summary>
        public Color CalcTextColor(Color background)
        {
            int brightness = (background.R * 299 + background.G * 587 + background.B * 114) / 1000;
            return brightness < 128 ? Color.White : Color.Black;
        }

        // Rows that fit whole in the client area.
        private int FullRows
        {
            get
            {
                if (itemHeight <= 0)
                {
                    return 1;
                }
                return Math.Max(1, this.ClientSize.Height / itemHeight);
            }
        }

        private void UpdateScrollBar()
        {
            int rows = FullRows;
            bool show = items.Count > rows;
            if (show)
            {
                // The largest value a scrollbar reaches is Maximum - LargeChange + 1, which puts
                // the last item on the last whole row.
                if (vScroll.Maximum != items.Count - 1)
                {
                    vScroll.Maximum = items.Count - 1;
                }
                if (vScroll.LargeChange != rows)
                {
                    vScroll.LargeChange = rows;
                }
                if (vScroll.Value > items.Count - rows)
                {
                    vScroll.Value = items.Count - rows;
                }
            }
            else if (vScroll.Value != 0)
            {
                vScroll.Value = 0;
            }
            if (vScroll.Visible != show)
            {
                vScroll.Visible = show;
            }
        }

        private void EnsureVisible(int index)
        {
            UpdateScrollBar();
            if (index < 0 || !vScroll.Visible)
            {
                return;
            }
            int rows = FullRows;
            if (index < vScroll.Value)
            {
                vScroll.Value = index;
            }
            else if (index >= vScroll.Value + rows)
            {
                vScroll.Value = index - rows + 1;
            }
        }

        private void vScroll_ValueChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Enter)
            {
                return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down)
            {
                if (selectedIndex < items.Count - 1)
                {
                    SelectedIndex = selectedIndex + 1;
                }
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Up)
            {
                if (selectedIndex > 0)
                {
                    SelectedIndex = selectedIndex - 1;
                }
                e.Handled = true;
            }
            // Enter and every other key go on to the KeyDown subscribers.
            base.OnKeyDown(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.Focus();
            if (e.Button == MouseButtons.Left && itemHeight > 0)
            {
                int index = vScroll.Value + e.Y / itemHeight;
                if (index < items.Count)
                {
                    SelectedIndex = index;
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnResize(EventArgs e)
        {
            UpdateScrollBar();
            base.OnResize(e);
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The item count may have changed since the last paint.
            UpdateScrollBar();
            base.OnPaint(e);
        }
    }
}

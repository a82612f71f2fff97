/*
 * Owner-draws a tab strip whose tabs take their fill colour from each DataTabPage. It also lets
 * the user rename a tab in place by double-clicking its title. Each paint records every tab's
 * drawn rectangle in tabTitles. A double-click hit-tests those rectangles and lays a borderless
 * TextBox over the matching title; each edit is written straight to the tab text and to the
 * UpdateName callback. Width fixes for the edit box are queued while the tab text changes and run
 * at the start of the next OnPaint. The background is drawn by asking the parent to paint itself
 * through this control's area.
 */
using Com.Norritor.Cake.CakeApp.DataBinding;
using Com.Norritor.Cake.CakeApp.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI.Controls
{
    /// <summary>
    /// Removing or clearing pages also drops the cached title rectangles, because tab indexes no
    /// longer match once pages go away.
    /// </summary>
    public class CustomTabControl : TabControl, IDataPanel
    {
        /// <summary>
        /// Guards tabTitles and releaseFocus, which painting, double-click hit-testing and the
        /// focus handler all touch.
        /// </summary>
        private readonly object lockObject =
           new object();

        /// <summary>
        /// Maps a tab index to the rectangle its title was last painted in, after the selection
        /// offset, and is filled by PaintTab. It stays empty until the first paint, so a
        /// double-click before then finds nothing to hit.
        /// </summary>
        private readonly IDictionary<int, Rectangle> tabTitles =
           new Dictionary<int, Rectangle>();

        /// <summary>
        /// Holds the edit box of the most recent rename; Dispose releases it.
        /// </summary>
        private TextBox tabLabelTextBox;
        /// <summary>
        /// Set by BeginEditingDataSetName to end that edit; the GotFocus handler runs it at most
        /// once and then clears it.
        /// </summary>
        private Action releaseFocus;

        /// <summary>
        /// The native font last sent to the control; it is deleted when replaced or disposed.
        /// </summary>
        private IntPtr fontHandle;

        /// <summary>Queue actions to update layout. The reason behind this is that resizing has to be done when the <see cref="TabControl"/> are drawn and our event handlers
        /// enqueue while actually being thread-safe this still breaks the readability and flow of the code.</summary>
        private volatile Queue<Action> updateSize =
           new Queue<Action>();

        /// <summary>
        /// Full user painting with double buffering means OnPaintBackground and OnPaint below are
        /// responsible for every pixel of the strip.
        /// </summary>
        public CustomTabControl()
        {
            SetStyle(
               ControlStyles.UserPaint |
               ControlStyles.AllPaintingInWmPaint |
               ControlStyles.OptimizedDoubleBuffer,
               value: true);

            // A double-click starts a rename, and the control regaining focus ends any rename
            // still pending.
            MouseDoubleClick += CustomTabControl_MouseDoubleClick;
            GotFocus += CustomTabControl_GotFocus;
        }

        /// <summary>
        /// The native font is deleted whether or not disposing is true, since it is an unmanaged
        /// handle the garbage collector does not release.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                tabLabelTextBox?.Dispose();
            }

            NativeMethods.DeleteObject(fontHandle);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // After the base has handled this message, focus is pushed back to the selected page.
            if (m.Msg == 0x114)
            {
                SelectedTab.Focus();
            }
        }

        /// <summary>Only valid to modify this before <see cref="BeginEditingDataSetName(TabPage)"/> has been invoked.
        /// If modified after editing the field value will not be truncated.
        /// Null to disable the maximum length restriction.</summary>
        public int? TextBoxMaxLength { get; set; }

        /// <summary>
        /// Starts an in-place rename of the given tab by laying an edit box over the tab's last
        /// painted title rectangle. Each keystroke renames the tab and notifies UpdateName, Enter
        /// hands focus to the tab, and losing focus disposes the box. The tab must already have
        /// been painted, since tabTitles[index] is read and a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        public void BeginEditingDataSetName(TabPage tab)
        {
            // A new edit box is created on every rename. Any earlier one is released through its
            // LostFocus handler; the handlers below hold their own box, not the field.
            TextBox textBox = tabLabelTextBox =
                new TextBox()
                {
                    Text = tab.Text,
                    Font = tab.Font
                };

            // A null TextBoxMaxLength leaves the TextBox's default length limit in place.
            if (TextBoxMaxLength is int maxLength)
            {
                tabLabelTextBox.MaxLength = maxLength;
            }

            // The box is attached as a child of this control's window only and is not added to
            // Controls, so its Location is in this control's client coordinates.
            NativeMethods.SetParent(tabLabelTextBox.Handle, Handle);

            int index = TabPages.IndexOf(tab);
            // Captures this box and index so later text changes of the tab refit only this edit;
            // Value_LostFocus unhooks it.
            EventHandler sizeHandler = (obj, sizeEventArgs) => Tab_TextChanged(tab, textBox, index);
            tabLabelTextBox.BorderStyle = BorderStyle.None;
            AdjustEditBoxMetrics(tabTitles[index], tab, tabLabelTextBox);
            tabLabelTextBox.BackColor = tab.BackColor;
            tabLabelTextBox.ForeColor = GetTextColor(tab);
            tabLabelTextBox.TextAlign = HorizontalAlignment.Center;
            // Both the LostFocus event and releaseFocus lead to Value_LostFocus, and its disposed
            // check turns the second arrival into a no-op.
            tabLabelTextBox.LostFocus += (a, __) => Value_LostFocus(tab, textBox, sizeHandler);
            releaseFocus = () => Value_LostFocus(tab, textBox, sizeHandler);
            tabLabelTextBox.KeyPress += (a, key) => Value_KeyPress(tab, key);
            // Every keystroke renames the tab live, which raises tab.TextChanged and so queues a
            // width refit through sizeHandler.
            tabLabelTextBox.TextChanged += (a, __) => Value_TextChanged(tab, textBox, index);
            tab.TextChanged += sizeHandler;
            tabLabelTextBox.Visible = true;
            // Focusing and selecting all the text lets the first keystroke replace the whole old
            // name.
            tabLabelTextBox.Focus();
            tabLabelTextBox.SelectAll();
        }

        private void CustomTabControl_GotFocus(object sender, EventArgs e)
        {
            lock (lockObject)
            {
                // The action disposes the box and unhooks the size handler, so it must run only
                // once.
                if (releaseFocus != null)
                {
                    releaseFocus();
                    releaseFocus = null;
                }
            }
        }

        /// <summary>
        /// Walks indexes 0 to Count-1, relying on PaintTab having stored one rectangle for each tab
        /// index starting at zero.
        /// </summary>
        private void CustomTabControl_MouseDoubleClick(object sender, MouseEventArgs eventArgs)
        {
            lock (lockObject)
            {
                for (var i = 0; i < tabTitles.Keys.Count; i++)
                {
                    if (tabTitles[i].Contains(eventArgs.Location))
                    {
                        TabPage tab = TabPages[i];
                        BeginEditingDataSetName(tab);
                    }
                }
            }
        }

        /// <summary>
        /// Fits the edit box inside a painted title rectangle, inset by the 3D border and the tab
        /// margin on each side, and raised one pixel. Example: a 100×20 rectangle at (10,2) with a
        /// 2×2 border and a margin of 3 all round gives a 90×10 box at (15,6).
        /// </summary>
        private static void AdjustEditBoxMetrics(Rectangle rect, TabPage tab, TextBox value)
        {
            value.Size =
               new Size(
                  rect.Size.Width - 2 * SystemInformation.Border3DSize.Width - tab.Margin.Horizontal,
                  rect.Size.Height - 2 * SystemInformation.Border3DSize.Height - tab.Margin.Vertical);

            value.Location =
               new Point(
                  rect.Location.X + SystemInformation.Border3DSize.Width + tab.Margin.Left,
                  rect.Location.Y + SystemInformation.Border3DSize.Height + tab.Margin.Top - 1); // Underline the Text box.
            value.Tag = value.Location.X;
        }

        /// <summary>
        /// Whitespace-only input becomes the empty string before it reaches the tab and UpdateName.
        /// </summary>
        private void Value_TextChanged(TabPage tab, TextBox value, Int32 index)
        {
            string updatedName = String.IsNullOrWhiteSpace(value.Text) ? String.Empty : value.Text;
            tab.Text = updatedName;
            UpdateName?.Invoke(updatedName, index);
        }

        /// <summary>
        /// Stores the callback that Value_TextChanged invokes with each new name and the tab index
        /// captured when editing began.
        /// </summary>
        public void SetUpdateDataSetBinding(Action<string, int> updater)
        {
            UpdateName = updater;
        }

        /// <summary>
        /// The refit is queued rather than done now; OnPaint drains the queue once the base has
        /// laid out the tab for its new text. A blank name sizes the box from a fixed 44-pixel
        /// basis instead of from the tab's width.
        /// </summary>
        private void Tab_TextChanged(TabPage tab, TextBox textBox, Int32 index)
        {
            updateSize.Enqueue(
                () =>
                {
                    var rclTabRect = GetTabRect(index);
                    rclTabRect = CalculateAlignment(index, rclTabRect);
                    if (String.IsNullOrWhiteSpace(tab.Text))
                    {
                        textBox.Width = 44 - 2 * SystemInformation.Border3DSize.Width - tab.Margin.Horizontal;
                    }
                    else
                    {
                        textBox.Width = rclTabRect.Size.Width - 2 * SystemInformation.Border3DSize.Width - tab.Margin.Horizontal;
                    }
                    // Only the horizontal position follows the tab; the vertical placement set by
                    // AdjustEditBoxMetrics is kept.
                    textBox.Left = rclTabRect.Location.X + SystemInformation.Border3DSize.Width + tab.Margin.Left;
                    textBox.Refresh();
                });
        }

        /// <summary>
        /// Enter is marked handled and focus moves to the tab page, which raises LostFocus on the
        /// box and so closes the edit. Other keys pass through unchanged.
        /// </summary>
        private static void Value_KeyPress(TabPage tab, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                tab.Focus();
            }
        }

        private static void Value_LostFocus(TabPage tab, TextBox textBox, EventHandler sizeHandler)
        {
            // Mono raises LostFocus again from inside the Dispose below while the box still has
            // the focus; that call has nothing left to do.
            if (textBox.Disposing || textBox.IsDisposed)
            {
                return;
            }

            // The box is hidden before disposal. The handler is removed afterwards so later
            // renames of the tab no longer queue refits for this box.
            textBox.Visible = false;
            textBox.Dispose();
            tab.TextChanged -= sizeHandler;
        }

        /// <summary>
        /// Replaces the default fill with the parent's own rendering, so the area outside the tabs
        /// shows what lies behind this control.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pEvent)
        {
            PaintTransparentBackground(pEvent.Graphics, pEvent.ClipRectangle);
        }

        /// <summary>
        /// Translates the graphics by minus Location so the parent's background and paint land
        /// where this control sits. For example, at Location (20,30) a clip at (0,0) becomes
        /// (20,30) for the parent and is drawn back at (0,0). The graphics state is restored in
        /// finally even if the parent's paint throws.
        /// </summary>
        protected void PaintTransparentBackground(Graphics graphics, Rectangle clipRect)
        {
            graphics.Clear(Color.Transparent);

            if (Parent != null)
            {
                clipRect.Offset(Location);
                PaintEventArgs e = new PaintEventArgs(graphics, clipRect);
                GraphicsState state = graphics.Save();
                graphics.SmoothingMode = SmoothingMode.HighSpeed;
                try
                {
                    graphics.TranslateTransform(-Location.X, -Location.Y);
                    InvokePaintBackground(Parent, e);
                    InvokePaint(Parent, e);
                }
                finally
                {
                    graphics.Restore(state);
                    clipRect.Offset(-Location.X, -Location.Y);
                    e.Dispose();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs pEvent)
        {
            base.OnPaint(pEvent);

            // Queued edit-box refits run after the base paint, when tab rectangles reflect the
            // current text.
            while (updateSize.Count > 0)
            {
                updateSize.Dequeue().Invoke();
            }

            // A clip that does not start at the top edge triggers a full invalidate, so the next
            // paint redraws the whole strip.
            if (pEvent.ClipRectangle.Y != 0)
            { // in case the parent isn't painted...
                Invalidate(); //repaint everything
            }

            Graphics graphics = pEvent.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

            // Unselected tabs are painted from last to first, then the page border is drawn. The
            // selected tab is drawn last so its enlarged rectangle overlaps its neighbours and the
            // border.
            for (Int32 i = TabCount - 1; i >= 0; --i)
            {
                if (i != SelectedIndex)
                {
                    PaintTab(graphics, i);
                }
            }

            if (TabCount > 0)
            {
                // With no selection the border frames page 0; inflating by 4 puts it just outside
                // the page bounds.
                Rectangle rect = TabPages[SelectedIndex >= 0 ? SelectedIndex : 0].Bounds;
                rect.Inflate(4, 4);
                ControlPaint.DrawBorder3D(graphics, rect, Border3DStyle.Raised, Border3DSide.All);
            }

            if (SelectedIndex >= 0)
            {
                PaintTab(graphics, SelectedIndex);
            }
        }

        /// <summary>
        /// Fills the tab rectangle, grown by one pixel on every side, with the page's TabColor. It
        /// then bevels the edges, centres the text with an ellipsis and records the text rectangle
        /// in tabTitles. Throws InvalidCastException if a page is not a DataTabPage.
        /// </summary>
        private void PaintTab(Graphics graphics, Int32 index)
        {
            Rectangle rect = GetTabRect(index);
            DataTabPage tabPage = (DataTabPage)TabPages[index];

            rect = CalculateAlignment(index, rect);

            rect.Inflate(1, 1);
            using (SolidBrush fill = new SolidBrush(tabPage.TabColor))
            {
                graphics.FillRectangle(fill, rect);
            }

            rect.Inflate(-1, -1);
            using (Pen lightGray = new Pen(SystemColors.ControlLight),
                                    white = new Pen(SystemColors.ControlLightLight),
                                    darkGray = new Pen(SystemColors.ControlDark),
                                    black = new Pen(SystemColors.ControlDarkDark))
            {
                // The edge that faces the page for the current alignment is left open; light pens
                // on the left and top and dark pens on the right and bottom give the raised look.
                if (Alignment != TabAlignment.Right)
                { //left line
                    graphics.DrawLine(lightGray, rect.Left + 1, rect.Top, rect.Left + 1, rect.Bottom - 2);
                    graphics.DrawLine(white, rect.Left, rect.Top, rect.Left, rect.Bottom - 2);
                }

                if (Alignment != TabAlignment.Left)
                { //right line
                    graphics.DrawLine(darkGray, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 2);
                    graphics.DrawLine(black, rect.Right, rect.Top, rect.Right, rect.Bottom - 2);
                }

                if (Alignment != TabAlignment.Bottom)
                { //top line
                    graphics.DrawLine(lightGray, rect.Left, rect.Top + 1, rect.Right - 1, rect.Top + 1);
                    graphics.DrawLine(white, rect.Left + 1, rect.Top, rect.Right - 2, rect.Top);
                }

                if (Alignment != TabAlignment.Top)
                { //bottom line
                    graphics.DrawLine(darkGray, rect.Left, rect.Bottom - 2, rect.Right - 1, rect.Bottom - 2);
                    graphics.DrawLine(black, rect.Left + 1, rect.Bottom - 1, rect.Right - 2, rect.Bottom - 1);
                }
            }

            TextRenderer.DrawText(
                graphics,
                tabPage.Text,
                Font,
                rect,
                GetTextColor(tabPage),
                TextFormatFlags.EndEllipsis
                | TextFormatFlags.HorizontalCenter
                | TextFormatFlags.VerticalCenter);

            // The stored rectangle is the one the text was drawn in, so a later edit box lands
            // over the visible title.
            lock (lockObject)
            {
                if (tabTitles.ContainsKey(index))
                {
                    tabTitles[index] = rect;
                }
                else
                {
                    tabTitles.Add(index, rect);
                }
            }

            if (ShowFocusCues && Focused && index == SelectedIndex)
            {
                rect.Inflate(-2, -2);
                ControlPaint.DrawFocusRectangle(graphics, rect);
            }
        }

        /// <summary>
        /// The selected tab is grown by one pixel on each side and shifted one pixel away from the
        /// page; other tabs are returned unchanged. For a 100-wide tab at X 0 with top alignment, a
        /// selected middle tab becomes X -1, width 102, while a selected first tab becomes X -1,
        /// width 104.
        /// </summary>
        private Rectangle CalculateAlignment(Int32 index, Rectangle rect)
        {
            if (index == SelectedIndex)
            {
                rect.Inflate(1, 1);

                switch (Alignment)
                {
                    case TabAlignment.Top:
                    {
                        rect.Offset(0, -1);
                        break;
                    }

                    case TabAlignment.Bottom:
                    {
                        rect.Offset(0, +1);
                        break;
                    }

                    case TabAlignment.Left:
                    {
                        rect.Offset(-1, 0);
                        break;
                    }

                    case TabAlignment.Right:
                    {
                        rect.Offset(+1, 0);
                        break;
                    }
                }

                if (index == 0)
                {
                    rect.Inflate(1, 0);
                    rect.Offset(1, 0);
                }
            }

            return rect;
        }

        /// <summary>
        /// Disabled tabs use the system gray text colour, both in painted titles and in the edit
        /// box.
        /// </summary>
        private static Color GetTextColor(TabPage tab)
        {
            if (!tab.Enabled)
            {
                return SystemColors.GrayText;
            }
            else
            {
                return SystemColors.ControlText;
            }
        }

        /// <summary>
        /// Re-applies the font once the control exists, because OnFontChanged sends it to the
        /// native window.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            OnFontChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Gives the native control an HFONT built from Font, sends a second message, and refreshes
        /// styles. The new handle stays live in fontHandle until it is replaced or disposed. Tab
        /// height follows the font: a 13-pixel font gives 19-pixel tabs.
        /// </summary>
        protected override void OnFontChanged(EventArgs eventArgs)
        {
            base.OnFontChanged(eventArgs);

            // The old handle is deleted only after the new one has been sent, so the window is not
            // left holding a deleted font.
            IntPtr oldFontHandle = fontHandle;
            Message msg = new Message();
            msg.Msg = 0x0030;
            msg.HWnd = Handle;
            msg.WParam = fontHandle = Font.ToHfont();
            msg.LParam = (IntPtr)(-1);
            WndProc(ref msg);
            NativeMethods.DeleteObject(oldFontHandle);

            msg = new Message();
            msg.Msg = 29;
            msg.HWnd = Handle;
            msg.WParam = IntPtr.Zero;
            msg.LParam = IntPtr.Zero;
            WndProc(ref msg);

            UpdateStyles();
            ItemSize = new Size(0, Font.Height + 6);
        }

        /// <summary>
        /// Function used to update name.
        ///
        /// The first parameter is the new name, the second the index of the dataset to update.
        /// </summary>
        public Action<String, Int32> UpdateName { get; set; }

        /// <summary>Enumerates all <see cref="DataTabPages"/></summary>
        public System.Collections.Generic.IReadOnlyList<TabPage> DataTabPages =>
            TabPages.OfType<TabPage>().ToList().AsReadOnly();

        public void AddTabPage(TabPage tabPage)
        {
            TabPages.Add(tabPage);
        }

        public void InsertTabPage(int index, TabPage tabPage)
        {
            TabPages.Insert(index, tabPage);
        }

        /// <summary>
        /// Indexes shift after a removal, so cached title rectangles are dropped; the next paint
        /// rebuilds them.
        /// </summary>
        public void RemoveTabPage(TabPage tabPage)
        {
            tabTitles.Clear();
            TabPages.Remove(tabPage);
        }

        public void ClearTabPages()
        {
            tabTitles.Clear();
            TabPages.Clear();
        }
    }
}

/*
 * Extends the checked list box with per-item disabling and greying, drawing each row itself.
 * Disabled items show disabled check boxes, and items in DataMissingIndices get dark grey text.
 * OnItemCheck undoes any check change on a disabled index. DisableIfTooManyChecked fills or clears
 * DisabledIndices against MaxCheckedItems.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI.Controls
{
    public class CustomCheckedListBox : CheckedListBox
    {

        public CustomCheckedListBox()
        {
            // int.MaxValue means there is no limit until one is set.
            MaxCheckedItems = int.MaxValue;
            DisabledIndices = new List<int>();
            DataMissingIndices = new List<int>();
            DoubleBuffered = true;
        }


        public int MaxCheckedItems { get; set; }

        public List<int> DisabledIndices { get; set; }

        public List<int> DataMissingIndices { get; set; }


        public void SetHorizontalScrollbarVisibility()
        {
            Graphics g = CreateGraphics();
            // Width of the widest item text plus room for a vertical scroll bar and a check box.
            // An empty list measures 0, leaving just those two widths. Items are cast to string,
            // so every item must be one.
            int horizontalExtent = ((from string x in Items select (int)g.MeasureString(x, Font).Width).DefaultIfEmpty(0).Max()) + SystemInformation.VerticalScrollBarWidth + SystemInformation.MenuCheckSize.Width;
            g.Dispose();
            if (horizontalExtent > Width)
            {
                HorizontalScrollbar = true;
                HorizontalExtent = horizontalExtent;
            }
            else
                HorizontalScrollbar = false;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            Graphics g = e.Graphics;
            var size = CheckBoxRenderer.GetGlyphSize(g, System.Windows.Forms.VisualStyles.CheckBoxState.MixedNormal);
            // The glyph is centred vertically, and the same amount is used as its left margin. The
            // text starts at the row height, which leaves a square for the box.
            int vert_offset = (e.Bounds.Height - size.Height) / 2;
            // Only the background is drawn while the list is empty.
            if (Items.Count > 0)
            {
                if (DisabledIndices.Contains(e.Index))
                    CheckBoxRenderer.DrawCheckBox(g, new Point(vert_offset, e.Bounds.Top + vert_offset), GetItemChecked(e.Index) ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedDisabled : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedDisabled);
                else
                    CheckBoxRenderer.DrawCheckBox(g, new Point(vert_offset, e.Bounds.Top + vert_offset), GetItemChecked(e.Index) ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal);
                using (var brush = new SolidBrush(DataMissingIndices.Contains(e.Index) ? Color.DarkGray : e.ForeColor))
                    g.DrawString(Items[e.Index].ToString(), e.Font, brush, new Rectangle(e.Bounds.Height, e.Bounds.Top, e.Bounds.Width - e.Bounds.Height, e.Bounds.Height), StringFormat.GenericDefault);
            }
        }

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            if (DisabledIndices.Contains(ice.Index))
            {
                // Resetting NewValue before the base call means ItemCheck handlers see no change
                // for a disabled item.
                ice.NewValue = ice.CurrentValue;
            }
            base.OnItemCheck(ice);
            Invalidate();
        }

        public void DisableIfTooManyChecked()
        {
            // With a limit of 2 and items 0 and 3 of five checked, indices 1, 2 and 4 are added.
            // Below the limit the whole list is cleared, including indices added by other code.
            if (CheckedIndices.Count >= MaxCheckedItems)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if (!CheckedIndices.Cast<int>().Contains(i))
                    {
                        DisabledIndices.Add(i);
                    }
                }
            }
            else
            {
                DisabledIndices.Clear();
            }
        }
    }
}

/*
 * Builds a new DataGridView and copies each layout and editing option passed in onto the matching
 * grid property.
 */
using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI {
    public class DataGridViewProvider {
        /// <summary>
        /// Because this is virtual, a derived provider can return a differently configured grid,
        /// and each call returns a new control that the caller still has to add to a form.
        /// </summary>
        public virtual DataGridView Create(
            DockStyle dock, bool readOnly, bool allowUsersToAddRows,
            bool allowUsersToDeleteRows,
            DataGridViewAutoSizeColumnsMode autoSizeColumnMode,
            DataGridViewClipboardCopyMode clipboardCopyMode,
            bool allowUsersToResizeColumns) {         

            return new DataGridView {
                Dock = dock,
                ReadOnly = readOnly,
                AllowUserToAddRows = allowUsersToAddRows,
                AllowUserToDeleteRows = allowUsersToDeleteRows,
                AutoSizeColumnsMode = autoSizeColumnMode,
                ClipboardCopyMode = clipboardCopyMode,
                AllowUserToResizeColumns = allowUsersToResizeColumns
            };

        }
    }
}

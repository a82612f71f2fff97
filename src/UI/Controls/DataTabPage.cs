using Com.Norritor.Cake.CakeApp.DataBinding;
using Com.Norritor.Cake.CakeApp.IO;
using Com.Norritor.Cake.CakeApp.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI.Controls {
	/// <summary>
	/// Represents a tab in the main data pane showing all the observations
	/// from one dataset as a table.
	/// </summary>
	class DataTabPage : TabPage {
		private readonly DataGridView grid;
		internal DataTabPage(DataSetBindings bindings, DataGridViewProvider gridProvider) {
			// No new-row line: Mono's grid cannot add a row to a bound list from it, so a blank
			// last row takes its place (KeepBlankLastRow).
			this.grid = gridProvider.Create(DockStyle.Fill, false, false, true, DataGridViewAutoSizeColumnsMode.ColumnHeader, DataGridViewClipboardCopyMode.EnableWithAutoHeaderText, false);
			grid.CellEndEdit += (s, e) => KeepBlankLastRow();
			// Mono's grid begins a cell edit on Ctrl+letter keys, which .NET's does not; the cell's
			// editor would then take the keys of Grid_KeyDown's cut and paste.
			grid.CellBeginEdit += (s, e) => e.Cancel = ModifierKeys.HasFlag(Keys.Control);
			grid.DataBindingComplete += Grid_DataBindingComplete;
			grid.KeyDown += Grid_KeyDown;
			grid.DataError += Grid_DataError;
			grid.CellFormatting += Grid_CellFormatting;
			grid.ReadOnlyChanged += Grid_ReadOnlyChanged;
			Controls.Add(grid);
			Bindings = bindings;
			// This binding applies to the text of the tab itself. There's no way
			// to attach a binding to a TabPage's Text directly, so we instead
			// use the TabPage's DataBindings collection.
			DataBindings.Add("Text", bindings, nameof(bindings.Name));
			ConfigureGridBindings();
			Text = bindings.Name;
		}

		public DataSetBindings Bindings { get; }
		/// <summary>
		/// Desperate attempt to prevent an exception when removing a <see cref="BindingList{T}"/>
		/// from a <see cref="DataGridView"/> when the backing bindings are changing.
		/// </summary>
		public void ClearBindings() {
			this.grid.DataSource = null;
		}

		/// <summary>
		/// Uses the default control colour unless this dataset is assigned to a data group. The
		/// lookup assumes exactly one assignment key has this tab's name.
		/// </summary>
		public Color TabColor => !Bindings.Model.DataGroupAssignments.ContainsKey(Bindings.Source)
			? SystemColors.Control
			: Bindings.Model.DataGroupAssignments.Single(x => x.Key.Name == Text).Value.ColorScheme.TableHighlightColor;

		private void ConfigureGridBindings() {
			Bindings.PropertyChanged += (s, e) => {
				if (e.PropertyName == nameof(DataSetBindings.FitRunning)) {
					// Locks editing for as long as a fit runs. Grid_ReadOnlyChanged then repaints
					// the grey state.
					grid.ReadOnly = Bindings.FitRunning;
				}
			};
			// The grid is fed only through DataSource. Any entry in its DataBindings collection is
			// treated as a programming error, both now and on every later add.
			if (grid.DataBindings.Count > 0) {
				throw new Exception("A data binding was added to a Data Tab Page grid.");
			}
			grid.DataBindings.CollectionChanged += (s, e) => {
				if (e.Action == CollectionChangeAction.Add) {
					throw new Exception("A data binding was added to a Data Tab Page grid.");
				}
			};
		}

		/// <summary>
		/// Anything that is not a double, such as DBNull or null, becomes NaN. Comparisons with NaN
		/// are false, so such neighbours never trigger the out-of-order colour.
		/// </summary>
		private static double Double(object value) => value as double? ?? double.NaN;

		/// <summary>
		/// Mono's grid also begins a cell edit on the release of a letter key, which .NET's does
		/// not; released after Ctrl, the X of Ctrl+X or the V of Ctrl+V would open the cell's
		/// editor. The grid makes no other use of a key release.
		/// </summary>
		protected override bool ProcessKeyPreview(ref Message m) {
			const int WM_KEYUP = 0x101;
			return (m.Msg == WM_KEYUP && m.HWnd == grid.Handle) || base.ProcessKeyPreview(ref m);
		}

		private void Grid_ReadOnlyChanged(object sender, EventArgs e) {
			// This takes into account the state of the tab, and schedules it for redraw.
			grid.Invalidate();
		}

		private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
			DataGridViewCell cell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
			if (cell.Value is DBNull) {
				e.CellStyle.BackColor = Color.FromArgb(0xc1, 0xe3, 0xed);
			} else if (e.RowIndex > 0 && e.ColumnIndex == 0 && Double(cell.Value) < Double(grid.Rows[e.RowIndex - 1].Cells[e.ColumnIndex].Value)) {
				e.CellStyle.BackColor = Color.FromArgb(0xd5, 0xda, 0x80);
			}
			// Applied last, so the grey reflects ReadOnly whether or not a highlight colour was
			// set.
			e.CellStyle.BackColor = UIUtils.Greyify(e.CellStyle.BackColor, grid.ReadOnly);
		}

		internal void UpdateData() {
			Console.WriteLine("UpdateData: " + Bindings.Name);
			// Reset to CellSelect before rebinding. DataBindingComplete switches back to
			// ColumnHeaderSelect once the new columns exist and are non-sortable.
			grid.SelectionMode = DataGridViewSelectionMode.CellSelect; // Hacky work-around to reset selection for new data set.
			grid.DataSource = null;
			grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
			grid.DataSource = Bindings.Data;
			KeepBlankLastRow();
		}

		/// <summary>
		/// Adds a blank row at the end for new observations once the last row holds a value.
		/// </summary>
		private void KeepBlankLastRow() {
			var rows = Bindings.Data;
			var last = rows.Count > 0 ? rows[rows.Count - 1].Source : null;
			if (last == null || !double.IsNaN(last.Time) || last.Concentrations.Values.Any(x => !double.IsNaN(x))) {
				rows.AddNew();
			}
		}

		internal void SetGridHeaderColor(Color headerColor) {
			grid.ColumnHeadersDefaultCellStyle.BackColor = headerColor;
			grid.EnableHeadersVisualStyles = false;
		}

		private void PasteText(string s, char fieldDelim, char lineDelim) {
			if (s == null || s.Trim().Length == 0) {
				return;
			}
			List<string> lines = s.Split(lineDelim).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
			if (!lines.Any()) {
				return;
			}
			string[][] linesSplitAndTrimmed = new string[lines.Count][];
			for (int i = 0; i < lines.Count; i++) {
				linesSplitAndTrimmed[i] = lines[i].Split(fieldDelim);
			}
			// A single field with no delimiters goes to PasteOneCell as the whole string, so it is
			// written into every selected cell.
			if (linesSplitAndTrimmed.Length == 1 && linesSplitAndTrimmed[0].Length == 1) {
				PasteOneCell(s);
				return;
			}
			// If any two lines have differing numbers of columns, we can't paste.
			if (linesSplitAndTrimmed.Select(x => x.Length).Distinct().Count() > 1) {
				return;
			}
			PasteCells(linesSplitAndTrimmed);
			KeepBlankLastRow();
		}

		private void PasteCells(string[][] cells) {
			bool assumeFirstLinesAreHeaders = true;
			for (int i = 0; i < cells[0].Length; i++) {
				// Headers are assumed only when every field of the first line is non-blank and
				// non-numeric. One empty or numeric field treats the first line as data.
				if (cells[0][i].Trim().Length == 0 || TryParseNumber(cells[0][i]).Success) {
					assumeFirstLinesAreHeaders = false;
					break;
				}
			}
			if (!assumeFirstLinesAreHeaders) {
				PasteCellsInner(cells, null, 0);
				return;
			}
			string[] columnNames = cells[0];
			List<string> targetColumns = new List<string>();
			int timeCol = -1;
			for (int i = 0; i < columnNames.Length; i++) {
				columnNames[i] = DataSetCsvIo.DeAlias(columnNames[i], (Bindings.Data.CurrentTopology ?? Bindings.Model.DefaultTopology).CompartmentNamesAgainstExportedNames);
				// Accepts "Time" exactly, or "Time" followed by a parenthesised suffix such as a
				// unit. The names have already been de-aliased so exported names match.
				if (columnNames[i] == "Time" || Regex.Match(columnNames[i], $"\\s*{"Time"}\\s*\\(.*?\\)").Success) {
					timeCol = i;
				} else {
					targetColumns.Add(columnNames[i]);
				}
			}
			bool desperate;
			// If the selection contains cells in the first column, we don't mind so much (too much)
			// about the lack of a Time/T header; the user might be doing a partial selection paste.
			if (this.grid.SelectedCells.Count > 1) {
				desperate = false;
				foreach (DataGridViewCell cell in this.grid.SelectedCells) {
					if (cell.ColumnIndex == 0) {
						desperate = true;
					}
				}
			} else {
				// For single-cell selections, the first column doesn't matter.
				desperate = true;
			}
			if (timeCol < 0 && desperate) {
				var dr = MessageBox.Show("The data you have pasted does not contain a T or Time column."
					+ "\nYou may be missing a column in your selection in the clipboard source."
					+ "\nWould you like to continue?",
					"CAKE",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Question);
				if (dr != DialogResult.Yes) {
					return;
				}
			}
			PasteCellsInner(cells, targetColumns, timeCol);
		}

		private void PasteOneCell(string value) {
			var (success, number) = TryParseNumber(value);
			if (!success) {
				return;
			}
			// Even if this does nothing, we should still not propagate the paste,
			// or it'll go into some random text field elsewhere in the UI.
			// That's incredibly confusing.
			FixSelectionIssuesWhenPastingToLastRow();
			foreach (DataGridViewCell selectedCell in this.grid.SelectedCells) {
				selectedCell.Value = number;
			}
		}

		private void PasteCellsInner(IReadOnlyList<string[]> cells, IList<string> targetColumns, int timeCol) {
			int skip = targetColumns == null ? 0 : 1;
			FixSelectionIssuesWhenPastingToLastRow();
			bool error = false;
			if (this.grid.SelectedCells.Count > 1) {
				// The selection is not ordered, so the top-left corner is found by taking the
				// minimum row and column over all selected cells. The current cell is the starting
				// value.
				int minRowIndex = grid.CurrentCell.RowIndex;
				int minColumnIndex = grid.CurrentCell.ColumnIndex;
				foreach (DataGridViewCell cell in this.grid.SelectedCells) {
					if (cell.RowIndex < minRowIndex) {
						minRowIndex = cell.RowIndex;
					}
					if (cell.ColumnIndex < minColumnIndex) {
						minColumnIndex = cell.ColumnIndex;
					}
				}
				bool pastedSomething = false;
				foreach (DataGridViewCell cell in this.grid.SelectedCells) {
					// Offsets each selected cell from the selection's top-left corner. skip moves
					// past the header line, so row 0 of the selection reads line 1 when headers
					// are present.
					int dataRowIndex = skip + cell.RowIndex - minRowIndex;
					int dataColumnIndex = cell.ColumnIndex - minColumnIndex;
					if (dataRowIndex < cells.Count) {
						if (targetColumns == null) {
							if (dataColumnIndex < cells[dataRowIndex].Length) {
								try {
									cell.Value = IoUtils.ReadNumberLocalOrInvariant(cells[dataRowIndex][dataColumnIndex], true);
								}
								catch (FormatException) {
									cell.Value = double.NaN;
									error = true;
								}
								pastedSomething = true;
							} else {
								cell.Selected = false;
							}
						} else {
							if (cell.ColumnIndex == 0) {
								if (timeCol >= 0) {
									try {
										cell.Value = IoUtils.ReadNumberLocalOrInvariant(cells[dataRowIndex][timeCol], true);
									}
									catch (FormatException) {
										cell.Value = double.NaN;
										error = true;
									}
									pastedSomething = true;
								} else {
									cell.Selected = false;
								}
							} else {
								string compartmentName = (Bindings.Data.CurrentTopology ?? Bindings.Model.DefaultTopology).CompartmentDisplayNames[cell.ColumnIndex - 1];
								int targetIndex = targetColumns.IndexOf(targetColumns.FirstOrDefault(x => x == compartmentName || Regex.Match(x, $"\\s*{Regex.Escape(compartmentName)}\\s*\\(.*?\\)").Success));
								// targetColumns leaves out the time column, so an index at or
								// after timeCol is one short of the position in the pasted line.
								// For example, with headers "Time, A, B", timeCol is 0 and
								// targetColumns is [A, B]. A is found at 0 and read from field 1.
								if (targetIndex >= timeCol && timeCol >= 0) {
									targetIndex++;
								}
								if (targetIndex >= 0) {
									try {
										cell.Value = IoUtils.ReadNumberLocalOrInvariant(cells[dataRowIndex][targetIndex], true);
									}
									catch (FormatException) {
										cell.Value = double.NaN;
										error = true;
									}
									pastedSomething = true;
								} else {
									cell.Selected = false;
								}
							}
						}
					} else {
						cell.Selected = false;
					}
				}
				if (!pastedSomething) {
					MessageBox.Show(this, "Nothing was pasted, because the columns in the selection did not match any columns in the pasted data.\n\nTo paste, select some cells in columns for which the clipboard contains data.",
						"CAKE", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			} else {
				int selectedRow = grid.CurrentCell.RowIndex;
				int selectedColumn = grid.CurrentCell.ColumnIndex;
				bool pastedSomething = false;
				grid.CurrentCell.Selected = false;
				bool ok = false;
				if (targetColumns != null) {
					// Walks the columns from the current one rightward and stops at the first one
					// that can receive data. That is either the time column or a compartment with
					// a matching header.
					for (int i = 0; i < grid.ColumnCount - selectedColumn; i++) {
						if (i + selectedColumn == 0) {
							ok = true;
						} else {
							string compartmentName = (Bindings.Data.CurrentTopology ?? Bindings.Model.DefaultTopology).CompartmentDisplayNames[i + selectedColumn - 1];
							if (targetColumns.IndexOf(targetColumns.FirstOrDefault(x => x == compartmentName || Regex.Match(x, $"\\s*{Regex.Escape(compartmentName)}\\s*\\(.*?\\)").Success)) >= 0) {
								ok = true;
							}
						}
						if (ok) {
							break;
						}
					}
				} else {
					ok = true;
				}
				if (ok) {
					for (int i = skip; i < cells.Count; i++) {
						// When the paste runs past the last permanent row, a blank observation is
						// appended so the target grid row exists before it is written.
						if (i - skip + selectedRow >= Bindings.Data.PermanentCount) {
							var blank = new ObservationBinding(Bindings.Data, new Observation(double.NaN, Bindings.Model.DefaultTopology.CompartmentNames), Bindings.Model, true);
							Bindings.Data.Add(blank);
						}
						for (int j = 0; j < grid.ColumnCount - selectedColumn; j++) {
							int target;
							if (targetColumns != null) {
								if (j + selectedColumn == 0) {
									target = timeCol;
								} else {
									string compartmentName = (Bindings.Data.CurrentTopology ?? Bindings.Model.DefaultTopology).CompartmentDisplayNames[j + selectedColumn - 1];
									target = targetColumns.IndexOf(targetColumns.FirstOrDefault(x => x == compartmentName || Regex.Match(x, $"\\s*{Regex.Escape(compartmentName)}\\s*\\(.*?\\)").Success));
									// Same shift as in the multi-cell branch: targetColumns
									// excludes the time column, so move past it to reach the field
									// in the pasted line.
									if (target >= timeCol && timeCol > -1) {
										target++;
									}
								}
							} else {
								// Without headers, columns map by position, and grid columns
								// beyond the line's width are left unchanged.
								target = j < cells[i].Length ? j : -1;
							}
							if (target >= 0) {
								var cell = grid.Rows[i - skip + selectedRow].Cells[j + selectedColumn];
								try {
									cell.Value = IoUtils.ReadNumberLocalOrInvariant(cells[i][target], true);
								}
								catch (FormatException) {
									cell.Value = double.NaN;
									error = true;
								}
								cell.Selected = true;
								pastedSomething = true;
							}
						}
					}
				}
				if (!pastedSomething) {
					MessageBox.Show(this, "Nothing was pasted, because the columns to the right of the selected cell did not match any columns in the pasted data.\n\nTo paste, place the selection at the upper left of the region you wish to paste over, or select a range of cells to paste into.",
						"CAKE", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			if (error) {
				MessageBox.Show(this, $"There was an error with the data you pasted.\nInvalid entries have been omitted from the data.", "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			// Drops the one blank row that FixSelectionIssuesWhenPastingToLastRow appends, once
			// the paste has filled the permanent rows. Only a single row past PermanentCount is
			// ever removed here.
			if (Bindings.Data.PermanentCount < Bindings.Data.Count) {
				Bindings.Data.RemoveAt(Bindings.Data.PermanentCount);
			}
		}

		/// <summary>
		/// Handles a bug in the datagridview control where trying to paste in the editable
		/// rows at the bottom instead pastes undesirably.
		/// </summary>
		private void FixSelectionIssuesWhenPastingToLastRow() {
			if (this.grid.SelectedCells.Cast<DataGridViewCell>().Any(x => x.RowIndex >= Bindings.Data.PermanentCount)) {
				var oldSelection = this.grid.SelectedCells.Cast<DataGridViewCell>().ToList();
				this.grid.ClearSelection();
				// Moves the current cell off the new-row line before a row is appended beneath it.
				if (grid.CurrentCell != null && grid.CurrentCell.RowIndex >= Bindings.Data.PermanentCount) {
					grid.CurrentCell = grid[0, 0];
				}
				var blank = new ObservationBinding(Bindings.Data, new Observation(double.NaN, Bindings.Model.DefaultTopology.CompartmentNames), Bindings.Model, true);
				Bindings.Data.Add(blank);
				this.grid.ClearSelection();
				var lastCurrentCell = oldSelection.Last();
				// The selection is clamped to the last permanent row, so cells that were on the
				// new-row line land on the appended blank row.
				grid.CurrentCell = this.grid[lastCurrentCell.ColumnIndex, Math.Min(lastCurrentCell.RowIndex, Bindings.Data.PermanentCount - 1)];
				foreach (var oldSelectedCell in oldSelection) {
					this.grid[oldSelectedCell.ColumnIndex, Math.Min(oldSelectedCell.RowIndex, Bindings.Data.PermanentCount - 1)].Selected = true;
				}
			}
		}

		/// <summary>
		/// A parse failure is reported as NaN, so a literal NaN in the input also counts as
		/// failure.
		/// </summary>
		private static (bool Success, double Number) TryParseNumber(string stringNumber) {
			double num = IoUtils.ReadNumberLocalOrInvariant(stringNumber, false);
			return (!double.IsNaN(num), num);
		}

		private void Grid_KeyDown(object sender, KeyEventArgs e) {
			if (grid.ReadOnly) {
				return;
			}
			// A cut row leaves no current cell, and a paste needs one to start from.
			bool paste = grid.CurrentCell != null && ((e.Modifiers == Keys.Control && e.KeyCode == Keys.V) || (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Insert));
			bool cut = (e.Modifiers == Keys.Control && e.KeyCode == Keys.X) || (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Delete);
			// Mono's grid, unlike .NET's, has no copy key of its own.
			bool copy = e.Modifiers == Keys.Control && e.KeyCode == Keys.C;
			bool delete = e.Modifiers == Keys.None && (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back);
			bool cutRow = e.Modifiers == Keys.Control && (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back);
			if (paste) {
				string text = Clipboard.GetText();
				// We've got to normalize newlines, because Excel uses \r and \n inconsistently.
				text = text.Replace("\r\n", "\n");
				PasteText(text, '\t', '\n');
			}
			if (cut || copy) {
				var clipboard = grid.GetClipboardContent();
				if (clipboard != null) {
					Clipboard.SetDataObject(clipboard);
				}
			}
			if (delete || cut) {
				// The new-row placeholder has no backing item, so it is never written.
				foreach (var cell in grid.SelectedCells.Cast<DataGridViewCell>().Where(cell => !grid.Rows[cell.RowIndex].IsNewRow)) {
					cell.Value = DBNull.Value;
				}
			}
			if (cutRow) {
				List<int> rowIndices = new List<int>();
				foreach (DataGridViewCell cell in grid.SelectedCells) {
					if (!rowIndices.Contains(cell.RowIndex)) {
						rowIndices.Add(cell.RowIndex);
					}
				}
				// Rows are removed from the highest index down, so the indices still to be removed
				// stay valid.
				rowIndices.Sort();
				rowIndices.Reverse();
				foreach (var cell in grid.SelectedCells) {
					((DataGridViewCell)cell).Selected = false;
				}
				// Clearing the current cell first means no removed row keeps the grid's current
				// position.
				grid.CurrentCell = null;
				// Removed from the bound list, as the grid itself does on .NET; Mono's grid leaves a
				// bound list alone when a row is removed.
				foreach (int rowIndex in rowIndices.Where(ri => !grid.Rows[ri].IsNewRow)) {
					Bindings.Data.RemoveAt(rowIndex);
				}
				KeepBlankLastRow();
			}
		}

		private void Grid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e) {
			// Columns must be non-sortable before SelectionMode becomes ColumnHeaderSelect.
			// WinForms rejects that mode while any column has automatic sorting.
			foreach (DataGridViewColumn gridColumn in grid.Columns) {
				gridColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			}

			Console.WriteLine("DB complete: " + Text);
			grid.SelectionMode = DataGridViewSelectionMode.ColumnHeaderSelect;
			grid.AutoResizeColumnHeadersHeight();
		}

		private void Grid_DataError(object sender, DataGridViewDataErrorEventArgs e) {
			if (e.Exception != null) {
				MessageBox.Show("There was an error with the data you entered:\n  " + e.Exception.Message, "CAKE", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				// The edit is cancelled so the grid does not raise its own error for the same
				// input.
				e.Cancel = true;
			}
		}
	}
}

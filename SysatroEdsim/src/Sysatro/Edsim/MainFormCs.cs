/*
 * Routes the workbook view's keyboard, mouse, edit-start and range-change events into model
 * updates and sheet refills for this form. A typical edit runs HandleRangeChanged, then
 * UpdateForRange, then ExecuteSheetAction, RefreshObject and BindObjectToSheet, which picks a Fill
 * method by the active sheet's name and finally rebuilds fieldList. The handlers share
 * workbookView, modelInfo.Object, virtualKeyboard, lastPath and fieldList. Structural edits
 * unprotect the active sheet and re-protect it in a finally block, and sheet writes are wrapped in
 * BeginUpdate/EndUpdate pairs.
 */
#pragma warning disable 0169, 1587
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Sysatro.Edsim.ModLib;
using SpreadsheetGear;
using Sysatro.Edsim.PluLib;
using MindFusion.Diagramming;
using SpreadsheetGear.Windows.Forms;
using Application = System.Windows.Forms.Application;

#endregion //Using Directives
namespace Sysatro.Edsim {

	public partial class MainForm : Form {

// Event Handlers ..............................................................

		/// <summary>
		/// Handles the KeyDown event of the workbookView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
		private void HandleKeyDown(object sender, KeyEventArgs e) {
			// Escape hides the virtual keyboard but does not return; the switch below has no
			// Escape case, so nothing else runs for it.
			if (e.KeyCode == Keys.Escape && virtualKeyboard != null) {
				virtualKeyboard.HideKeyboard();
			}

			// Ctrl+Left and Ctrl+Right step one sheet back (-1) or forward (+1). The key is not
			// marked handled here.
			if (e.KeyCode == Keys.Left && (e.Modifiers & Keys.Control) == Keys.Control) {
				Navigation.NavigateSheet(sender, e, -1);
				return;
			}

			if (e.KeyCode == Keys.Right && (e.Modifiers & Keys.Control) == Keys.Control) {
				Navigation.NavigateSheet(sender, e, 1);
				return;
			}

			// This check runs before the switch, so Space on a special cell clicks it and never
			// reaches the highlight toggle in the Space case.
			if (e.KeyCode == Keys.Space && SpecialCells.IsSpecialCell(workbookView.ActiveCell)) {
				SpecialCells.Click(workbookView.ActiveCell);
				e.Handled = true;
				e.SuppressKeyPress = true;
				return;
			}

			switch (e.KeyCode) {
				// Home and End are consumed even when FindTargetRange returns null, so the grid's
				// own Home/End handling never runs.
				case Keys.Home: {
						IRange cell = FindTargetRange();

						if (cell != null) {
							cell.Cells[0, 0].Select();
						}

						e.Handled = true;
						e.SuppressKeyPress = true;
						return;
					}

				case Keys.End: {
						IRange cell = FindTargetRange();

						if (cell != null) {
							cell.EndDown.Select();
						}

						e.Handled = true;
						e.SuppressKeyPress = true;
						return;
					}

				// Insert clears the active row while keeping the table's row count. With a table
				// in rows 10–14 and the active row 12: row 14 is deleted, a row is inserted at 13,
				// row 12 is copied into it, and row 12 is cleared. On the last table row only the
				// clear happens.
				case Keys.Insert: {
						IRange cell = FindTargetRange();

						if (cell != null) {
							// The sheet must be unprotected for row insert and delete; the finally
							// block re-protects it even if an edit throws.
							workbookView.ActiveWorksheet.Unprotect(null);
							workbookView.BeginUpdate();
							try {
								if (workbookView.ActiveCell.Row < cell.Cells[cell.RowCount - 1, 0].Row) {
									cell.Cells[cell.RowCount - 1, 0].EntireRow.Delete();
									workbookView.ActiveCell.Offset(1, 0).EntireRow.Insert();
									workbookView.ActiveCell.EntireRow.Copy(workbookView.ActiveCell.Offset(1, 0).EntireRow);
								}

								workbookView.ActiveCell.EntireRow.ClearContents();
							} finally {
								workbookView.EndUpdate();
								workbookView.ActiveWorksheet.Protect(null);
							}

							e.Handled = true;
							e.SuppressKeyPress = true;
							return;
						}

						// With no target range the key is left unhandled, so the grid's default
						// Insert behaviour applies.
						break;
					}

				// Delete inserts a row at the table's last row before deleting the active row, so
				// the region keeps the same number of rows.
				case Keys.Delete: {
						IRange cell = FindTargetRange();

						if (cell != null) {
							workbookView.ActiveWorksheet.Unprotect(null);
							workbookView.BeginUpdate();
							try {
								cell.Cells[cell.RowCount - 1, 0].EntireRow.Insert();
								workbookView.ActiveWorksheet.Unprotect(null);
								workbookView.ActiveCell.EntireRow.Delete();
								// If the active cell now sits on the table's last row, that row is
								// cleared instead of keeping the shifted contents.
								if (workbookView.ActiveCell.Row == cell.Cells[cell.RowCount - 1, 0].Row) {
									workbookView.ActiveCell.EntireRow.ClearContents();
								}
							} finally {
								workbookView.EndUpdate();
								workbookView.ActiveWorksheet.Protect(null);
							}

							e.Handled = true;
							e.SuppressKeyPress = true;
							return;
						}

						break;
					}

				// Space toggles a highlight on a table row. Empty rows and cells outside a table
				// are ignored, and in that case the key is not marked handled.
				case Keys.Space: {
						IRange tableMetrics = FindTargetRange();
						if (tableMetrics == null) {
							return;
						}
						IRange activeRow = workbookView.ActiveCell;
						int rowOffsetInTable = activeRow.Row - tableMetrics.Row;
						int colOffsetInTable = activeRow.Column - tableMetrics.Column;
						IRange table = GetUnlockedRowRange(tableMetrics, rowOffsetInTable);
						if (table == null || !HasAnyValue(table)) {
							return;
						}

						try {
							workbookView.BeginUpdate();
							// On the Tables.eRange sheet the whole unlocked row is coloured. In
							// the first table column, the row from its second cell onward is
							// coloured. Elsewhere only the active cell is coloured.
							IRange itemToColor =
								workbookView.ActiveWorksheet.Name == Tables.eRange ? table
								: colOffsetInTable == 0 ? table.Cells[0, 1, 0, table.ColumnCount - 1]
								: activeRow;

							// Set the color to the other value if it's already set to it
							if (AllCellsHaveColor(itemToColor, SpreadsheetGear.Colors.Yellow)) {
								// Only an all-yellow target turns light green; mixed or uncoloured
								// cells become yellow.
								ApplyCellColor(itemToColor, SpreadsheetGear.Colors.LightGreen);
							} else {
								ApplyCellColor(itemToColor, SpreadsheetGear.Colors.Yellow);
							}
						} finally {
							workbookView.EndUpdate();
						}

						// The sheet action runs after EndUpdate, so it sees the new colours.
						ExecuteSheetAction(modelInfo.Object, true);

						e.Handled = true;
						e.SuppressKeyPress = true;
						return;
					}
			}
		}

		/// <summary>
		/// Handles the KeyPress event of the workbookView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.KeyPressEventArgs"/> instance containing the event data.</param>
		private void HandleKeyPress(object sender, KeyPressEventArgs e) {
			// Every space is swallowed so it is never typed into a cell. A list-box cell advances
			// to the value returned by CycleListBox, which is written through UndoValue.
			if (e.KeyChar == ' ') {
				e.Handled = true;

				IRange cell = workbookView.ActiveCell;

				if (SpecialCells.IsListBox(cell)) {
					cell.UndoValue(workbookView, SpecialCells.CycleListBox(cell));
				}
			}
		}

		/// <summary>
		/// Handles the CellBeginEdit event of the workbookView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SpreadsheetGear.Windows.Forms.CellBeginEditEventArgs"/> instance containing the event data.</param>
		private void HandleCellBeginEdit(object sender, CellBeginEditEventArgs e) {
			// The report cell is identified by its defined name. It keeps normal in-cell editing.
			IRange cell = workbookView.ActiveCell;
			// Is this the report cell?

			bool isReportCell = cell.Name != null && cell.Name.Name == NamedRanges.theExhibitReportCell;

			if (virtualKeyboard != null) {
				// The keyboard appears for every edit start. It is told whether the edit began
				// with F2.
				virtualKeyboard.ShowKeyboard(workbookView, e.Reason == CellBeginEditReason.F2);
			}

			if (isReportCell) {
				return;
			}

			if (SpecialCells.IsListBox(cell)) {
				// List-box cells cancel in-cell editing and open AutoListBox, which receives the
				// entry typed so far.
				e.Cancel = true;
				SpecialCells.AutoListBox(workbookView, cell, e.Entry);
			}
		}

		/// <summary>
		/// Handles the MouseClick event of the workbookView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
		private void HandleMouseClick(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				// Only left clicks on cells with a value are handled. Special cells take priority
				// over named-cell actions.
				IRange activeCell = workbookView.LocationToRange(e.Location);

				if (activeCell != null && activeCell.Value != null) {
					if (SpecialCells.IsSpecialCell(activeCell)) {
						SpecialCells.Click(activeCell);
						return;
					}

					if (activeCell.Name != null) {
						if (activeCell.Name.Name == NamedRanges.theVbaRecordDefinition) {
							// Looks for "<type name>.cs" of the current model object, searching
							// recursively under the startup folder's gen\i\lang\csharp. The file
							// is opened in the editor only when exactly one match exists.
							string className = string.Format("{0}.cs", modelInfo.Object.GetType().Name);
							string[] files = Directory.GetFiles(Application.StartupPath + @"\gen\i\lang\csharp", className, SearchOption.AllDirectories);

							if (files.Length == 1) {
								className = files[0];
								reportEditor.Document.LoadFile(className);
								reportEditor.Document.Modified = false;
								// The project path is the source path with its extension swapped,
								// so ...\Foo.cs becomes ...\Foo.edproj.
								documentPath = Path.ChangeExtension(className, "edproj");
								UpdateTabStates();
								mainTabs.SelectedTab = editorTab;
							}
						} else if (activeCell.Name.Name == NamedRanges.theShapeClick || activeCell.Name.Name == NamedRanges.theShapeHover) {
							// Shape click or hover cells run the sheet action, rebuild the model,
							// refill the sheet, then send Tab to move the selection off the cell.
							ExecuteSheetAction(modelInfo.Object, true);
							RefreshObject(modelInfo.Object);
							BindObjectToSheet(modelInfo.Object);
							System.Windows.Forms.SendKeys.Send("{TAB}");
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles the RangeChanged event of the workbookView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SpreadsheetGear.Windows.Forms.RangeChangedEventArgs"/> instance containing the event data.</param>
		private void HandleRangeChanged(object sender, RangeChangedEventArgs e) {
			if (lastPath != null) {
				// When lastPath is set, it is applied as the number format of every changed range.
				e.Range.NumberFormat = lastPath;
			}

			// A range without validation always counts as valid. With validation, it must have a
			// true Validation.Value or an input title equal to the cell-validation resource.
			bool isValidatable = true;

			if (e.Range.HasValidation) {
				isValidatable = e.Range.Validation.Value || e.Range.Validation.InputTitle == MfrEditObjLib.Resources.theResources.theCellValidation;
			}

			if (isValidatable) {
				try {
					ShowValidationStatus(null);
					// Only the changed range's top-left cell drives the update. Any exception is
					// swallowed so a failed update does not escape the event.
					UpdateForRange(e.Range.Cells[0, 0]);
				} catch {
					/*swallow*/
				}
			} else {
				// Invalid input shows its status and skips the model update entirely.
				ShowValidationStatus(e.Range);
				return;
			}
		}

		/// <summary>
		/// Selects the entry cell of the active worksheet.
		/// </summary>
		private void NavigateToSheetTarget() {
			IWorksheet sheet = workbookView.ActiveWorksheet;
			// Focuses the view first, then selects a fixed entry cell per sheet. Sheets not listed
			// keep their selection.
			workbookView.Select();

			switch (sheet.Name) {
				case NamedRanges.theVbaApplications: {
						sheet.Range[NamedRanges.theApplication].Select();
						break;
					}

				case NamedRanges.theVbaRecords: {
						sheet.Range[NamedRanges.theRecords].Cells[0, 0].Select();
						break;
					}

				case NamedRanges.theVbaExhibits: {
						// Cells are zero-based, so this is the fifth row, sixth column of the
						// theExhibits range.
						sheet.Range[NamedRanges.theExhibits].Cells[4, 5].Select();
						break;
					}

				case NamedRanges.theVbaExhibitData: {
						// Most targets are the cell one column to the right of a named label
						// range.
						sheet.Range[Tables.eRange].Offset(0, 1).Select();
						break;
					}

				case NamedRanges.theVbaExhibitDisplay: {
						sheet.Range[NamedRanges.theExhibitControl].Offset(0, 1).Select();
						break;
					}

				case NamedRanges.theVbaExhibitResults: {
						sheet.Range[NamedRanges.theJumpCode].Offset(0, 1).Select();
						break;
					}

				case NamedRanges.theVbaDynamicComponents: {
						sheet.Range[NamedRanges.theSlider].Offset(0, 1).Select();
						break;
					}

				case NamedRanges.theVbaControls: {
						sheet.Range[NamedRanges.theControls].Offset(0, 1).Select();
						break;
					}

				case NamedRanges.theVbaEvents: {
						sheet.Range[NamedRanges.theEvents].Select();
						break;
					}

				case NamedRanges.theVbaCodeConversion: {
						sheet.Range[NamedRanges.theCodeDefinition].Select();
						break;
					}

				case "Periods": {
						sheet.Range[NamedRanges.theExhibit].Select();
						break;
					}
			}
		}

		/// <summary>
		/// Rebuilds the field list of the active worksheet.
		/// </summary>
		private void RebuildFieldList() {
			IWorksheet sheet = workbookView.ActiveWorksheet;

			// Stores the standard fields.
			switch (sheet.Name) {
				case NamedRanges.theVbaApplications: {
						// Applications builds the list with false; every other sheet passes true.
						fieldList = Navigation.BuildFieldList(sheet.UsedRange, false);
						break;
					}

				default: {
						fieldList = Navigation.BuildFieldList(sheet.UsedRange, true);

						if (sheet.Name == NamedRanges.theVbaExhibits) {
							// On Exhibits, the first N cells of the theRecords column are dropped
							// from the list, where N is the row count of the Tables.eErrorMessage
							// range.
							for (int item = 0; item < sheet.Range[Tables.eErrorMessage].RowCount; item++) {
								IRange cell = sheet.Range[NamedRanges.theRecords].Cells[item, 0];
								fieldList.Remove(cell);
							}
						}

						break;
					}
			}
		}

		/// <summary>
		/// Clears ProtectContents only for the checkbox write, then restores whatever protection
		/// state the sheet had.
		/// </summary>
		private void SetCheckBoxValue(string sheet, string viewRange, bool visible) {
			IWorksheet workSheet = workbookView.ActiveWorkbook.Worksheets[sheet];
			IRange range = workSheet.Range[viewRange];
			bool lockSheet = workSheet.ProtectContents;
			workSheet.ProtectContents = false;
			SpecialCells.SetCheckBox(visible, range);
			workSheet.ProtectContents = lockSheet;
		}

		/// <summary>
		/// Resets the Exhibits checkboxes inside one update batch. Only theCheckAllValueFirst and
		/// theCheckAllWorkFirst end up checked.
		/// </summary>
		private void ResetCheckBoxes() {
			workbookView.BeginUpdate();
			try {
				SetCheckBoxValue(NamedRanges.theVbaExhibits, NamedRanges.theCheckAllActivities, false);
				SetCheckBoxValue(NamedRanges.theVbaExhibits, NamedRanges.theCheckAllActivitiesVBA, false);
				SetCheckBoxValue(NamedRanges.theVbaExhibits, NamedRanges.theCheckAllPeriods, false);
				SetCheckBoxValue(NamedRanges.theVbaExhibits, NamedRanges.theCheckAllPeriodsVBA, false);
				SetCheckBoxValue(NamedRanges.theVbaExhibits, NamedRanges.theCheckAllValue, false);
				SetCheckBoxValue(NamedRanges.theVbaExhibits, NamedRanges.theCheckAllValueFirst, true);
				SetCheckBoxValue(NamedRanges.theVbaExhibits, NamedRanges.theCheckAllWorkFirst, true);
				SetCheckBoxValue(NamedRanges.theVbaExhibits, NamedRanges.theCheckAllValueVBA, false);
				SetCheckBoxValue(NamedRanges.theVbaExhibits, NamedRanges.theCheckAllWork, false);
				SetCheckBoxValue(NamedRanges.theVbaExhibits, NamedRanges.theCheckAllWorkVBA, false);
			} finally {
				workbookView.EndUpdate();
			}
		}

		/// <summary>
		/// Updates the model and the sheets after a cell has changed.
		/// </summary>
		/// <param name="range">The range.</param>
		private void UpdateForRange(IRange range) {
			// Without a model object nothing is updated, including the $GO link styling below.
			if (modelInfo.Object == null) {
				return;
			}

			string sheetName = workbookView.ActiveSheet.Name;

			// There are three paths. Cells whose validation error title is the cell-validation
			// resource run the sheet action with false, then rebind. Names ending in $VAL or $RPT
			// only rebind. All other cells run the sheet action with true.
			if (range.HasValidation && range.Validation.ErrorTitle == MfrEditObjLib.Resources.theResources.theCellValidation) {
				ExecuteSheetAction(modelInfo.Object, false);
				BindObjectToSheet(modelInfo.Object);
			} else if (range.Name != null && (range.Name.Name.EndsWith("$VAL") || range.Name.Name.EndsWith("$RPT"))) {
				BindObjectToSheet(modelInfo.Object);
			} else {
				ExecuteSheetAction(modelInfo.Object, true);
				// On these three sheets a change rebuilds the whole work model. On other sheets
				// the name suffix selects a narrower update, and unnamed cells get none.
				if ((sheetName == "Applications") || (sheetName == "Records") || (sheetName == "Periods")) {
					RefreshObject(modelInfo.Object);
					BindObjectToSheet(modelInfo.Object);
				} else if (range.Name != null) {
					if (sheetName == "Exhibits" && range.Name.Name.EndsWith("$MAN")) {
						ApplyDesktopColorSetting();
					} else if (sheetName == "Exhibits" && (range.Name.Name.EndsWith("$VAR") || range.Name.Name.EndsWith("$PER"))) {
						ApplyAxisScaleSettings();
					} else if (sheetName == "Pages" && range.Name.Name.EndsWith("$PAG")) {
						ApplyPickedColorToShape();
					} else if (sheetName == "Controls" && range.Name.Name.EndsWith("$CON")) {
						UpdateSubstanceMolWeights();
					} else if (sheetName == "Code Processing" && range.Name.Name.EndsWith("$CODE")) {
						UpdateSubstanceFromSheet();
					}
				}
			}

			// $GO cells restyle every outgoing link of the diagram's active item. That item must
			// be a DiagramNode or the cast throws.
			if (range.Name != null && range.Name.Name.EndsWith("$GO")) {
				DiagramNode thisNode = (DiagramNode)diagram.ActiveItem;
				foreach (DiagramLink outLink in thisNode.OutgoingLinks) {
					ApplyLinkDirectionStyle(outLink);
					ApplyLinkStyle(outLink);
				}
			}
		}

		/// <summary>
		/// Rebuilds the work model and updates the sheet visibility.
		/// </summary>
		/// <param name="o">The object.</param>
		private void RefreshObject(ModLib.TObject o) {
			// A null object is ignored. Otherwise the work model is rebuilt before sheet
			// visibility is recomputed.
			if (o == null) {
				return;
			}

			BuildWorkModel();
			UpdateSheetVisibility(o);
		}

		/// <summary>
		/// Shows or hides the parameter worksheet.
		/// </summary>
		/// <param name="o">The object.</param>
		private void UpdateSheetVisibility(TObject o) {
			if (o == null) {
				return;
			}

			// hide Parameter worksheet if no Externals
			int count = o.Externals.Values.Count(HasNoExtSymbol);

			if (count > 0) {
				workbookView.ActiveWorkbook.Worksheets[NamedRanges.theVbaModelParameters].Visible = SheetVisibility.Visible;
			} else {
				// Hiding a sheet can change which sheet is active, so the active sheet is saved
				// and restored. Nothing happens if the sheet is already hidden.
				if (workbookView.ActiveWorkbook.Worksheets[NamedRanges.theVbaModelParameters].Visible != SheetVisibility.Hidden) {
					IWorksheet sheet = workbookView.ActiveWorksheet;

					workbookView.ActiveWorkbook.Worksheets[NamedRanges.theVbaModelParameters].Visible = SheetVisibility.Hidden;
					workbookView.ActiveWorksheet = sheet;
				}
			}
		}

		/// <summary>
		/// Fills the sheet that belongs to the active worksheet.
		/// </summary>
		private void ApplySheetSpecificActions() {
			// Only the Events, Code Conversion and "Periods" sheets are filled here, and those
			// fills take no model object.
			workbookView.BeginUpdate();
			try {
				switch (workbookView.ActiveSheet.Name) {
					case NamedRanges.theVbaEvents: {
							FillSimulationSheet();
							break;
						}

					case NamedRanges.theVbaCodeConversion: {
							FillFitSheet();
							break;
						}

					case "Periods": {
							FillOptionsSheet();
							break;
						}
				}
			} finally {
				workbookView.EndUpdate();
			}
		}

		/// <summary>
		/// Binds the object to the active worksheet.
		/// </summary>
		/// <param name="o">The object.</param>
		private void BindObjectToSheet(TObject o) {
			// The object becomes the current model before any fill, so later handlers use it.
			modelInfo.Object = o;

			workbookView.BeginUpdate();
			try {
				// Any in-progress cell edit is cancelled before the fill overwrites cells.
				workbookView.CancelEdit();
				string sheetName = workbookView.ActiveSheet.Name;

				switch (sheetName) {
					case NamedRanges.theVbaApplications: {
							FillObjectSheet(o);
							break;
						}

					case NamedRanges.theVbaRecords: {
							FillObservationsSheet(o);
							break;
						}

					case NamedRanges.theVbaExhibits: {
							FillCorrelationSheet(o);
							break;
						}

					case NamedRanges.theVbaExhibitData: {
							FillVariableSheet(o);
							break;
						}

					case NamedRanges.theVbaExhibitDisplay: {
							FillParameterSheet(o);
							break;
						}

					case NamedRanges.theVbaExhibitResults: {
							FillConstantSheet(o);
							break;
						}

					case NamedRanges.theVbaDynamicComponents: {
							WriteConstantOptions(o);
							break;
						}

					case NamedRanges.theVbaControls: {
							WriteSymbolList(o);
							break;
						}

					case NamedRanges.theVbaEvents: {
							FillSimulationSheet();
							break;
						}

					case NamedRanges.theVbaCodeConversion: {
							FillFitSheet();
							break;
						}

					case "Periods": {
							FillOptionsSheet();
							break;
						}
				}
			} finally {
				// Runs in finally, so the field list is rebuilt from the used range even if a fill
				// throws, and before updates resume.
				RebuildFieldList();
				workbookView.EndUpdate();
			}
		}
	}
}

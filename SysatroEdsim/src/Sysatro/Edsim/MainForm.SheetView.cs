using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using SpreadsheetGear;
using static SpreadsheetGear.Commands.CommandRange;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Edsim.PluLib;

namespace Sysatro.Edsim
{
  /// <summary>
  /// Edsim main form with spreadsheet and control panel.
  /// </summary>
	public partial class MainForm : Form
	{
    #region Common ==================================================================================

    /// <summary>
    /// Initializes the workbook view.
    /// </summary>
    private void InitializeWorkbook()
    {
      // Create command manager for spreadsheet.
      commandManager = new EdsimCommandManager(workbookView.ActiveWorkbookSet);

      // Add context menu for spreadsheet.
      BuildContextMenu();

      // Make backgroud updates fast but don't automatically recalc.
      workbookView.BackgroundCalculation = false;
      // Both views have background calculation turned off.
      chartWorkbookView.BackgroundCalculation = false;

      // Add unit function to workbook set.
      workbookView.ActiveWorkbookSet.Add(GetUnit.Singleton(modelInfo));

      // Capture sizes.
      diagramSplit.Panel2Collapsed = true;
      // Tag keeps the width right of the splitter, not the splitter distance, so the panel can be
      // restored at the same size after a resize. For example, width 1000 with splitter at 700
      // stores 300.
      diagramSplit.Tag = diagramSplit.Width - diagramSplit.SplitterDistance;

      // Update panel button.
      UpdateToggleButton(diagramSplit, backButton);
      // The column scroll bar covers columns 0 to 22; the selection handler clamps to this
      // maximum.
      columnScrollBar.Maximum = 22;

      // Set check boxes.
      ConfigureCheckBoxes();

      // Clear sheets.
      ClearAllSheets();
    }

    /// <summary>
    /// Adds a context menu for spreadsheet.
    /// </summary>
    private void BuildContextMenu()
    {
			contextMenu = new ContextMenuStrip();
      contextMenu.Items.Add("Cut", null, new EventHandler(OnCut));
      contextMenu.Items.Add("Copy", null, new EventHandler(OnCopy));
      contextMenu.Items.Add("Paste", null, new EventHandler(OnPaste));
			contextMenu.Items.Add(new ToolStripSeparator());
      contextMenu.Items.Add("Clear", null, new EventHandler(OnClear));

			workbookView.ContextMenuStrip = contextMenu;
      // The menu items have no images, so the image margin is hidden.
      contextMenu.ShowImageMargin = false;
    }

    /// <summary>
    /// Toggles mini charts.
    /// </summary>
    public void MiniCharts()
    {
      miniChartsButton.Checked = !miniChartsButton.Checked;
      // Unchecking resets the chart nodes; checking redraws the chart images.
      if (!miniChartsButton.Checked) ResetChartNodes(); else RefreshChartImages();
    }

    /// <summary>
    /// Shows control panel.
    /// </summary>
    public void ShowProps()
    {
      ToggleSplitPanel(diagramSplit, backButton, null);
    }

    /// <summary>
    /// Handle cut events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    public virtual void OnCut(object sender, EventArgs e)
    {
      // Copy runs before clear; the other order would put empty cells on the clipboard.
      OnCopy(sender, e);
      OnClear(sender, e);
    }

    /// <summary>
    /// Handle copy events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    public virtual void OnCopy(object sender, EventArgs e)
    {
      Copy copy = new Copy(workbookView.RangeSelection);
      commandManager.Execute(copy);
    }

    /// <summary>
    /// Handle paste events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    public virtual void OnPaste(object sender, EventArgs e)
    {
      // Only values are pasted, so the formats and validation of the target cells stay intact.
      PasteSpecial paste = new PasteSpecial(workbookView.RangeSelection, PasteType.Values, PasteOperation.None, false, false);
      commandManager.Execute(paste);
    }

    /// <summary>
    /// Handle clear contents events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    public virtual void OnClear(object sender, EventArgs e)
    {
      workbookView.RangeSelection.ClearContents();
    }

		#endregion Common
    #region Navigation ==============================================================================

		/// <summary>
		/// Handles tab selecting events.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event data.</param>
		private void OnTabSelecting(object sender, System.Windows.Forms.TabControlCancelEventArgs e)
		{
      if (e.TabPage == modelTab) {
        // Leaving for the model tab is refused when the model cannot be built.
        if (!ModelBuild(true)) {
          e.Cancel = true;
        }
      }
    }

		/// <summary>
		/// Handles tab selected events.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event data.</param>
		private void OnTabSelected(object sender, System.Windows.Forms.TabControlEventArgs e)
		{
      UpdateMenuState(false);

      if (e.TabPage == modelTab) {
        ShowObject(modelInfo.Object);
        if (!diagramSplit.Panel2Collapsed) {
          workbookView.Select();
        }
      } else {
        RefreshSheet(modelInfo.Object, true);
      }
    }

    /// <summary>
    /// Handles show error events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void OnShowError(object sender, ShowErrorEventArgs e)
		{
      // Marking the error as handled stops the view from showing its own error dialog.
      e.Handled = true;
		}

    /// <summary>
    /// Handle scroll events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void OnColumnScroll(object sender, ScrollEventArgs e)
    {
      // This moves the active cell to the scrolled column while staying in the same row.
      workbookView.ActiveCell.Offset(0, e.NewValue - workbookView.ActiveCell.Column).Activate();
    }

    /// <summary>
    /// Handles scroll position change events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void OnScrollPositionChanged(object sender, ScrollPositionChangedEventArgs e)
    {
      if (keyboard != null) keyboard.PositionKeyboard(workbookView);
    }

    /// <summary>
    /// Handles selection change events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void OnRangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
    {
      if (keyboard != null) keyboard.PositionKeyboard(workbookView);

      // Squirrel away current number format.
      currentFilePath = e.RangeSelection.Cells[0, 0].NumberFormat;

      // Update column control.
      columnScrollBar.Value = Math.Min(e.RangeSelection.Column, columnScrollBar.Maximum);
    }

    /// <summary>
    /// Validates range changes.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void OnRangeSelectionChanging(object sender, RangeSelectionChangingEventArgs e)
    {
      // While status text is shown, the cell is reopened for editing and the selection change is
      // refused until the entry is corrected.
      if (HasStatusText()) {

        // Select range 1st.
        workbookView.BeginEdit();
        e.Cancel = true;
      } else {
        Sysatro.Edsim.PluLib.Navigation.ValidateRangeChange(sender, e, fieldList);
      }
    }

    /// <summary>
    /// Handles active tab changing events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void OnActiveTabChanging(object sender, ActiveTabChangingEventArgs e)
    {
      // Sheet switching is blocked the same way while status text is shown.
      if (HasStatusText()) {

        // Select range 1st.
        workbookView.BeginEdit();
        e.Cancel = true;
      } else {

        // Apply pending object changes.
        RefreshSheet(modelInfo.Object, true);
        ApplyObjectChanges(modelInfo.Object);
      }
    }

    /// <summary>
    /// Handles active tab change events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void OnActiveTabChanged(object sender, ActiveTabChangedEventArgs e)
    {
      if (keyboard != null) keyboard.HideKeyboard();
      ShowObject(modelInfo.Object);
      ResetScroll();
      GuiScale(false);
      SelectDefaultCell();
    }

    /// <summary>
    /// Handles worksheet change events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void OnActiveTabChangedReset(object sender, ActiveTabChangedEventArgs e)
    {
      UpdateMenuState(false);
      GuiScale(false);
    }

    /// <summary>
    /// Handles key down events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void OnNavigateSheetKeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Left && (e.Modifiers & Keys.Control) == Keys.Control) {
        Navigation.NavigateSheet(sender, e, -1);
      } else if (e.KeyCode == Keys.Right && (e.Modifiers & Keys.Control) == Keys.Control) {
        Navigation.NavigateSheet(sender, e, +1);
      }
    }

    /// <summary>
    /// Handles key down events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void HandleGridKeyDown(object sender, KeyEventArgs e)
		{
      if (e.KeyCode == Keys.Escape && keyboard != null) keyboard.HideKeyboard();

      if (e.KeyCode == Keys.Left && (e.Modifiers & Keys.Control) == Keys.Control) {
        Navigation.NavigateSheet(sender, e, -1);
      } else if (e.KeyCode == Keys.Right && (e.Modifiers & Keys.Control) == Keys.Control) {
        Navigation.NavigateSheet(sender, e, +1);
      } else if (e.KeyCode == Keys.Space && SpecialCells.IsSpecialCell(workbookView.ActiveCell)) {
        ClickSpecialCell(workbookView.ActiveCell);
        e.Handled = true;
        e.SuppressKeyPress = true;
      } else if (e.KeyCode == Keys.Home) {

        // Capture range.
        IRange range = GetActiveRange();
        if (range != null) {
          // Home jumps to the first cell of the active range rather than the sheet's column A.
          range.Cells[0, 0].Select();
        }

        // Supress effect.
        e.Handled = true;
        e.SuppressKeyPress = true;
      } else if (e.KeyCode == Keys.End) {

        // Capture range.
        IRange range = GetActiveRange();
        if (range != null) {
          // End jumps to the range's EndDown cell instead of the sheet's default target.
          range.EndDown.Select();
        }

        // Supress effect.
        e.Handled = true;
        e.SuppressKeyPress = true;
      } else {
        if (e.KeyCode == Keys.Insert) {

          // Capture range.
          IRange range = GetActiveRange();
          if (range != null) {

            // Assume record field.
            workbookView.ActiveWorksheet.Unprotect(null);
            // Unprotect, begin update, end update and protect are paired in try/finally so the
            // sheet is protected again even when a row operation throws.
            workbookView.BeginUpdate();
            try {
              // Insert new row if there's room. Otherwise just delete bottom row and insert.
              if (workbookView.ActiveCell.Row < range.Cells[range.RowCount - 1, 0].Row) {
                range.Cells[range.RowCount - 1, 0].EntireRow.Delete();
                workbookView.ActiveCell.Offset(1, 0).EntireRow.Insert();
                workbookView.ActiveCell.EntireRow.Copy(workbookView.ActiveCell.Offset(1, 0).EntireRow);
              }
              workbookView.ActiveCell.EntireRow.ClearContents();
            } finally {
              workbookView.EndUpdate();
              workbookView.ActiveWorksheet.Protect(null);
            }

            // Supress effect.
            e.Handled = true;
            e.SuppressKeyPress = true;
            return;
          }
        }
        if (e.KeyCode == Keys.Delete) {

          // Capture range.
          IRange range = GetActiveRange();
          if (range != null) {

            // Record delete row will delete entire records.
            workbookView.ActiveWorksheet.Unprotect(null);
            workbookView.BeginUpdate();
            try {
              // Insert blank row to maintain grid extents.
              // Delete current row. Clear row if at bottom.
              range.Cells[range.RowCount - 1, 0].EntireRow.Insert();
              workbookView.ActiveWorksheet.Unprotect(null);
              workbookView.ActiveCell.EntireRow.Delete();
              if (workbookView.ActiveCell.Row == range.Cells[range.RowCount - 1, 0].Row) {
                workbookView.ActiveCell.EntireRow.ClearContents();
              }
            } finally {
              workbookView.EndUpdate();
              workbookView.ActiveWorksheet.Protect(null);
            }

            // Show result.
            RefreshSheet(modelInfo.Object, true);

            // Supress effect.
            e.Handled = true;
            e.SuppressKeyPress = true;
            return;
          }
          if (SpecialCells.IsListBox(workbookView.ActiveCell)) {
            // On a list-box cell, Delete blanks the value only when the validation allows blanks.
            // Otherwise the key is swallowed and the value stays.
            if (workbookView.ActiveCell.Validation.IgnoreBlank) {
              workbookView.ActiveCell.Value = null;
            }

            // Supress effect.
            e.Handled = true;
            e.SuppressKeyPress = true;
            return;
          }
        }
        if (e.KeyCode == Keys.Space) {

          // Capture range.
          IRange range = GetActiveRange();
          // Without an active range, Space falls through to the grid's default handling.
          if (range == null) return;
          IRange current = workbookView.ActiveCell;
          int row = current.Row - range.Row;
          int col = current.Column - range.Column;
          IRange source = GetUnlockedRowRange(range, row);

          // Ignore if none.
          if (source == null || !HasAnyValue(source)) return;

          // Update highlight color.
          try {
            workbookView.BeginUpdate();
            IRange fill;
            // The Options sheet highlights the whole unlocked part of the row. Elsewhere, a cell
            // outside the first column highlights just that cell, and the first column highlights
            // the row from its second unlocked cell onward.
            if (workbookView.ActiveWorksheet.Name == "Options") {
              fill = source;
            } else {
              fill = col != 0 ? current : source.Cells[0, 1, 0, source.ColumnCount - 1];
            }
            // Space toggles the colour: anything not fully yellow becomes yellow, and a fully
            // yellow fill becomes light green.
            if (!AllCellsMatchColor(fill, Colors.Yellow)) {
              ApplyInteriorColor(fill, Colors.Yellow);
            } else {
              ApplyInteriorColor(fill, Colors.LightGreen);
            }
          } finally {
            workbookView.EndUpdate();
          }
          RefreshSheet(modelInfo.Object, true);
          e.Handled = true;
          e.SuppressKeyPress = true;
        } else if ((e.Modifiers & Keys.Control) == Keys.Control || (e.Modifiers & Keys.Control) == Keys.Alt) {
          e.Handled = true;
          e.SuppressKeyPress = true;
        }
      }
    }

    /// <summary>
    /// Handles key press events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void HandleListBoxKeyPress(object sender, KeyPressEventArgs e)
    {
      // Cycle cell contents.
      if (e.KeyChar == ' ') {
        // Space is consumed even on cells that are not list boxes, so it never reaches the editor
        // from here.
        e.Handled = true;
        IRange cell = workbookView.ActiveCell;
        if (SpecialCells.IsListBox(cell)) {
          // The next list entry is written through UndoValue.
          cell.UndoValue(workbookView, SpecialCells.CycleListBox(cell));
        }
      }
    }

    /// <summary>
    /// Handle begin edit events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void OnCellBeginEdit(object sender, CellBeginEditEventArgs e)
    {
      IRange cell = workbookView.ActiveCell;
      // Script cells still get the on-screen keyboard but skip list-box handling.
      bool isScript = cell.Name != null && cell.Name.Name == "Script";

      // Show on-screen keyboard.
      if (keyboard != null) keyboard.ShowKeyboard(workbookView, e.Reason == CellBeginEditReason.QuickEntry);

      // Ignore script cells.
      if (isScript) return;

      // Open for interactive editing for special cells.
      if (SpecialCells.IsListBox(cell)) {
        // List-box cells are never edited as text. An empty entry clears the cell when blanks are
        // allowed, and any other entry goes to the automatic list-box handling.
        e.Cancel = true;
        if (e.Entry == "" && cell.Validation.IgnoreBlank) {
          cell.Value = null;
        } else {
          SpecialCells.AutoListBox(workbookView, cell, e.Entry);
        }
      }
    }

    /// <summary>
    /// Toggles a check box or picks a colour. The full-names and population-means boxes choose the
    /// rows and values that the sheet shows, so the rows shown are read back with the setting they
    /// were written with, and the sheet is then filled again with the new one.
    /// </summary>
    /// <param name="cell">The cell clicked.</param>
    private void ClickSpecialCell(IRange cell)
    {
      bool view = cell.Worksheet.Range["add_sub_names"]?.Intersect(cell) != null
        || cell.Worksheet.Range["add_pop_values"]?.Intersect(cell) != null;
      if (view) RefreshSheet(modelInfo.Object, true);
      SpecialCells.Click(cell);
      if (view) ShowObject(modelInfo.Object);
    }

    /// <summary>
    /// Handles mouse click events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void HandleCellClick(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left) {
        IRange cell = workbookView.LocationToRange(e.Location);
        // Clicks on empty cells are ignored, even on named cells.
        if (cell != null && cell.Value != null) {
          if (SpecialCells.IsSpecialCell(cell)) {
            ClickSpecialCell(cell);
          } else if (cell.Name != null) {
            if (cell.Name.Name == "EmbedLocation") {

              // Load model script.
              string path = modelInfo.Object.GetType().Name + ".cs";
              // The script is looked up by the model object's type name in every folder under
              // Scripts. It is loaded only when exactly one file matches; no match or several
              // matches do nothing.
              string[] paths = Directory.GetFiles(Application.StartupPath + @"\Scripts", path, SearchOption.AllDirectories);
              if (paths.Length == 1) {

                // Load file to editor and switch to that tab.
                path = paths[0];
                SecondSyntaxEditor.Document.LoadFile(path);
                // A freshly loaded file is marked unmodified so it is not reported as having
                // unsaved changes.
                SecondSyntaxEditor.Document.Modified = false;
                iObjectMacroPath = Path.ChangeExtension(path, ".cs");
                UpdateTabStates();
                mainTabs.SelectedTab = documentTab;
              }
            } else if (cell.Name.Name == "Solve" || cell.Name.Name == "SensLocation") {

              // Apply object changes.
              RefreshSheet(modelInfo.Object, true);
              ApplyObjectChanges(modelInfo.Object);
              ShowObject(modelInfo.Object);
              // Escape is sent to the focused control after the changes are applied and the sheet
              // is redrawn.
              SendKeys.Send("{ESC}");
            }
          }
        }
      }
    }

    /// <summary>
    /// Handles range changed events.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    private void OnRangeChanged(object sender, RangeChangedEventArgs e)
		{
      // Restore number format.
      if (currentFilePath != null) e.Range.NumberFormat = currentFilePath;

      // Only handle validated changes right away.
      bool isValidated = true;
      // Ranges without validation count as validated. With validation, the change is handled at
      // once only when the validation value holds or the input title is "Record". Other changes
      // only update the status display.
      if (e.Range.HasValidation) isValidated = e.Range.Validation.Value || e.Range.Validation.InputTitle == "Record";
      if (isValidated)
      {
        // Handle change.
        try {
          ShowValidationStatus(null);
          // Any exception from the change handler is swallowed, so a bad entry does not stop the
          // view.
          OnRangeChanged(e.Range.Cells[0, 0]);
        } catch {
        }
      }
      else
      {
        // Show status for the changed range.
        ShowValidationStatus(e.Range);
      }
		}

    /// <summary>
    /// Selects the default cell of the active sheet.
    /// </summary>
    private void SelectDefaultCell()
    {
      IWorksheet worksheet = workbookView.ActiveWorksheet;
      workbookView.Select();
      switch (worksheet.Name) {
        case "Options": worksheet.Range["U2"].Select(); break;
        case "Opt.UI": worksheet.Range["P1:T1"].Cells[0, 0].Select(); break;
        case "Opt.Windows": worksheet.Range["J2"].Cells[4, 5].Select(); break;
        case "Cells": worksheet.Range["J2"].Offset(0, 1).Select(); break;
        case "Formatting": worksheet.Range["J2"].Offset(0, 1).Select(); break;
        case "Margins": worksheet.Range["J2"].Offset(0, 1).Select(); break;
        case "Printing": worksheet.Range["J2"].Offset(0, 1).Select(); break;
        case "Saving": worksheet.Range["J2"].Offset(0, 1).Select(); break;
        case "Vectors": worksheet.Range["J1"].Select(); break;
        case "Coding": worksheet.Range["L1"].Select(); break;
        case "Objects": worksheet.Range["O1"].Select(); break;
      }
    }

		#endregion Navigation
    #region Range ===================================================================================

    /// <summary>
    /// Sets a check box on a sheet.
    /// </summary>
    /// <param name="name">Sheet name.</param>
    /// <param name="address">Cell address.</param>
    /// <param name="check">Checked state.</param>
    private void SetCheckBoxState(string name, string address, bool check)
    {
      IWorksheet worksheet = workbookView.ActiveWorkbook.Worksheets[name];
      IRange cell = worksheet.Range[address];
      // The sheet's content protection is lifted only while the check box is set, then restored to
      // whatever it was before.
      bool prot = worksheet.ProtectContents;
      worksheet.ProtectContents = false;
      SpecialCells.SetCheckBox(check, cell);
      worksheet.ProtectContents = prot;
    }

		/// <summary>
		/// Sets default check box states.
		/// </summary>
		private void ConfigureCheckBoxes()
		{
			// All check boxes are set inside one update so the view redraws once.
			workbookView.BeginUpdate();
			try {
        SetCheckBoxState("Cells", "ShowHeaders", false);
        SetCheckBoxState("Formatting", "ShowHeaders", false);
        SetCheckBoxState("Margins", "ShowHeaders", false);
        SetCheckBoxState("Printing", "ShowHeaders", false);
        SetCheckBoxState("Saving", "ShowHeaders", false);
        SetCheckBoxState("Opt.UI", "ShowHeaders", true);
        SetCheckBoxState("Opt.Windows", "ShowHeaders", false);
        SetCheckBoxState("Cells", "ShowGridlines", true);
        SetCheckBoxState("Formatting", "ShowGridlines", true);
        SetCheckBoxState("Opt.Windows", "ShowGridlines", true);
      } finally {
				workbookView.EndUpdate();
			}
    }

		#endregion Range
    #region GUI =====================================================================================

    /// <summary>
    /// Rebuilds field list of the active sheet.
    /// </summary>
    private void RebuildFieldList()
    {
      IWorksheet worksheet = workbookView.ActiveWorksheet;
      if (worksheet.Name == "Opt.UI") {
        // The Opt.UI field list is built with the flag off; every other sheet builds it with the
        // flag on.
        fieldList = Sysatro.Edsim.PluLib.Navigation.BuildFieldList(worksheet.UsedRange, false);
      } else {
        fieldList = Sysatro.Edsim.PluLib.Navigation.BuildFieldList(worksheet.UsedRange, true);
        if (worksheet.Name == "Options") {
          // Remove key fields.
          for (int i = 0; i < worksheet.Range["Options"].RowCount; i++) {
            IRange cell = worksheet.Range["Options"].Cells[i, 0];
            fieldList.Remove(cell);
          }
        }
      }
    }

		#endregion GUI
	}
}

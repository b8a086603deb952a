/*
 * Routes the workbook view's events for the MwPharm plug-in to per-sheet handlers, choosing the
 * handler by the active sheet's trimmed name. OnInit binds the worksheet fields and runs each
 * sheet's Init method. It then protects the user-facing sheets, very-hides the helper sheets and
 * keeps the view invisible until OnUpdate first shows it. OnEnter and OnExit call Eds2Mwp and
 * Mwp2Eds, and OnUpdate calls Mwp2Eds before a sheet's Update method unless it is given a null
 * argument. The keyboard and edit handlers add shortcuts, mostly for the History sheet's data
 * block: dose and status insertion, row insert, delete, cut and copy, style toggling, and quick
 * date and time entry, with sheets unprotected around these edits and reprotected in finally
 * blocks.
 */
using System;
using System.Globalization;
using System.Linq;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Dialogs;
using System.Windows.Forms;

namespace Sysatro.Edsim.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        /// <summary>
        /// Runs once to prepare the workbook. All worksheet fields are assigned before any Init
        /// method runs, and protection is applied only after the Init calls and
        /// StandardPatient(false), so their writes happen on unprotected sheets.
        /// </summary>
        public override void OnInit(PlugEventArgs e)
        {
            WriteAbout();

            wbPlugin = view.ActiveWorkbook;
            wsLogin = wbPlugin.Worksheets["Login"];
            wsPatient = wbPlugin.Worksheets["Patient"];
            wsStatus = wbPlugin.Worksheets["Status"];
            wsCase = wbPlugin.Worksheets["Case"];
            // The History sheet is looked up as "History " with a trailing space. The dispatchers
            // below trim the active sheet's name before matching, and UpdateWindow matches this
            // exact spelling.
            wsHistory = wbPlugin.Worksheets["History "];
            wsSimulation = wbPlugin.Worksheets["Simulation"];
            wsFitting = wbPlugin.Worksheets["Fitting"];
            wsDosing = wbPlugin.Worksheets["Dosing"];
            wsUsers = wbPlugin.Worksheets["Users"];
            wsSettings = wbPlugin.Worksheets["Settings"];
            wsHelp = wbPlugin.Worksheets["Help"];
            wsAbout = wbPlugin.Worksheets["About"];
            wsBar = wbPlugin.Worksheets["Bar"];
            wsLine = wbPlugin.Worksheets["Line"];
            wsError = wbPlugin.Worksheets["Error"];
            wsSim = wbPlugin.Worksheets["Sim"];
            wsFit = wbPlugin.Worksheets["Fit"];
            wsObservations = wbPlugin.Worksheets["Observations"];
            wsSymbols = wbPlugin.Worksheets["Symbols"];
            wsDebug = wbPlugin.Worksheets["Debug"];
            wsTmp = wbPlugin.Worksheets["Tmp"];

            // The Init methods run in a fixed sequence, ending with ErrorInit, and precede
            // StandardPatient(false).
            LoginInit();
            PatientInit();
            StatusInit();
            CaseInit();
            HistoryInit();
            SimulationInit();
            FittingInit();
            DosingInit();
            UsersInit();
            SettingsInit();
            HelpInit();
            AboutInit();
            ErrorInit();

            StandardPatient(false);

            // Only the user-facing sheets are protected, with an empty password; Error and the
            // helper sheets stay unprotected. Handlers that edit these sheets later unprotect and
            // reprotect them around each change.
            wsLogin.Protect("");
            wsPatient.Protect("");
            wsStatus.Protect("");
            wsCase.Protect("");
            wsHistory.Protect("");
            wsSimulation.Protect("");
            wsFitting.Protect("");
            wsDosing.Protect("");
            wsUsers.Protect("");
            wsSettings.Protect("");
            wsHelp.Protect("");
            wsAbout.Protect("");

            // VeryHidden keeps the helper sheets out of the tabs and out of the normal unhide
            // list. The Error sheet is not included because OnUpdate switches it between Hidden
            // and Visible.
            wsBar.Visible = SpreadsheetGear.SheetVisibility.VeryHidden;
            wsLine.Visible = SpreadsheetGear.SheetVisibility.VeryHidden;
            wsSim.Visible = SpreadsheetGear.SheetVisibility.VeryHidden;
            wsFit.Visible = SpreadsheetGear.SheetVisibility.VeryHidden;
            wsObservations.Visible = SpreadsheetGear.SheetVisibility.VeryHidden;
            wsSymbols.Visible = SpreadsheetGear.SheetVisibility.VeryHidden;
            wsDebug.Visible = SpreadsheetGear.SheetVisibility.VeryHidden;
            wsTmp.Visible = SpreadsheetGear.SheetVisibility.VeryHidden;

            DeleteInitialCurve();

            // Login is the sheet selected when the view first appears.
            wsLogin.Select();

            // The view stays invisible until OnUpdate runs, which finds it hidden, makes it
            // visible and selects it.
            view.Visible = false;

        }

        /// <summary>
        /// OnUpdate is called with null, so the refresh of the active sheet does not call Mwp2Eds
        /// straight after Eds2Mwp.
        /// </summary>
        public override void OnEnter(PlugEventArgs e)
        {
            Eds2Mwp();
            OnUpdate(null);
        }

        public override void OnExit(PlugEventArgs e)
        {
            Mwp2Eds();
        }

        /// <summary>
        /// Refreshes the active sheet. A non-null argument first calls Mwp2Eds, then the button
        /// visibility is re-evaluated and the sheet's Update method runs; a false result brings up
        /// the Error sheet.
        /// </summary>
        public override void OnUpdate(PlugEventArgs e)
        {

            ISheet ws = view.ActiveSheet;

            var ok = true;

            if (e != null) Mwp2Eds();

            // for positioning the buttons
            OnMouseMove(null, null);

            // Sheets without a case, such as the chart and helper sheets, leave ok true, which
            // hides the Error sheet.
            switch (ws.Name.Trim())
            {
                case "Login":
                    ok = LoginUpdate();
                    break;
                case "Patient":
                    ok = PatientUpdate();
                    break;
                case "Status":
                    ok = StatusUpdate();
                    break;
                case "Case":
                    ok = CaseUpdate();
                    break;
                case "History":
                    ok = HistoryUpdate();
                    break;
                case "Simulation":
                    ok = SimulationUpdate();
                    break;
                case "Fitting":
                    ok = FittingUpdate();
                    break;
                case "Dosing":
                    ok = DosingUpdate();
                    break;
                case "Users":
                    ok = UsersUpdate();
                    break;
                case "Settings":
                    ok = SettingsUpdate();
                    break;
                case "Help":
                    ok = HelpUpdate();
                    break;
                case "About":
                    ok = AboutUpdate();
                    break;
                case "Error":
                    ok = ErrorUpdate();
                    break;
            }

            if (ok)
            {
                // Hidden rather than VeryHidden, so the Error sheet can be made Visible again on
                // the next failed update.
                wsError.Visible = SpreadsheetGear.SheetVisibility.Hidden;
            }
            else
            {
                // The Error sheet shows pman.LastStatus and is selected in place of the sheet
                // whose update failed.
                txtError.Value = pman.LastStatus;
                wsError.Visible = SpreadsheetGear.SheetVisibility.Visible;
                wsError.Select();
            }

            if (!view.Visible)
            {
                view.Visible = true;
                view.Select();
            }
        }

        /// <summary>
        /// Dispatches a clicked shape to the active sheet's Action method, and Simulation also
        /// receives the event arguments. Help and Error have no case, so shapes there do nothing.
        /// The view is re-enabled and reselected in the finally block even if an action throws.
        /// </summary>
        public override void OnShapeAction(object sender, ShapeActionEventArgs e)
        {
            // prevent multiple notifications (need to re-enable at end)
            view.Enabled = false;

            try
            {
                IWorksheet ws = view.ActiveWorksheet;

                switch (ws.Name.Trim())
                {
                    case "Login":
                        LoginAction(e.Shape);
                        break;
                    case "Patient":
                        PatientAction(e.Shape);
                        break;
                    case "Status":
                        StatusAction(e.Shape);
                        break;
                    case "Case":
                        CaseAction(e.Shape);
                        break;
                    case "History":
                        HistoryAction(e.Shape);
                        break;
                    case "Simulation":
                        SimulationAction(e.Shape, e);
                        break;
                    case "Fitting":
                        FittingAction(e.Shape);
                        break;
                    case "Dosing":
                        DosingAction(e.Shape);
                        break;
                    case "Users":
                        UsersAction(e.Shape);
                        break;
                    case "About":
                        AboutAction(e.Shape);
                        break;
                    case "Settings":
                        SettingsAction(e.Shape);
                        break;
                    default:
                        break;
                }
            }
            finally
            {
                view.Enabled = true;
                view.Select();
            }
        }

        /// <summary>
        /// Only the top-left cell of the changed range is passed to the sheet's Change method, so a
        /// change covering several cells is reported by its first cell alone. Users, Help, About
        /// and Error have no Change handler.
        /// </summary>
        public override void OnRangeChanged(object sender, RangeChangedEventArgs e)
        {
            IWorksheet ws = view.ActiveWorksheet;
            IRange cell = e.Range.Cells[0, 0];

            switch (ws.Name.Trim())
            {
                case "Login":
                    LoginChange(cell);
                    break;
                case "Patient":
                    PatientChange(cell);
                    break;
                case "Status":
                    StatusChange(cell);
                    break;
                case "Case":
                    CaseChange(cell);
                    break;
                case "History":
                    HistoryChange(cell);
                    break;
                case "Simulation":
                    SimulationChange(cell);
                    break;
                case "Fitting":
                    FittingChange(cell);
                    break;
                case "Dosing":
                    DosingChange(cell);
                    break;
                case "Settings":
                    SettingsChange(cell);
                    break;
            }
        }

        /// <summary>
        /// On Simulation, any selection whose Locked value is true is cancelled. Elsewhere, when
        /// the active cell's defined name starts with "fil", a move to the cell directly below it
        /// is cancelled, so the selection cannot step down out of such a cell.
        /// </summary>
        public override bool OnRangeSelectionChanging(object sender, RangeSelectionChangingEventArgs e)
        {
            // don't allow selection of locked cells
            if (view.ActiveSheet.Name == "Simulation")
            {
                e.Cancel = e.RangeSelection.Locked;
                return false;
            }

            if (view.ActiveCell.Name != null)
            {
                string name = view.ActiveCell.Name.Name;

                // don't allow multi selection
                if (name.StartsWith("fil"))
                {
                    // The check compares the new selection's address with the cell one row below
                    // the active cell, so moves in any other direction are allowed.
                    if (view.ActiveCell.Offset(1, 0).Address == e.RangeSelection.Address)
                    {
                        e.Cancel = true;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// When pman has an on-screen keyboard, it is repositioned to follow the selection here and
        /// the scroll position in the next handler.
        /// </summary>
        public override void OnRangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
        {
            if (pman.Keyboard != null) pman.Keyboard.PositionKeyboard(view);
        }

        public override void OnScrollPositionChanged(object sender, ScrollPositionChangedEventArgs e)
        {
            if (pman.Keyboard != null) pman.Keyboard.PositionKeyboard(view);
        }

        /// <summary>
        /// A left click fires SpecialCells.Click only for a non-empty cell that
        /// SpecialCells.IsSpecialCell accepts. A null cell from LocationToRange is ignored.
        /// </summary>
        public override void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (view.ActiveWorksheet == null) return;
            if (e.Button == MouseButtons.Left)
            {
                IRange cell = view.LocationToRange(e.Location);
                if (cell != null && cell.Value != null && SpecialCells.IsSpecialCell(cell)) SpecialCells.Click(cell);
            }
        }

        /// <summary>
        /// Shows or hides the "but" shapes that have LockAspectRatio set, depending on whether the
        /// cell under the pointer has a wrapped comment. The sheet's DisplayAutomaticPageBreaks
        /// setting serves as a per-sheet flag that is true while these buttons are hidden, so
        /// shapes change only when that state flips. With a null argument, as from OnUpdate, cell
        /// A1 of the active worksheet is used.
        /// </summary>
        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            IRange cell = wbPlugin.ActiveWorksheet.Cells[0, 0];
            if (e != null) cell = view.LocationToRange(e.Location);

            if (cell != null)
            {
                // need to clear comment & Show move buttons
                bool hide = !cell.Worksheet.DisplayAutomaticPageBreaks;
                // show is false only for a cell that has a comment and WrapText set. Example: with
                // the flag false, moving onto such a cell gives hide true and show false, so the
                // buttons are hidden and the flag becomes true. Moving onto a plain cell then
                // gives hide false and show true, so the buttons return and the flag is cleared.
                bool show = cell.Comment == null || (cell.Comment != null && !cell.WrapText);

                if (show != hide)
                {
                    // hide while popup
                    foreach (SpreadsheetGear.Shapes.IShape shape in wbPlugin.ActiveWorksheet.Shapes)
                    {
                        if (shape.Name.StartsWith("but"))
                        {
                            if (shape.LockAspectRatio)
                            {
                                shape.Visible = show;
                            }
                        }
                    }
                }

                // toggle comment
                cell.Worksheet.DisplayAutomaticPageBreaks = !show;
            }
        }

        /// <summary>
        /// Outside History the base paste is never called, so pasting does nothing there. On
        /// History, rngHisUnit is unlocked only for the paste, then relocked and the sheet
        /// reprotected in the finally block, even if the paste throws.
        /// </summary>
        public override void OnPaste(object sender, EventArgs e)
        {
            if (view.ActiveWorksheet.Name.Trim() == "History")
            {
                wsHistory.Unprotect(null);
                rngHisUnit.Locked = false;
                try
                {
                    base.OnPaste(sender, e);
                }
                finally
                {
                    rngHisUnit.Locked = true;
                    wsHistory.Protect("");
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as OnPaste: clearing works only on History, with rngHisUnit
        /// unlocked just for the base clear.
        /// </summary>
        public override void OnClear(object sender, EventArgs e)
        {
            if (view.ActiveWorksheet.Name.Trim() == "History")
            {
                wsHistory.Unprotect(null);
                rngHisUnit.Locked = false;
                try
                {
                    base.OnClear(sender, e);
                }
                finally
                {
                    rngHisUnit.Locked = true;
                    wsHistory.Protect("");
                }
            }
        }

        /// <summary>
        /// Keys are tested in a fixed sequence, and most branches return after marking the key
        /// handled. Because special cells claim Space first, the later Space branch only sees cells
        /// that SpecialCells.IsSpecialCell rejects. Escape hides the keyboard without returning, so
        /// it still falls through.
        /// </summary>
        public override void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape && pman.Keyboard != null)
            {
                pman.Keyboard.HideKeyboard();
            }

            if (e.KeyCode == Keys.Space && SpecialCells.IsSpecialCell(view.ActiveCell))
            {
                SpecialCells.Click(view.ActiveCell);
                e.Handled = e.SuppressKeyPress = true;
                return;
            }

            if (e.KeyCode == Keys.F10)
            {
                if ((e.Modifiers & Keys.Shift) == Keys.Shift) Navigation.NavigateSheet(sender, e, -1);
                else Navigation.NavigateSheet(sender, e, 1);
                SendKeys.Send("{ESC}"); // need to escape auto-scrollbar eg horizontal scrollbar appearing
                return;
            }

            // Check for enter key includes any filtering
            // otherwise it will fall through to the default Enter handling.
            if (e.KeyCode == Keys.Enter)
            {
                // Enter on Login runs Login and suppresses the key. There is no return, but no
                // later branch matches Enter on Login.
                if (view.ActiveWorksheet.Name == "Login")
                {
                    Login();
                    e.Handled = e.SuppressKeyPress = true;
                    if (pman.Keyboard != null) pman.Keyboard.HideKeyboard();
                }
            }

            // insert dose
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.F4)
            {
                // F3 and F4 both insert a dose, passing true for F3 and false for F4. History and
                // Dosing are both unprotected for the call, and the finally block reprotects them,
                // ends the update batch and resets progress to 0.
                if (view.ActiveWorksheet.Name.Trim() == "History")
                {
                    // minimize the number of events
                    view.BeginUpdate();
                    wsHistory.Unprotect(null);
                    wsDosing.Unprotect(null);

                    try
                    {
                        InsertDose(e.KeyCode == Keys.F3);
                    }
                    finally
                    {
                        wsHistory.Protect(null);
                        wsDosing.Protect(null);
                        view.EndUpdate();
                        pman.DoProgress(0);
                    }

                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
            }

            // insert status
            if (e.KeyCode == Keys.F5)
            {
                if (view.ActiveWorksheet.Name.Trim() == "History")
                {
                    // minimize the number of events
                    view.BeginUpdate();
                    wsHistory.Unprotect(null);

                    try
                    {
                        // F5 follows the same pattern with only History unprotected and no
                        // progress reset.
                        InsertStatus();
                    }
                    finally
                    {
                        wsHistory.Protect(null);
                        view.EndUpdate();
                    }

                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
            }

            // Ctrl+Left and Ctrl+Right navigate sheets the same way as Shift+F10 and F10, without
            // the extra Escape.
            if (e.KeyCode == Keys.Left && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                Navigation.NavigateSheet(sender, e, -1);
                return;
            }

            if (e.KeyCode == Keys.Right && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                Navigation.NavigateSheet(sender, e, 1);
                return;
            }

            // limit keys to data rows
            if (e.KeyCode == Keys.Home)
            {
                // Home and End are swallowed on every sheet. They move the selection only when the
                // active cell lies in rngHisData: Home goes to its first cell and End to
                // rngHisData.EndDown.
                if (view.ActiveCell.Intersect(rngHisData) != null)
                {
                    rngHisData.Cells[0, 0].Select();
                }

                e.Handled = e.SuppressKeyPress = true;
                return;
            }

            if (e.KeyCode == Keys.End)
            {
                if (view.ActiveCell.Intersect(rngHisData) != null)
                {
                    rngHisData.EndDown.Select();
                }

                e.Handled = e.SuppressKeyPress = true;
                return;
            }

            // Insert opens a blank row at the active row while keeping the data block's length.
            // Example with data rows 10 to 19 and row 12 active: row 19 is deleted, a row is
            // inserted at 13 and row 12 is copied into it, and row 12 is then cleared. Old 12 ends
            // up at 13, old 13 to 18 shift down by one, and row 12 is left empty with its formats.
            // On the last data row the row is only cleared.
            if (e.KeyCode == Keys.Insert)
            {
                if (view.ActiveCell.Intersect(rngHisData) != null)
                {
                    // avoid additional events by borders (handle externally)
                    view.BeginUpdate();
                    view.ActiveWorksheet.Unprotect(null);

                    try
                    {
                        if (view.ActiveCell.Row < rngHisData.Cells[rngHisData.RowCount - 1, 0].Row)
                        {
                            rngHisData.Cells[rngHisData.RowCount - 1, 0].EntireRow.Delete();
                            view.ActiveCell.Offset(1, 0).EntireRow.Insert();
                            view.ActiveCell.EntireRow.Copy(view.ActiveCell.Offset(1, 0).EntireRow);
                        }

                        // clear content includes time and date
                        view.ActiveCell.EntireRow.ClearContents();
                    }
                    finally
                    {
                        view.ActiveWorksheet.Protect(null);
                        view.EndUpdate();
                    }

                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
            }

            // Delete asks for confirmation and still swallows the key when it is cancelled. A row
            // is inserted at the last data row before the active row is deleted, so the sheet
            // keeps its total row count and the rows below the deleted one move up.
            if (e.KeyCode == Keys.Delete)
            {
                if (view.ActiveCell.Intersect(rngHisData) != null)
                {
                    if (MsgBox.Show(form, "Delete current row (cannot be undone)?", "Delete row", MessageBoxButtons.OKCancel) != DialogResult.OK)
                    {
                        e.Handled = e.SuppressKeyPress = true;
                        return;
                    }

                    // avoid additional events by borders (handle externally)
                    view.BeginUpdate();
                    view.ActiveWorksheet.Unprotect(null);

                    try
                    {
                        rngHisData.Cells[rngHisData.RowCount - 1, 0].EntireRow.Insert();
                        view.ActiveCell.EntireRow.Delete();

                        // if we deleted the last data row then clear the contents of the last data row
                        if (view.ActiveCell.Row == rngHisData.Cells[rngHisData.RowCount - 1, 0].Row)
                        {
                            // clear content includes time and date
                            view.ActiveCell.EntireRow.ClearContents();
                        }
                    }
                    finally
                    {
                        view.ActiveWorksheet.Protect(null);
                        view.EndUpdate();
                    }

                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
            }

            // Space on Dosing or Simulation jumps to History, and on Fitting it jumps to
            // Simulation. These jumps do not mark the key handled here; OnKeyPress swallows the
            // space character instead.
            if (e.KeyCode == Keys.Space && !SpecialCells.IsListBox(view.ActiveCell))
            {
                if (view.ActiveWorksheet.Name == "Dosing")
                {
                    wsHistory.Select();
                }
                else if (view.ActiveWorksheet.Name == "Simulation")
                {
                    wsHistory.Select();
                }
                else if (view.ActiveWorksheet.Name == "Fitting")
                {
                    wsSimulation.Select();
                }

                // don't allow alternating colors across the date/time columns
                else if (view.ActiveCell.Intersect(rngHisData) != null)
                {
                    view.BeginUpdate();
                    try
                    {
                        // Note that this code changes the interior and enforces to selected styles
                        // alternatively it could look for the shift key to change the selected style!
                        int row = view.ActiveCell.Row - rngHisDate.Row;

                        // When RowHasData is false the method returns early, and the finally block
                        // still ends the update batch.
                        if (!RowHasData(row)) return;

                        // In the date and time columns the whole row toggles: if both the event
                        // and the observation parts already have InExStyle(true), both switch to
                        // InExStyle(false), and otherwise both get InExStyle(true). In other
                        // columns the active cell's own style decides; that style goes to the
                        // whole event part when the cell is in rngHisEvt, and to the cell alone
                        // otherwise.
                        if (view.ActiveCell.Intersect(rngHisDaTi) != null)
                        {
                            // toggle the row between the event/observation styles
                            var style = CheckRowColor(rngHisEvt, row, InExStyle(true)) && CheckRowColor(rngHisObs, row, InExStyle(true)) ? InExStyle(false) : InExStyle(true);

                            SetRowColor(rngHisEvt, row, style);
                            SetRowColor(rngHisObs, row, style);
                        }
                        else
                        {
                            // toggle style
                            var style = view.ActiveCell.Style.Name == InExStyle(true).Name ? InExStyle(false) : InExStyle(true);

                            if (view.ActiveCell.Intersect(rngHisEvt) != null)
                            {
                                SetRowColor(rngHisEvt, row, style);
                            }
                            else
                            {
                                view.ActiveCell.Style = style;
                            }
                        }
                    }
                    finally
                    {
                        view.EndUpdate();
                    }

                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
            }

            if (e.KeyCode == Keys.F)
            {
                if ((e.Modifiers & Keys.Control) == Keys.Control)
                {
                    if (view.ActiveCell.Name != null)
                    {
                        string name = view.ActiveCell.Name.Name;
                        
                        object val = view.ActiveCell.Value;

                        // Copies the value of a named text cell into its filter cell. The text
                        // values get a trailing %, the date of birth is converted with
                        // DateExt.ToISO, and other names are ignored.
                        switch (name)
                        {
                            case "txtPatNum":
                                filPatNum.Value = val + "%";
                                break;
                            case "txtPatName":
                                filPatName.Value = val + "%";
                                break;
                            case "txtPatDob":
                                filPatDob.Value = DateExt.ToISO(val);
                                break;
                            case "txtDrugName":
                                filDrugName.Value = val + "%";
                                break;
                        }
                    }
                }

                // Ctrl+F is always swallowed, even when the cell has no name.
                if ((e.Modifiers & Keys.Control) == Keys.Control)
                {
                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
            }

            // need to handle backspace to handle
            // handle latch
            if (e.KeyCode == Keys.Back)
            {
                // On Login, Backspace removes the last character both from the asterisks shown in
                // txtPassWord and from the typed characters kept in its validation input message,
                // which OnCellBeginEdit fills. The key is swallowed on Login even when the text is
                // already empty.
                if (view.ActiveSheet.Name == "Login")
                {
                    // hide the password since updated but not stored
                    if (txtPassWord.Text != "")
                    {
                        txtPassWord.Value = txtPassWord.Text.Substring(0, txtPassWord.Text.Length - 1);

                        // remove one character from the message buffer
                        txtPassWord.Validation.InputMessage = txtPassWord.Validation.InputMessage.Substring(0, txtPassWord.Validation.InputMessage.Length - 1);
                    }

                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
            }

            // history using delete, cancel, and append
            if (e.KeyCode == Keys.X && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                if (view.ActiveCell.Intersect(rngHisData) != null)
                {
                    // The range spans the active row across every column of rngHisData, so cut and
                    // copy always take the whole data row.
                    IRange rng = rngHisData.Cells[view.ActiveCell.Row - rngHisData.Row, 0, view.ActiveCell.Row - rngHisData.Row, rngHisData.ColumnCount - 1];
                    rng.Select();
                    OnCopy(rng, new EventArgs());
                    // The plain Delete goes through the confirmation dialog, so cancelling it
                    // leaves the row copied but not deleted.
                    OnKeyDown(sender, new KeyEventArgs(Keys.Delete));
                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
            }

            if (e.KeyCode == Keys.C && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                if (view.ActiveCell.Intersect(rngHisData) != null)
                {
                    IRange rng = rngHisData.Cells[view.ActiveCell.Row - rngHisData.Row, 0, view.ActiveCell.Row - rngHisData.Row, rngHisData.ColumnCount - 1];
                    rng.Select();
                    OnCopy(rng, new EventArgs());
                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
            }

            if (e.KeyCode == Keys.V && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                if (view.ActiveCell.Intersect(rngHisData) != null)
                {
                    // always clears and pastes to the first column
                    IRange rng = rngHisData.Cells[view.ActiveCell.Row - rngHisData.Row, 0];
                    // OnPaste only acts when the active sheet is History, and the paste always
                    // targets the first column of the active data row.
                    OnPaste(rng, new EventArgs());
                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
            }

            // Simulation 
            if (view.ActiveSheet.Name == "Simulation")
            {
                // Any key that reaches this point on Simulation runs with the sheet unprotected.
                // The arrows step the index by one and the page keys by a hundred, with PageDown
                // moving backward.
                view.BeginUpdate();
                view.ActiveWorksheet.Unprotect(null);
                try
                {
                    if (e.KeyCode == Keys.Left)
                    {
                        ChangeIndex(-1);
                    }
                    else if (e.KeyCode == Keys.Right)
                    {
                        ChangeIndex(+1);
                    }
                    else if (e.KeyCode == Keys.PageDown)
                    {
                        ChangeIndex(-100);
                    }
                    else if (e.KeyCode == Keys.PageUp)
                    {
                        ChangeIndex(+100);
                    }
                }
                finally
                {
                    view.ActiveWorksheet.Protect(null);
                    view.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Every space character is marked handled on any sheet, so it is never typed into a cell.
        /// On a list box cell, the value is instead set through UndoValue to the result of
        /// SpecialCells.CycleListBox.
        /// </summary>
        public override void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == ' ')
            {
                // avoid entering escape mode for a listbox
                e.Handled = true;

                var cell = view.ActiveCell;

                if (SpecialCells.IsListBox(cell))
                {
                    cell.UndoValue(view, SpecialCells.CycleListBox(cell));
                }
            }
        }

        /// <summary>
        /// Intercepts the start of typing. The password cell, list boxes, and date or time cells
        /// given p, =, + or - are handled here with the edit cancelled, and a bare = is cancelled
        /// in any other cell.
        /// </summary>
        public override void OnCellBeginEdit(object sender, CellBeginEditEventArgs e)
        {
            if (pman.Keyboard != null) pman.Keyboard.ShowKeyboard(view, e.Reason == CellBeginEditReason.Clicked);

            IRange cell = view.ActiveCell;
            ISheet sheet = view.ActiveSheet;

            // The typed character is added to the validation input message while an asterisk is
            // added to the displayed value. A null cell value first resets that buffer, so
            // characters from an earlier entry are dropped.
            if (cell.Address == txtPassWord.Address)
            {
                e.Cancel = true;

                if (txtPassWord.Value == null) txtPassWord.Validation.InputMessage = "";

                if (e.Entry != "")
                {
                    txtPassWord.Value += "*";
                    txtPassWord.Validation.InputMessage += e.Entry;
                }

                return;
            }

            // handle listboxes
            if (SpecialCells.IsListBox(cell))
            {
                e.Cancel = true;

                // AutoListBox picks the value from the typed entry. On History, a true result
                // moves the selection one cell to the right.
                if (SpecialCells.AutoListBox(view, cell, e.Entry) && sheet == wsHistory)
                {
                    // trip to the next value cell
                    cell.Offset(0, 1).Select();
                }

                return;
            }

            // In date cells, p gives today, and + and - step one day from FindLastDate. = repeats
            // the nearest date at or above the cell, or gives today on the first data row. Because
            // FindLastDate starts at the cell itself, + on a filled cell adds a day to its own
            // value, and on an empty cell it adds a day to the nearest date above.
            if (view.ActiveCell.NumberFormatType == NumberFormatType.Date)
            {
                if (e.Entry == "p")
                {
                    e.Cancel = true;
                    cell.UndoValue(view, DateTime.Now.Date);
                    return;
                }
                if (e.Entry == "=")
                {
                    e.Cancel = true;

                    if (cell.Row > rngHisData.Row) cell.UndoValue(view, FindLastDate(view.ActiveCell)); // same date
                    else cell.UndoValue(view, DateTime.Now.Date); // today

                    if (view.ActiveSheet == wsHistory)
                    {
                        // trip to the next value cell
                        cell.Offset(0, 1).Select();
                    }

                    return;
                }

                if (e.Entry == "+")
                {
                    cell.UndoValue(view, FindLastDate(cell).AddDays(+1));
                    e.Cancel = true;
                    return;
                }
                if (e.Entry == "-" || e.Entry == "_")
                {
                    cell.UndoValue(view, FindLastDate(cell).AddDays(-1));
                    e.Cancel = true;
                    return;
                }
            }

            // Times are stored as fractions of a day, so at 18:00 p gives 18 / 24 = 0.75. + adds
            // an hour but is capped at 1439/1440 (23:59): 23:30 plus an hour would be 1.0208, so
            // 0.999306 is stored. - subtracts an hour and stops at 0.
            if (view.ActiveCell.NumberFormatType == NumberFormatType.Time)
            {
                if (e.Entry == "p")
                {
                    e.Cancel = true;
                    cell.UndoValue(view, DateTime.Now.TimeOfDay.TotalHours / 24d);
                    return;
                }
                if (e.Entry == "=")
                {
                    e.Cancel = true;

                    if (cell.Row > rngHisData.Row) cell.UndoValue(view, FindLastTime(cell)); // same time
                    else cell.UndoValue(view, DateTime.Now.TimeOfDay.TotalHours / 24d); // now

                    if (view.ActiveSheet == wsHistory)
                    {
                        // trip to the next value cell
                        cell.Offset(0, 1).Select();
                    }

                    return;
                }

                if (e.Entry == "+")
                {
                    cell.UndoValue(view, Math.Min(1439d / 1440d, FindLastTime(cell) + 1d / 24d));
                    e.Cancel = true;
                    return;
                }
                if (e.Entry == "-" || e.Entry == "_")
                {
                    cell.UndoValue(view, Math.Max(0d, FindLastTime(cell) - 1d / 24d));
                    e.Cancel = true;
                    return;
                }
            }

            // special case for replacing value
            if (e.Entry == "=")
            {
                // Cancelling a bare = here means = can never be typed as the first character of an
                // entry.
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Normalizes typed dates and times before they are stored. An empty entry is left
        /// unchanged.
        /// </summary>
        public override void OnCellEndEdit(object sender, CellEndEditEventArgs e)
        {
            // handle a no change
            if (e.Entry == "") return;

            if (view.ActiveCell.NumberFormatType == NumberFormatType.Date)
            {
                DateTime result = new DateTime();
            
                // The formats are tried in sequence and the first that parses wins, so an entry
                // valid both day-first and month-first is read day-first. TryParseExact resets
                // result to the default on failure, so result is still default only when every
                // format failed, and then a general parse with cult is tried. The entry is
                // rewritten in the short date pattern only after a successful parse; otherwise it
                // stays as typed.
                string[] dateFormats = { "ddMMyyyy", "ddMMyy", "MMddyyyy", "MMddyy", "yyyyMMdd", "yyMMdd" };
                
                // Check exacts
                foreach (string format in dateFormats)
                {
                    if (DateTime.TryParseExact(e.Entry, format, cult, DateTimeStyles.None, out result)) break;
                }

                // Check specific culture
                if (result == new DateTime()) DateTime.TryParse(e.Entry, cult, DateTimeStyles.None, out result);

                if (result != new DateTime()) e.Entry = result.ToString(cult.DateTimeFormat.ShortDatePattern); // first wins!
                
                return;
            }

            if (view.ActiveCell.NumberFormatType == NumberFormatType.Time)
            {
                DateTime result = new DateTime();

                const string format = "HHmm";

                // split the entry using non-digits
                string[] array = System.Text.RegularExpressions.Regex.Split(e.Entry, @"\D+");
                // Entries with more than two digit groups are left as typed. The hour and minute
                // groups are each padded to two digits and the result to four, then parsed as
                // HHmm: "9:5" becomes 0905 and "930" becomes 0930. An entry that still fails to
                // parse stays as the padded digits.
                if (array.Length > 2) return;

                // extract the hour and pad
                if (array.Length > 0) e.Entry = array[0].PadLeft(2, '0');
                if (array.Length > 1) e.Entry += (array[1] = array[1].PadLeft(2, '0'));

                e.Entry = e.Entry.PadLeft(4, '0');

                if (!DateTime.TryParseExact(e.Entry, format, cult, DateTimeStyles.None, out result)) return;// date & time

                // For example, 09:30 becomes 9.5 / 24 = 0.395833, which is then formatted with
                // cult.
                double fraction = result.TimeOfDay.TotalHours / 24d;

                // Left as entered but with localization
                e.Entry = fraction.ToString(cult);
            }
        }

        /// <summary>
        /// Outside History, the cell's own value is used. In History, the method walks up from the
        /// cell, starting offset rows above it, and returns the first non-empty value converted
        /// from its OLE Automation date number. If it passes above the first data row without
        /// finding one, it returns today. The values are cast to double, so they must be numeric.
        /// </summary>
        private DateTime FindLastDate(IRange cell, int offset = 0)
        {
            // Outside History the cell's own value is used directly. An empty cell gives today.
            if (view.ActiveSheet != wsHistory) return cell.Value != null ? DateTime.FromOADate((double)cell.Value) : DateTime.Now.Date;

            while (cell.Row - offset >= rngHisData.Row)
            {
                if (cell.Offset(-offset, 0).Value != null) return DateTime.FromOADate((double)cell.Offset(-offset, 0).Value);
                offset++;
            }

            return DateTime.Now.Date;
        }

        /// <summary>
        /// Uses the same upward search as FindLastDate, returning the stored day fraction of the
        /// nearest non-empty time cell. Outside History, an empty cell gives 0.
        /// </summary>
        private double FindLastTime(IRange cell, int offset = 0)
        {
            if (view.ActiveSheet != wsHistory) return cell.Value != null ? (double)cell.Value : 0d;

            while (cell.Row - offset >= rngHisData.Row)
            {
                if (cell.Offset(-offset, 0).Value != null) return (double)cell.Offset(-offset, 0).Value;
                offset++;
            }

            var now = DateTime.Now;
            return now.Date.TimeOfDay.TotalHours / 24d;
        }

        /// <summary>
        /// Applies the common window settings: no headings or gridlines, scrolled to the top-left,
        /// and no scrollbars. The vertical scrollbar is switched back on only for the listed
        /// sheets, matched by exact name, so History is listed with the trailing space its
        /// worksheet name has.
        /// </summary>
        private void UpdateWindow(IWorksheet ws)
        {
            // default for all sheets
            ws.WindowInfo.DisplayHeadings = false;
            ws.WindowInfo.DisplayGridlines = false;

            ws.WindowInfo.ScrollRow = 0;
            ws.WindowInfo.ScrollColumn = 0;

            wbPlugin.WindowInfo.DisplayHorizontalScrollBar = false;
            wbPlugin.WindowInfo.DisplayVerticalScrollBar = false;

            string[] names = { "History ", "Fitting", "Settings", "Help" };
            if (names.Contains(ws.Name))
            {
                wbPlugin.WindowInfo.DisplayVerticalScrollBar = true;
            }
        }


        /// <summary>
        /// Sets each cell's value to null one cell at a time; only values are cleared.
        /// </summary>
        private void ClearRange(IRange range)
        {
            foreach (IRange cell in range.Cells)
            {
                cell.Value = null;
            }
        }


        /// <summary>
        /// Applies the style and then the lock state to the whole range; the lock takes effect only
        /// while the sheet is protected.
        /// </summary>
        private void FormatRange(IRange range, IStyle style, bool locked)
        {
            range.Style = style;
            range.Locked = locked;
        }

    }
}

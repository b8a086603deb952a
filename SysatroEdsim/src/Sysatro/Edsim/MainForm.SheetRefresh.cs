/*
 * Keeps the workbook view and the diagram's current model object in step. OnRangeChanged reacts to
 * a cell edit: it calls RefreshSheet for the active sheet, can copy an edited value into a diagram
 * symbol, rebuilds the model and redraws the sheet with ShowObject. RefreshSheet and ShowObject
 * each choose a per-sheet routine by the active sheet's name. modelInfo.Object is the shared
 * state: ShowObject sets it, ClearAllSheets nulls it, and the handlers skip work while it is null.
 * The clear and configure methods lift sheet protection, reset named ranges, then restore the
 * protection flag they found.
 */
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using MindFusion.Diagramming;
using SpreadsheetGear;
using System;
using System.Linq;
using System.Windows.Forms;
namespace Sysatro.Edsim
{
    public partial class MainForm : Form
    {
        // ***** Event handlers *****

        // This is called when a cell is changed.
        // The name is the name of the cell that changed so we can identify the change.
        private void OnRangeChanged(IRange a)
        {
            // Every branch below works on the current object, so with none there is nothing to
            // update.
            if (modelInfo.Object == null)
                return;

            // Dispatch uses the active sheet's name, captured once, rather than the name of the
            // sheet that owns the changed range.
            string sheetname = workbookView.ActiveSheet.Name;

            if (a.HasValidation && a.Validation.ErrorTitle == "Invalid value")
            {
                // A cell whose validation error title is "Invalid value" is refreshed with select
                // false and then redisplayed.
                RefreshSheet(modelInfo.Object, false);
                ShowObject(modelInfo.Object);
            }
            else if (a.Name != null && (a.Name.Name.EndsWith("IsValidate") || a.Name.Name.EndsWith("IsPredictions")))
            {
                // Checkbox cells whose name ends in IsValidate or IsPredictions only need a
                // redraw, so no refresh runs.
                ShowObject(modelInfo.Object);
            }
            else
            {
                // Any other edit refreshes first with select true; the per-sheet handling below
                // runs after that.
                RefreshSheet(modelInfo.Object, true);
                if (sheetname == "States" || sheetname == "Estimates" || sheetname == "Constants")
                {
                    // The Constants sheet always applies the edited value. States and Estimates
                    // apply it only when the IsPredictions checkbox on the edited sheet is ticked.
                    bool predict = true;
                    if (sheetname == "States" || sheetname == "Estimates")
                    {
                        predict = Edsim.PluLib.SpecialCells.GetCheckBox(a.Worksheet.Range["IsPredictions"]);
                    }
                    if (predict)
                    {
                        // Only the column directly right of the SymbolName column counts as a
                        // value edit. For example, with SymbolName in column B, only edits in
                        // column C reach the symbol.
                        if (a.Worksheet.Range["SymbolName"].Column + 1 == a.Column)
                        {
                            NameFilter filter = new NameFilter();
                            // The appended dot makes Split return at least two parts.
                            // "Tank.Volume" gives "Tank", "Volume" and an empty part. "Tank" gives
                            // "Tank" and an empty part, so names[1] always exists.
                            string[] names = (a.Offset(0, -1).Text + ".").Split('.');
                            filter.oname = names[0];
                            filter.sname = names[1];
                            // The first diagram item whose id matches the object part is taken.
                            // Its Tag holds the model object that owns the symbol.
                            ShapeNode node = (ShapeNode)diagram.Items.FirstOrDefault(filter.MatchesItemId);
                            if (node != null && node.Tag != null)
                            {
                                TObject o = (TObject)node.Tag;
                                TSymbol symbol = o.Symbols.Values.FirstOrDefault(filter.MatchesSymbolName);
                                if (symbol != null)
                                {
                                    // Both the population value and the unit value get the same
                                    // converted cell value.
                                    double value = MathExt.Convert<double>(a.Value);
                                    symbol.UnitPopValue = value;
                                    symbol.UnitValue = value;
                                    // Parameters also have their UnitSdev reset to 0.
                                    if (symbol is TParameter)
                                    {
                                        (symbol as TParameter).UnitSdev = 0;
                                    }
                                }
                            }
                        }
                    }
                    // The model is rebuilt from the diagram whether or not a symbol was changed,
                    // and the sheet is then redrawn from the object.
                    ApplyObjectChanges(modelInfo.Object);
                    ShowObject(modelInfo.Object);
                }
                else if (a.Name != null)
                {
                    // On other sheets the cell name's suffix selects one action. The first
                    // matching branch wins, so on Parameters the "Print" test is checked before
                    // "Substance" and "Method".
                    if (sheetname == "Processes" && a.Name.Name.EndsWith("Color"))
                    {
                        ApplyDesktopColor();
                    }
                    else if (sheetname == "Settings" && (a.Name.Name.EndsWith("PlotStyle") || a.Name.Name.EndsWith("PlotScale")))
                    {
                        ApplyPlotSettings();
                    }
                    else if (sheetname == "Parameters" && a.Name.Name.EndsWith("Print"))
                    {
                        PrintReport();
                    }
                    else if (sheetname == "Parameters" && a.Name.Name.EndsWith("Substance"))
                    {
                        UpdateMolWeight();
                    }
                    else if (sheetname == "Parameters" && a.Name.Name.EndsWith("Method"))
                    {
                        RenameSubstance();
                    }
                }
            }

            // Special cases
            if (a.Name != null && a.Name.Name == "Validate")
            {
                // This runs after the handling above, whichever branch was taken. A cell named
                // exactly "Validate" restyles every outgoing link of the diagram's active item.
                DiagramItem o = diagram.ActiveItem;
                DiagramLinkCollection items = ((DiagramNode)o).OutgoingLinks;
                // Update link map
                foreach (DiagramLink item in items)
                {
                    UpdateLinkArrows(item);
                    ApplyDefaultLinkStyle(item);
                }
            }
        }

        // When a variable changes, we need to update the model
        private void ApplyObjectChanges(TObject a)
        {
            if (a == null)
                return;

            // The model is rebuilt before the visibility check, which reads the object's
            // Externals.
            BuildModelFromDiagram();

            UpdateSheetVisibility(a);
        }

        // Hide the Links sheet while an external symbol is unlinked, show it otherwise.
        private void UpdateSheetVisibility(TObject a)
        {
            if (a == null)
                return;
            // If even one external symbol has a null ExtSymbol, Links is made VeryHidden.
            // Otherwise it is made visible, unless it already is.
            if (a.Externals.Values.Count(symbol => symbol.ExtSymbol == null) > 0)
            {
                workbookView.ActiveWorkbook.Worksheets["Links"].Visible = SheetVisibility.VeryHidden;
            }
            else if (workbookView.ActiveWorkbook.Worksheets["Links"].Visible != SheetVisibility.Visible)
            {
                // The active worksheet is saved and set back afterwards, so showing Links leaves
                // the user on the sheet they were on.
                IWorksheet t = workbookView.ActiveWorksheet;
                workbookView.ActiveWorkbook.Worksheets["Links"].Visible = SheetVisibility.Visible;
                workbookView.ActiveWorksheet = t;
            }
        }

        // ***** Edsim Excel sheets *****

        private void RefreshActiveSheet()
        {
            // BeginUpdate is paired with EndUpdate in finally, so the view is released even if a
            // load method throws.
            workbookView.BeginUpdate();
            try
            {
                string sheetname = workbookView.ActiveSheet.Name;

                // Only Settings, Methods and Processes are handled here; the sheets that show
                // object data are left as they are.
                switch (sheetname)
                {
                    case "Settings":
                        WriteAnalysisSettings();
                        break;

                    case "Methods":
                        LoadFitSheet();
                        break;

                    case "Processes":
                        LoadSettingsSheet();
                        break;

                    default:
                        break;
                }
            }
            finally
            {
                workbookView.EndUpdate();
            }
        }

        // This is called each time a sheet is activated in order to populate the sheet.
        private void ShowObject(TObject a)
        {
            // The object becomes current before any filling, even when it is null.
            modelInfo.Object = a;

            workbookView.BeginUpdate();
            try
            {
                // Any cell edit still in progress is discarded before the sheet is rewritten.
                workbookView.CancelEdit();
                string sheetname = workbookView.ActiveSheet.Name;

                // Settings, Methods and Processes use the same routines as RefreshActiveSheet; the
                // other named sheets get a fill routine for the object.
                switch (sheetname)
                {
                    case "Parameters":
                        FillObjectSheet(a);
                        break;

                    case "Variables":
                        FillObservationSheet(a);
                        break;

                    case "Units":
                        PrintTableOutput(a);
                        break;

                    case "States":
                        WriteVariableTable(a);
                        break;

                    case "Estimates":
                        FillParameterSheet(a);
                        break;

                    case "Constants":
                        FillConstantSheet(a);
                        break;

                    case "Links":
                        FillOptionSheet(a);
                        break;

                    case "Symbols":
                        FillSymbolSheet(a);
                        break;

                    case "Settings":
                        WriteAnalysisSettings();
                        break;

                    case "Methods":
                        LoadFitSheet();
                        break;

                    case "Processes":
                        LoadSettingsSheet();
                        break;

                    default:
                        break;
                }
            }
            finally
            {
                // RebuildFieldList sits in finally, so it runs even when a fill routine throws,
                // and before the view is released.
                RebuildFieldList();

                workbookView.EndUpdate();
            }
        }

        // Update a sheet when the model has been recalculated.
        private void RefreshSheet(TObject a, bool select = true)
        {
            string[] sheetnames = { "Settings", "Methods", "Processes" };
            // The three workbook-wide sheets always refresh. Any other sheet refreshes only when a
            // is the current, non-null object. For example, another object with "States" active
            // returns here, while "Settings" active carries on.
            if ((a != modelInfo.Object || modelInfo.Object == null) && !sheetnames.Contains(workbookView.ActiveSheet.Name))
                return;

            workbookView.BeginUpdate();
            try
            {
                workbookView.CancelEdit();
                string sheetname = workbookView.ActiveSheet.Name;

                switch (sheetname)
                {
                    case "Parameters":
                        // select is passed through unchanged. OnRangeChanged passes false after an
                        // invalid value and true otherwise.
                        ReadObjectSheet(a, select);
                        break;

                    case "Variables":
                        LoadObservations(a, select);
                        break;

                    case "Units":
                        LoadUnitValues(a, select);
                        break;

                    case "States":
                        LoadSymbolSettings(a, select);
                        break;

                    case "Estimates":
                        LoadParameters(a, select);
                        break;

                    case "Constants":
                        LoadConstants(a, select);
                        break;

                    case "Links":
                        LoadOptions(a, select);
                        break;

                    case "Symbols":
                        LoadExternalNames(a, select);
                        break;

                    case "Settings":
                        LoadSimulationSheet(select);
                        break;

                    case "Methods":
                        LoadFitSheet(select);
                        break;

                    case "Processes":
                        // Processes calls SaveSettingsSheet here, while ShowObject and
                        // RefreshActiveSheet call LoadSettingsSheet for it.
                        SaveSettingsSheet(select);
                        break;

                    default:
                        break;
                }
            }
            finally
            {
                RebuildFieldList();
                workbookView.EndUpdate();
            }
        }

        // Clear all Excel sheets
        private void ClearAllSheets()
        {
            ShowValidationStatus(null);
            // The current object is nulled before any sheet is touched. While it is null,
            // OnRangeChanged returns at once for any cell change.
            modelInfo.Object = null;

            workbookView.BeginUpdate();
            try
            {
                // Each configure and populate call gets null, which resets that sheet without an
                // object. The five symbol sheets each have their own populate routine.
                ConfigureMainSheet(null);
                ConfigureNumericSheet(null);
                ConfigureCheckBoxSheet(null);
                IWorksheets sheets = workbookView.ActiveWorkbook.Worksheets;
                PopulateFullSymbolSheet(null, sheets["States"]);
                PopulateSymbolSheetWithComments(null, sheets["Estimates"]);
                PopulateReducedSymbolSheet(null, sheets["Constants"]);
                PopulateOptionalSymbolSheet(null, sheets["Links"]);
                PopulateExtFixSymbolSheet(null, sheets["Symbols"]);
            }
            finally
            {
                workbookView.EndUpdate();
            }
        }

        /// <summary>
        /// Resets the Settings sheet: clears the Calculate range and its special cells, and drops
        /// validation from the file and folder cells and from the column two to the right of
        /// SubstanceData.
        /// </summary>
        private void ClearInputSheet()
        {
            // Settings
            IWorksheet sheet = workbookView.ActiveWorkbook.Worksheets["Settings"];

            // The protection flag is saved and put back rather than forced on, so the sheet ends
            // in the protection state it started in.
            bool prot = sheet.ProtectContents;
            sheet.ProtectContents = false;

            sheet.Range["Calculate"].ClearContents();
            Edsim.PluLib.SpecialCells.RemoveSpecialCells(sheet.Range["SpecialCells"]);

            // Remove validation for rows that need updating
            sheet.Range["SubstanceData"].Offset(0, 2).Validation.Delete();
            sheet.Range["MethodFolder"].Validation.Delete();
            sheet.Range["ParameterFile"].Validation.Delete();
            sheet.Range["VariableFile"].Validation.Delete();
            sheet.Range["ModelFile"].Validation.Delete();

            sheet.ProtectContents = prot;
        }

        /// <summary>
        /// Resets the Methods sheet by clearing the Name range and removing its special cells under
        /// the same protection save and restore.
        /// </summary>
        private void ClearSpecialCellsSheet()
        {
            IWorksheet sheet = workbookView.ActiveWorkbook.Worksheets["Methods"];

            bool prot = sheet.ProtectContents;
            sheet.ProtectContents = false;

            sheet.Range["Name"].ClearContents();
            Edsim.PluLib.SpecialCells.RemoveSpecialCells(sheet.Range["SpecialCells"]);

            sheet.ProtectContents = prot;
        }

        /// <summary>
        /// Resets the Processes sheet by removing its special cells only.
        /// </summary>
        private void ClearSecondarySheet()
        {
            // Processes
            IWorksheet sheet = workbookView.ActiveWorkbook.Worksheets["Processes"];

            bool prot = sheet.ProtectContents;
            sheet.ProtectContents = false;

            Edsim.PluLib.SpecialCells.RemoveSpecialCells(sheet.Range["SpecialCells"]);

            sheet.ProtectContents = prot;
        }

        // Update the screen format to get ready for a new model
        private void ConfigureMainSheet(TObject a = null)
        {
            // Get the sheet
            IWorksheet sheet = workbookView.ActiveWorkbook.Worksheets["Parameters"];

            bool prot = sheet.ProtectContents;
            sheet.ProtectContents = false;

            // Validation is removed from the whole used range before the ranges are reset.
            sheet.UsedRange.Validation.Delete();

            // Delete special cells names in column A
            Edsim.PluLib.SpecialCells.RemoveSpecialCells(sheet.Range["SpecialCells"]);

            // Delete cell contents for cells that are user input.
            sheet.Range["ScreenClear"].ClearContents(); // all screen cells that are cleared
            sheet.Range["ResultClear"].ClearContents();
            sheet.Range["ModelHelp"].ClearContents();
            sheet.Range["ModelHelp"].Interior.Color = Colors.White;
            // Setting the height to zero hides the ResultHelp row and the row below it.
            sheet.Range["ResultHelp"].Offset(0, 0).RowHeight = 0;
            sheet.Range["ResultHelp"].Offset(1, 0).RowHeight = 0;
            sheet.Range["ResultComment"].ClearComments();

            // This checks the current object, not a. ClearAllSheets nulls the current object
            // first, so clearing never sets the scroll row.
            if (modelInfo.Object != null)
                sheet.WindowInfo.ScrollRow = 100;

            if (a != null)
            {
                // Lock cells if substance is fixed
                sheet.Range["Substance"].Locked = a.FixedSubstance;
                sheet.Range["Method"].Locked = a.FixedSubstance;

                // With no substance, both cells show "Unknown".
                if (a.Substance == null)
                {
                    sheet.Range["Substance"].Value = "Unknown";
                    sheet.Range["Method"].Value = "Unknown";
                }

                // MethodFolder is unlocked only when the object has the PKB method and at least
                // one method object name exists. ModelHelp is unlocked when any of Clearance,
                // TransferRate or HalfLife is present.
                bool compound = a.hasMethod("PKB") && GetMethodObjectNames().Count > 0;
                bool secondary = a.hasMethod("Clearance") || a.hasMethod("TransferRate") || a.hasMethod("HalfLife");

                // Lock appropriate cells
                sheet.Range["MethodFolder"].Locked = !compound;
                sheet.Range["ModelHelp"].Locked = !secondary;

                if (secondary)
                {
                    // One cell per event constant is unlocked along the row below ResultHelp. With
                    // three constants, that means offsets (1,0), (1,1) and (1,2).
                    int c = 0;
                    foreach (TSymbol symbol in this.GetEventConstants(a))
                    {
                        sheet.Range["ResultHelp"].Offset(1, c).Locked = false;
                        c++;
                    }
                }

            }
            else
            {
                // lock display cells
                sheet.Range["DefaultRange"].Locked = true;
                // Without an object, DefaultRange and Print stay locked.
                sheet.Range["Print"].Locked = true;
            }

            sheet.ProtectContents = prot;
            // Shading of locked cells is applied after protection is restored, across the
            // ScreenClear range.
            this.ApplyLockedShading(sheet.Range["ScreenClear"]);
        }

        private void ConfigureNumericSheet(TObject a = null)
        {
            // Get the sheet
            IWorksheet sheet = workbookView.ActiveWorkbook.Worksheets["Variables"];

            bool prot = sheet.ProtectContents;
            sheet.ProtectContents = false;

            sheet.UsedRange.Validation.Delete();

            // Delete cell contents for cells that are user input.
            sheet.Range["PredictionName"].ClearContents();
            sheet.Range["UnitValue"].ClearContents();

            // ValueString stays editable, while ValueStringInfo is locked and not wrapped.
            sheet.Range["ValueString"].Locked = false;
            sheet.Range["ValueStringInfo"].Locked = true;
            sheet.Range["ValueStringInfo"].WrapText = false;

            // UnitValue accepts numbers between -1e100 and 1e100.
            Edsim.PluLib.SpecialCells.AddNumeric(sheet.Range["UnitValue"], false, -1e100, 1e100);

            sheet.ProtectContents = prot;
            this.ApplyLockedShading(Edsim.PluLib.SpecialCells.UsedRange(sheet.Range["ValueStringInfo"]));
        }

        private void ConfigureCheckBoxSheet(TObject a = null)
        {
            // Get the sheet
            IWorksheet sheet = workbookView.ActiveWorkbook.Worksheets["Units"];

            bool prot = sheet.ProtectContents;
            sheet.ProtectContents = false;

            // Both checkbox states are read before the sheet is reset and passed back to
            // AddCheckBox, so the ticks survive the reset.
            IRange uname = Edsim.PluLib.SpecialCells.UsedRange(sheet.Range["SymbolName"]);
            bool check = Edsim.PluLib.SpecialCells.GetCheckBox(sheet.Range["IsValidate"]);
            bool predict = Edsim.PluLib.SpecialCells.GetCheckBox(sheet.Range["IsPredictions"]);

            sheet.UsedRange.Validation.Delete();

            // The used part of the SymbolName column is blanked, stripped of comments, locked and
            // turned white.
            uname.ClearComments();
            uname.Value = null;
            uname.Locked = true;
            uname.Interior.Color = Colors.White;
            Edsim.PluLib.SpecialCells.AddCheckBox(sheet.Range["IsValidate"], check, true);
            Edsim.PluLib.SpecialCells.AddCheckBox(sheet.Range["IsPredictions"], predict, true);

            sheet.ProtectContents = prot;
        }

    }
}

/*
 * Rebuilds the cell-level state of the workbook's named worksheets for the model object being
 * edited. ExecuteSheetAction picks a loader from the active sheet's name, and ResetWorksheet
 * drives each Setup and Populate method with null to return every sheet to its empty state. Each
 * sheet method follows the same steps: remember the sheet's ProtectContents flag, unprotect,
 * delete validation and special cells, clear values and comments, lock or unlock rows per symbol,
 * re-add the checkboxes, then restore protection. Several sheets also repaint their cells with
 * ColorCellsByLock after protection is restored.
 */
using System;
using System.Linq;
using SpreadsheetGear;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PluLib;

namespace Sysatro.Edsim
{
    public partial class MainForm
    {
        // =========================================================================================
        // Worksheets data methods
        // =========================================================================================
        void ExecuteSheetAction(TObject aObject, Boolean All=true)
        { string[] ObjectData = { "Substance", "Descriptor", "ModelExperiment" };

          // The inner if is the body of the outer one, so the early return happens only when the
          // object is new (or null) and the active sheet is not Substance, Descriptor or
          // ModelExperiment; when the same non-null object is passed again, any sheet goes on to
          // the switch.
          if (modelInfo.Object != aObject || modelInfo.Object==null)
          if (!ObjectData.Contains(workbookView.ActiveSheet.Name)) return;

          // BeginUpdate is paired with EndUpdate in the finally block, so the view resumes
          // repainting even if a loader throws.
          workbookView.BeginUpdate();
          try
          { workbookView.CancelEdit();
                switch (workbookView.ActiveSheet.Name)
                { case "Substance": LoadObjectDetails(aObject, All); break;
                  case "Assumption": LoadObservations(aObject, All); break;
                  case "Descriptor": LoadCorrelations(aObject, All); break;
                  case "Method": LoadSymbolSettings(aObject, All); break;
                  case "Output": LoadParameters(aObject, All); break;
                  case "Input": LoadInputs(aObject, All); break;
                  case "Parameter": LoadOptConstants(aObject, All); break;
                  case "Variable": LoadExternalNames(aObject, All); break;
                  case "ModelExperiment": LoadSimSettings(All); break;
                  case "Fit": LoadFitSettings(All); break;
                  // The Settings sheet is the one case whose action saves instead of loads.
                  case "Settings": SaveAppSettings(All); break;
              }
          }
          finally 
          { RebuildFieldList();
              workbookView.EndUpdate();
          }
        }

        void ResetWorksheet()
        { ShowValidationStatus(null);
          // The object is cleared before the sheets are rebuilt, so PopulateMainSheet sees
          // modelInfo.Object as null and leaves the scroll row alone.
          modelInfo.Object = null;

          workbookView.BeginUpdate();
          try
          { PopulateMainSheet(null);
            SetupNumericSheet(null);
            SetupCheckBoxSheet(null);
            SetupSymbolSheet(null);
            SetupParameterSheet(null);
            SetupFlagSheet(null);
            SetupReadOnlySheet(null);
            ResetInputSheet(null);
          }
          finally
          { workbookView.EndUpdate();
          }
        }

        /// <summary>
        /// Wipes the Substance sheet's header row, special cells and the validation lists in its
        /// fixed ranges.
        /// </summary>
        void ClearInputSheet()
        { IWorkbook iwb = workbookView.ActiveWorkbook;
          IWorksheet ws = iwb.Worksheets["Substance"];
          Boolean wsProtect = ws.ProtectContents; ws.ProtectContents = false;

          ws.Range["B4:O4"].ClearContents();
          SpecialCells.RemoveSpecialCells(ws.Range["B70:H146"]);
          // Offset(0, 2) from B12 targets D12.
          ws.Range["B12"].Offset(0, 2).Validation.Delete();
          ws.Range[@"B16:B17,B25:B47"].Validation.Delete();
          ws.Range[@"C25:C27,B151:B153"].Validation.Delete();
          ws.Range[@"B8:O8"].Validation.Delete();
          ws.Range[@"B20:O20"].Validation.Delete();

          ws.ProtectContents = wsProtect;
        }

        /// <summary>
        /// Clears values and special cells on the Assumption sheet's table area, B77 through G1000.
        /// </summary>
        void ClearSheetContents()
        {
            IWorkbook iwb = workbookView.ActiveWorkbook;
            IWorksheet ws = iwb.Worksheets["Assumption"];
            Boolean wsProtect = ws.ProtectContents; ws.ProtectContents = false;

            ws.Range["B77:G1000"].ClearContents();
            SpecialCells.RemoveSpecialCells(ws.Range["B77:G1000"]);

            ws.ProtectContents = wsProtect;
        }

        /// <summary>
        /// Removes only the special cells in B503:H579 of the Substance sheet; cell values are left
        /// in place.
        /// </summary>
        void RemoveSpecialCellsFromSheet()
        {   IWorkbook iwb = workbookView.ActiveWorkbook;
            IWorksheet ws = iwb.Worksheets["Substance"];
            Boolean wsProtect = ws.ProtectContents; ws.ProtectContents = false;

            SpecialCells.RemoveSpecialCells(ws.Range["B503:H579"]);

            ws.ProtectContents = wsProtect;
        }

        /// <summary>
        /// Resets the Descriptor sheet and, for a non-null object, unlocks only the cells the
        /// object allows to be edited.
        /// </summary>
        void PopulateMainSheet(TObject aObject = null)
        {
            IWorkbook iwb = workbookView.ActiveWorkbook;
            IWorksheet ws = iwb.Worksheets["Descriptor"];
            Boolean wsProtect = ws.ProtectContents; ws.ProtectContents = false;

            // Validation and special cells are removed before the values are cleared, so the
            // cleared cells carry no leftover dropdowns or controls.
            ws.UsedRange.Validation.Delete();
            SpecialCells.RemoveSpecialCells(ws.Range["B72:O311"]);
            ws.Range["B72:T91"].ClearContents();
            ws.Range["B4:O4"].ClearContents();
            ws.Range["B6:O69"].ClearContents();
            ws.Range["B72:O72"].Interior.Color = Colors.White;
            // Rows 70 and 71 are hidden by setting their height to zero; Offset(1, 0) from A70 is
            // A71.
            ws.Range["A70"].Offset(0, 0).RowHeight = 0d;
            ws.Range["A70"].Offset(1, 0).RowHeight = 0d;
            ws.Range["B4:O69"].ClearComments();
            if (modelInfo.Object != null) ws.WindowInfo.ScrollRow = 100;

            if (aObject != null)
            { ws.Range["B4:O4"].Locked = aObject.FixedSubstance;
              ws.Range["B6:O6"].Locked = aObject.FixedSubstance;
              if (aObject.Substance == null)
              { ws.Range["B4"].Value = "No substance is assigned";
                ws.Range["B6"].Value = "Assign a substance first";
              }
              // Methods are editable only if the object has a "Method" method and at least one
              // method object name exists; events need any of "Event", "Dosing" or "Schedule".
              Boolean EditableMethods = aObject.hasMethod("Method") && GetMethodObjectNames().Count > 0;
              Boolean EditableEvents = aObject.hasMethod("Event") || aObject.hasMethod("Dosing") || aObject.hasMethod("Schedule");
              ws.Range["B8:O8"].Locked = !EditableMethods;
              ws.Range["B10:O10"].Locked = !EditableEvents;
              if (EditableEvents)
              { Int32 rRead = 0;
                foreach (TSymbol s in GetEventConstants(aObject))
                { ws.Range["B10"].Offset(1, rRead).Locked = false;
                  rRead++;
                }
              }
            }
            else
            { ws.Range["B8:O8"].Locked = true;
              ws.Range["B10:O10"].Locked = true;
            }

            // Protection is restored before coloring so ColorCellsByLock works from the final
            // Locked flags.
            ws.ProtectContents = wsProtect;
            ColorCellsByLock(ws.Range["B1:O100"]);
        }

        /// <summary>
        /// Clears the Method sheet and marks C77:G220 as numeric cells bounded by -1E100 and 1E100.
        /// </summary>
        void SetupNumericSheet(TObject aObject = null)
        { IWorkbook iwb = workbookView.ActiveWorkbook;
          IWorksheet ws = iwb.Worksheets["Method"];
          Boolean wsProtect = ws.ProtectContents; ws.ProtectContents = false;

          ws.UsedRange.Validation.Delete();
          ws.Range["B3:O3"].ClearContents();
          ws.Range["B5:O74"].ClearContents();
          ws.Range["B5:O74"].Locked = false;
          ws.Range["B3:O3"].Locked = true;
          ws.Range["B76"].WrapText = false;
          // The numeric special cells are re-added after validation was deleted from the used
          // range just above.
          SpecialCells.AddNumeric(ws.Range["C77:G220"],false,-1E100,1E100);
                
          ws.ProtectContents = wsProtect;
          ColorCellsByLock(SpecialCells.UsedRange(ws.Range["B1"]));        
        }

        /// <summary>
        /// Blanks the ModelExperiment sheet's table while keeping the two option checkboxes at B75
        /// and C75 in their current state.
        /// </summary>
        void SetupCheckBoxSheet(TObject aObject = null)
        { IWorkbook iwb = workbookView.ActiveWorkbook;
          IWorksheet ws = iwb.Worksheets["ModelExperiment"];
          Boolean wsProtect = ws.ProtectContents; ws.ProtectContents = false;

          // The range and both checkbox states are read before anything is cleared, so the user's
          // choices can be put back when the checkboxes are recreated.
          IRange rng = SpecialCells.UsedRange(ws.Range["B77"]);
          Boolean FirstOption = SpecialCells.GetCheckBox(ws.Range["B75"]);
          Boolean SecondOption = SpecialCells.GetCheckBox(ws.Range["C75"]);

          ws.UsedRange.Validation.Delete();
          rng.ClearComments();
          rng.Value = null;
          rng.Locked = true;
          rng.Interior.Color = Colors.White;

          SpecialCells.AddCheckBox(ws.Range["B75"], FirstOption, true);
          SpecialCells.AddCheckBox(ws.Range["C75"], SecondOption, true);

          ws.ProtectContents = wsProtect;
        }

        void SetupSymbolSheet(TObject aObject = null)
        {
          IWorkbook iwb = workbookView.ActiveWorkbook;
          IWorksheet ws = iwb.Worksheets["Input"];
          Boolean wsProtect = ws.ProtectContents; ws.ProtectContents = false;

          // Both checkbox states are read before the special cells in B108:H500 are removed, so
          // they can be restored afterwards.
          Boolean AddCIndicators = SpecialCells.GetCheckBox(ws.Range["B110"]);
          Boolean ShowSplineData = SpecialCells.GetCheckBox(ws.Range["C110"]);
                
          // Offset(-1, 1) from C110 writes the mode label into D109.
          ws.Range["C110"].Offset(-1, 1).Value = (ShowSplineData ? "2. Spline" : "1. Value");
          SpecialCells.RemoveSpecialCells(ws.Range["B108:H500"]);

          ws.UsedRange.Validation.Delete(); 

          IRange rng = SpecialCells.UsedRange(ws.Range["B108:H108"]);
          rng.ClearComments();
          rng.Value = null;
          rng.Locked = true;

          if (aObject != null)

          { Int32 rRead = 0; 
                // Each symbol takes one row starting at 109; for the first symbol, B109:F109
                // shifted one column locks or unlocks C109:G109 by ReadOnly, and E109 shifted
                // three columns unlocks H109.
                foreach (TSymbol s in GetSymbols(aObject, AddCIndicators, true))
                { ws.Range["B109:F109"].Offset(rRead, 1).Locked = s.ReadOnly;
                    ws.Range["E109"].Offset(rRead, 3).Locked = false;
                    ws.Range["K109"].Offset(rRead, 13).Locked = false;
                    ws.Range["M109"].Offset(rRead, 15).Locked = false;
                    ws.Range["O109"].Offset(rRead, 17).Locked = false;
                    ws.Range["Q109"].Offset(rRead, 19).Locked = false;
                    ws.Range["S109"].Offset(rRead, 21).Locked = false;
                    rRead++;
                }
            }

          // Checkboxes are recreated after the clearing above with the states captured at the
          // start.
          SpecialCells.AddCheckBox(ws.Range["B110"], AddCIndicators, true);
          SpecialCells.AddCheckBox(ws.Range["C110"], ShowSplineData, true);

          ws.ProtectContents = wsProtect;

         ColorCellsByLock(SpecialCells.UsedRange(ws.Range["B108"])); 
        }

        void SetupParameterSheet(TObject aObject = null)
        {   IWorkbook iwb = workbookView.ActiveWorkbook;
            IWorksheet ws = iwb.Worksheets["Output"];

            Boolean wsProtect = ws.ProtectContents; ws.ProtectContents = false;

            Boolean AddCIndicators = SpecialCells.GetCheckBox(ws.Range["C72"]);
            Boolean InSeparateTable = SpecialCells.GetCheckBox(ws.Range["B72"]);
                
            // Offset(-1, 1) and Offset(-1, 3) from B72 are C71 and E71; E71's text and its cell
            // comment switch with the "In Separate Table" checkbox.
            ws.Range["B72"].Offset(-1, 1).Value = (!InSeparateTable ? "Normal" : "In Separate Table");
            ws.Range["B72"].Offset(-1, 3).Value = (!InSeparateTable ? "Values are both numeric and plotted" : "Values can be numeric as well as string");
            ws.Range["B72"].Offset(-1, 3).Comment.Shape.TextFrame.Characters.Text = (!InSeparateTable ? "Note: \nOutput can be numeric as well as string; "+
            "string output are exported to ExpBook 'OutData' unit. \nString output cannot be used in  "+
            "'Methods' or in 'Output' itself, but they can be exported as output of your 'Experiment-ExpBook'. "+
            "\nPresent or future usage of string output depends on Output type: standard, BSE, MRA or Dos & Heal"
            : "\nNote: \nOutput is numeric when standard and plotted; " +
            "output is string in MRA, BSE and DosHeal: string output are collected to ExpBook 'OutData'; " +
            "string output is not plotted; " +
            "string output cannot be used in 'Methods' or in 'Output' itself; " +
            "they can be exported as output of your 'Experiment-ExpBook'. ");
            SpecialCells.RemoveSpecialCells(ws.Range["B506:H2011"]);

            ws.UsedRange.Validation.Delete(); 

            IRange rng = SpecialCells.UsedRange(ws.Range["B506:H506"]);
            rng.ClearComments();
            rng.Value = null;
            rng.Locked = true;
            rng.Interior.Color = Colors.White;
            
            if (aObject != null)
            { Int32 rRead = 0; TParameter p;
                // Every symbol returned here is cast to TParameter, so any other symbol type would
                // throw InvalidCastException.
                foreach (TSymbol s in GetObjectSymbols(aObject, AddCIndicators))
                { p = (TParameter)s;
                    // Rows start at 507; the third symbol (rRead = 2) sets C509:G509 locked when
                    // it is read-only.
                    ws.Range["B507:F507"].Offset(rRead, 1).Locked = s.ReadOnly;
                    ws.Range["D507"].Offset(rRead, 3).Locked = s.ReadOnly;
                    ws.Range["F507"].Offset(rRead, 5).Locked = false;
                    ws.Range["L507"].Offset(rRead, 11).Locked = s.ReadOnly;
                    // This column is editable only when the parameter's ScalerFormat is at least 2
                    // and the symbol is not read-only, for example format 1 stays locked.
                    ws.Range["N507"].Offset(rRead, 13).Locked = (p.ScalerFormat < 2 || s.ReadOnly);
                    ws.Range["P507"].Offset(rRead, 15).Locked = s.ReadOnly;
                    ws.Range["R507"].Offset(rRead, 17).Locked = s.ReadOnly;
                    rRead++;
                }
            }

            SpecialCells.AddCheckBox(ws.Range["C72"], AddCIndicators,true);
            SpecialCells.AddCheckBox(ws.Range["B72"], InSeparateTable, true);

            ws.ProtectContents = wsProtect;

            // Coloring runs after protection is restored, over the used range found from B506.
            ColorCellsByLock(SpecialCells.UsedRange(ws.Range["B506"]));
        }

        /// <summary>
        /// Resets the Parameter sheet and unlocks one row per sorted symbol, keeping the checkbox
        /// at B108.
        /// </summary>
        void SetupFlagSheet(TObject aObject = null)
        {
          IWorkbook iwb = workbookView.ActiveWorkbook;
          IWorksheet ws = iwb.Worksheets["Parameter"];
          Boolean wsProtect = ws.ProtectContents; ws.ProtectContents = false;

          Boolean AddCIndicators = SpecialCells.GetCheckBox(ws.Range["B108"]);

          ws.UsedRange.Validation.Delete(); 

          IRange rng = SpecialCells.UsedRange(ws.Range["B106:J106"]);
          rng.ClearComments();
          rng.Value = null;
          rng.Locked = true;
          rng.Interior.Color = Colors.White;

          if (aObject != null)

          { Int32 rRead = 0;
                foreach (TSymbol s in GetSortedSymbols(aObject, AddCIndicators))
                { ws.Range["B107:E107"].Offset(rRead, 1).Locked = s.ReadOnly;
                    ws.Range["D107"].Offset(rRead, 3).Locked = false;
                    rRead++;
                }
            }

          SpecialCells.AddCheckBox(ws.Range["B108"], AddCIndicators,true);

          ws.ProtectContents = wsProtect;

          ColorCellsByLock(SpecialCells.UsedRange(ws.Range["B106"])); 
        }

        /// <summary>
        /// Resets the Variable sheet and, per sorted typed symbol, sets only columns C:F of its row
        /// by the symbol's ReadOnly flag.
        /// </summary>
        void SetupReadOnlySheet(TObject aObject = null)
        {
            IWorkbook iwb = workbookView.ActiveWorkbook;
            IWorksheet ws = iwb.Worksheets["Variable"];
            Boolean wsProtect = ws.ProtectContents; ws.ProtectContents = false;

            Boolean AddCIndicators = SpecialCells.GetCheckBox(ws.Range["B74"]);

            ws.UsedRange.Validation.Delete(); 

            IRange rng = SpecialCells.UsedRange(ws.Range["B72:J72"]);
            rng.ClearComments();
            rng.Value = null;
            rng.Locked = true;
            rng.Interior.Color = Colors.White;

            if (aObject != null)

            { Int32 rRead = 0;
                foreach (TSymbol s in GetSortedTypedSymbols(aObject, AddCIndicators))
                { ws.Range["B73:E73"].Offset(rRead, 1).Locked = s.ReadOnly;
                    rRead++;
                }
            }

            SpecialCells.AddCheckBox(ws.Range["B74"], AddCIndicators,true);

            ws.ProtectContents = wsProtect;

            ColorCellsByLock(SpecialCells.UsedRange(ws.Range["B72"])); 
        }
    }
}

/*
 * Refreshes the symbol worksheets and the analysis-settings worksheet of the form's workbook from
 * a model object and the current model info. Each Populate method follows the same sequence. It
 * resolves the target sheet, by a localized name when none is passed, and lifts content
 * protection. It reads the sheet's toggle cells, then clears and locks the block below a shared
 * anchor cell. It unlocks chosen columns row by row for each symbol from the matching Get method,
 * and finally rewrites the toggles and restores protection before ApplyLockedShading runs on that
 * block. WriteAnalysisSettings instead copies simulation and plot settings into fixed cells and
 * attaches check boxes, numeric bounds and list boxes to them.
 */
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.PluLib;
using SpreadsheetGear;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Sysatro.Edsim
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Sets the lock state of one row per symbol from GetVariables(a, checkBox, true). With a
        /// null a, the block is only cleared and left fully locked. A worksheet passed in is used
        /// instead of the sheet looked up by localized name.
        /// </summary>
        private void PopulateFullSymbolSheet(TObject a = null, IWorksheet worksheet = null)
        {
            worksheet ??= workbookView.ActiveWorkbook.Worksheets[Localization.StringLookup.GetString(12774)];
            // The original protection flag is kept so it can be put back at the end. All lock
            // changes below are made while protection is off.
            bool protectContents = worksheet.ProtectContents;
            worksheet.ProtectContents = false;
            // Both toggle values are read before the special cells and validation are cleared, and
            // are passed back to AddCheckBox near the end, so their state carries across the
            // rebuild. checkBox filters the symbol list; checkBox2 only picks header text.
            bool checkBox = Sysatro.Edsim.PluLib.SpecialCells.GetCheckBox(worksheet.Range[Localization.StringLookup.GetString(12950)]);
            bool checkBox2 = Sysatro.Edsim.PluLib.SpecialCells.GetCheckBox(worksheet.Range[Localization.StringLookup.GetString(12960)]);
            // The header cell is one row above the anchor and one column to its right, which puts
            // it above the first data column that the loop locks or unlocks.
            worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(-1, 1).Value = (!checkBox2 ? Localization.StringLookup.GetString(5706) : Localization.StringLookup.GetString(13476));
            Sysatro.Edsim.PluLib.SpecialCells.RemoveSpecialCells(worksheet.Range[Localization.StringLookup.GetString(13088)]);
            worksheet.UsedRange.Validation.Delete();
            // The block returned by UsedRange for the anchor loses its comments and values and
            // becomes locked, so every cell starts locked and empty before the loop unlocks
            // selected ones.
            IRange iRange = Sysatro.Edsim.PluLib.SpecialCells.UsedRange(worksheet.Range[Localization.StringLookup.GetString(12876)]);
            iRange.ClearComments();
            iRange.Value = null;
            iRange.Locked = true;
            if (a != null)
            {
                // num is the row offset from the anchor, one row per symbol in enumeration order.
                // For example, the third symbol (num = 2) sets Offset(2, 13), two rows down and
                // thirteen columns right of the anchor.
                int num = 0;
                foreach (TSymbol item in GetVariables(a, checkBox, true))
                {
                    // Column 1 follows the symbol's ReadOnly flag. Column 3 and columns 13 through
                    // 25 in steps of two are unlocked for every listed symbol.
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 1).Locked = item.ReadOnly;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 3).Locked = false;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 13).Locked = false;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 15).Locked = false;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 17).Locked = false;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 19).Locked = false;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 21).Locked = false;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 23).Locked = false;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 25).Locked = false;
                    num++;
                }
            }
            // The toggles are written back with the values captured before clearing.
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(12950)], checkBox, true);
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(12960)], checkBox2, true);
            // Protection is restored before ApplyLockedShading, which receives the same anchor
            // block with its final lock states.
            worksheet.ProtectContents = protectContents;
            ApplyLockedShading(Sysatro.Edsim.PluLib.SpecialCells.UsedRange(worksheet.Range[Localization.StringLookup.GetString(12876)]));
        }

        /// <summary>
        /// Same rebuild for the parameter list. Here two header cells and a header comment switch
        /// on checkBox2, the block's fill is reset to white, and per-row locks depend on each
        /// parameter's ReadOnly and ScalerFormat.
        /// </summary>
        private void PopulateSymbolSheetWithComments(TObject a = null, IWorksheet worksheet = null)
        {
            worksheet ??= workbookView.ActiveWorkbook.Worksheets[Localization.StringLookup.GetString(12784)];
            bool protectContents = worksheet.ProtectContents;
            worksheet.ProtectContents = false;
            bool checkBox = Sysatro.Edsim.PluLib.SpecialCells.GetCheckBox(worksheet.Range[Localization.StringLookup.GetString(12950)]);
            bool checkBox2 = Sysatro.Edsim.PluLib.SpecialCells.GetCheckBox(worksheet.Range[Localization.StringLookup.GetString(12960)]);
            worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(-1, 1).Value = (!checkBox2 ? Localization.StringLookup.GetString(5706) : Localization.StringLookup.GetString(13476));
            // The second header sits two columns to the right of the first, above column offset 3.
            // Its text and its comment text are both chosen by checkBox2.
            worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(-1, 3).Value = (!checkBox2 ? Localization.StringLookup.GetString(13504) : Localization.StringLookup.GetString(13496));
            worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(-1, 3).Comment.Shape.TextFrame.Characters.Text = ((!checkBox2) ? Localization.StringLookup.GetString(13574) : Localization.StringLookup.GetString(13512));
            Sysatro.Edsim.PluLib.SpecialCells.RemoveSpecialCells(worksheet.Range[Localization.StringLookup.GetString(13088)]);
            worksheet.UsedRange.Validation.Delete();
            IRange range = Sysatro.Edsim.PluLib.SpecialCells.UsedRange(worksheet.Range[Localization.StringLookup.GetString(12876)]);
            range.ClearComments();
            range.Value = null;
            range.Locked = true;
            // The fill of the whole block is reset to white before the locks are recomputed and
            // ApplyLockedShading runs.
            range.Interior.Color = Colors.White;
            if (a != null)
            {
                int num = 0;
                foreach (TSymbol item in GetParameters(a, checkBox))
                {
                    // Items from GetParameters are cast to TParameter; an item of any other type
                    // throws InvalidCastException here.
                    TParameter tParameter = (TParameter)item;
                    // Columns 5, 19 and 21 are unlocked for every parameter. Columns 1, 3, 11, 15
                    // and 17 follow ReadOnly.
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 1).Locked = tParameter.ReadOnly;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 3).Locked = tParameter.ReadOnly;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 5).Locked = false;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 11).Locked = tParameter.ReadOnly;
                    // Column 13 stays locked when ScalerFormat is below 2 or the parameter is
                    // read-only. ScalerFormat 1 with ReadOnly false locks it; ScalerFormat 2 with
                    // ReadOnly false unlocks it.
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 13).Locked = (tParameter.ScalerFormat < 2 || tParameter.ReadOnly);
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 15).Locked = tParameter.ReadOnly;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 17).Locked = tParameter.ReadOnly;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 19).Locked = false;
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 21).Locked = false;
                    num++;
                }
            }
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(12950)], checkBox, true);
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(12960)], checkBox2, true);
            worksheet.ProtectContents = protectContents;
            ApplyLockedShading(Sysatro.Edsim.PluLib.SpecialCells.UsedRange(worksheet.Range[Localization.StringLookup.GetString(12876)]));
        }

        /// <summary>
        /// Runs only when GetFlag(388) is set; otherwise it returns without touching any sheet, not
        /// even resolving the default worksheet. Only one toggle is read, and no special cells are
        /// removed on this sheet.
        /// </summary>
        private void PopulateReducedSymbolSheet(TObject a = null, IWorksheet worksheet = null)
        {
            if (Localization.StringLookup.GetFlag(388))
            {
                worksheet ??= workbookView.ActiveWorkbook.Worksheets[Localization.StringLookup.GetString(12794)];
                bool protectContents = worksheet.ProtectContents;
                worksheet.ProtectContents = false;
                bool checkBox = Sysatro.Edsim.PluLib.SpecialCells.GetCheckBox(worksheet.Range[Localization.StringLookup.GetString(12950)]);
                worksheet.UsedRange.Validation.Delete();
                IRange range = Sysatro.Edsim.PluLib.SpecialCells.UsedRange(worksheet.Range[Localization.StringLookup.GetString(12876)]);
                range.ClearComments();
                range.Value = null;
                range.Locked = true;
                range.Interior.Color = Colors.White;
                if (a != null)
                {
                    int num = 0;
                    foreach (TSymbol item in GetConstants(a, checkBox))
                    {
                        // For each constant, column 1 follows ReadOnly, and columns 3, 5 and 7 are
                        // always unlocked.
                        worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 1).Locked = item.ReadOnly;
                        worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 3).Locked = false;
                        worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 5).Locked = false;
                        worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 7).Locked = false;
                        num++;
                    }
                }
                Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(12950)], checkBox, true);
                worksheet.ProtectContents = protectContents;
                ApplyLockedShading(Sysatro.Edsim.PluLib.SpecialCells.UsedRange(worksheet.Range[Localization.StringLookup.GetString(12876)]));
            }
        }

        /// <summary>
        /// Rebuilds its sheet from GetOptionalConstants in the same way. Only column 1 is changed
        /// in the loop, following each symbol's ReadOnly flag, so every other cell of the block
        /// stays locked.
        /// </summary>
        private void PopulateOptionalSymbolSheet(TObject a = null, IWorksheet worksheet = null)
        {
            worksheet ??= workbookView.ActiveWorkbook.Worksheets[Localization.StringLookup.GetString(12804)];
            bool protectContents = worksheet.ProtectContents;
            worksheet.ProtectContents = false;
            bool checkBox = Sysatro.Edsim.PluLib.SpecialCells.GetCheckBox(worksheet.Range[Localization.StringLookup.GetString(12950)]);
            worksheet.UsedRange.Validation.Delete();
            IRange range = Sysatro.Edsim.PluLib.SpecialCells.UsedRange(worksheet.Range[Localization.StringLookup.GetString(12876)]);
            range.ClearComments();
            range.Value = null;
            range.Locked = true;
            range.Interior.Color = Colors.White;
            if (a != null)
            {
                int num = 0;
                foreach (TSymbol item in GetOptionalConstants(a, checkBox))
                {
                    worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 1).Locked = item.ReadOnly;
                    num++;
                }
            }
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(12950)], checkBox, true);
            worksheet.ProtectContents = protectContents;
            ApplyLockedShading(Sysatro.Edsim.PluLib.SpecialCells.UsedRange(worksheet.Range[Localization.StringLookup.GetString(12876)]));
        }

        /// <summary>
        /// Runs only when GetFlag(396) is set. Validation is not deleted on this sheet, and column
        /// 1 is unlocked only for symbols whose ExtFix is false.
        /// </summary>
        private void PopulateExtFixSymbolSheet(TObject a = null, IWorksheet worksheet = null)
        {
            if (Localization.StringLookup.GetFlag(396))
            {
                worksheet ??= workbookView.ActiveWorkbook.Worksheets[Localization.StringLookup.GetString(12814)];
                bool protectContents = worksheet.ProtectContents;
                worksheet.ProtectContents = false;
                bool checkBox = Sysatro.Edsim.PluLib.SpecialCells.GetCheckBox(worksheet.Range[Localization.StringLookup.GetString(12950)]);
                IRange range = Sysatro.Edsim.PluLib.SpecialCells.UsedRange(worksheet.Range[Localization.StringLookup.GetString(12876)]);
                range.ClearComments();
                range.Value = null;
                range.Locked = true;
                range.Interior.Color = Colors.White;
                if (a != null)
                {
                    int num = 0;
                    foreach (TSymbol item in GetExternals(a, checkBox))
                    {
                        if (!item.ExtFix)
                        {
                            worksheet.Range[Localization.StringLookup.GetString(12876)].Offset(num, 1).Locked = false;
                        }
                        // num advances for every symbol, fixed or not. Each row therefore stays
                        // aligned with the symbol's position in GetExternals even when nothing on
                        // that row is unlocked.
                        num++;
                    }
                }
                Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(12950)], checkBox, true);
                worksheet.ProtectContents = protectContents;
                ApplyLockedShading(Sysatro.Edsim.PluLib.SpecialCells.UsedRange(worksheet.Range[Localization.StringLookup.GetString(12876)]));
            }
        }

        /// <summary>
        /// Writes the model's Tend, SimSet and PlotSet values into the analysis sheet, then
        /// attaches input controls. ClearInputSheet runs first, and the sheet's protection flag is
        /// saved, lifted and restored around all writes.
        /// </summary>
        private void WriteAnalysisSettings()
        {
            ClearInputSheet();
            IWorksheet worksheet = workbookView.ActiveWorkbook.Worksheets[Localization.StringLookup.GetString(5138)];
            TSystem sys = modelInfo.SystemInfo;
            SimSet simSet = modelInfo.SimSet;
            TPlotSet plotSet = modelInfo.PlotSet;
            bool protectContents = worksheet.ProtectContents;
            worksheet.ProtectContents = false;
            // The unit list box is attached one column to the right of the Tend cell before any
            // value is written. The Tend cell itself gets the numeric UnitValue, and the list box
            // cell gets the unit's Name.
            Sysatro.Edsim.PluLib.SpecialCells.AddListbox(worksheet.Range[Localization.StringLookup.GetString(12888)].Offset(0, 2), GetUnitNames(sys.Tend), "", null);
            worksheet.Range[Localization.StringLookup.GetString(12888)].Offset(0, 2).Validation.ErrorTitle = Localization.StringLookup.GetString(12970);
            worksheet.Range[Localization.StringLookup.GetString(12888)].Value = ((TSymbol)sys.Tend).UnitValue;
            worksheet.Range[Localization.StringLookup.GetString(12888)].Offset(0, 2).Value = ((TSymbol)sys.Tend).Unit.Name;
            worksheet.Range[Localization.StringLookup.GetString(13628)].Value = simSet.Xres;
            worksheet.Range[Localization.StringLookup.GetString(13640)].Value = simSet.dXint;
            worksheet.Range[Localization.StringLookup.GetString(13654)].Value = simSet.dXfac;
            worksheet.Range[Localization.StringLookup.GetString(13668)].Value = simSet.Yerr;
            worksheet.Range[Localization.StringLookup.GetString(13680)].Value = simSet.Xerr;
            worksheet.Range[Localization.StringLookup.GetString(13692)].Value = simSet.Profile.Tdal;
            worksheet.Range[Localization.StringLookup.GetString(13710)].Value = simSet.Profile.Ttop;
            worksheet.Range[Localization.StringLookup.GetString(13724)].Value = plotSet.Xfont;
            worksheet.Range[Localization.StringLookup.GetString(13738)].Value = plotSet.Yfont;
            worksheet.Range[Localization.StringLookup.GetString(13752)].Value = plotSet.CIRange;
            worksheet.Range[Localization.StringLookup.GetString(13770)].Value = plotSet.CIBrightness;
            worksheet.Range[Localization.StringLookup.GetString(13798)].Value = plotSet.CIWeight;
            // A null Xvar or Yvar writes null, so an earlier selection does not remain in the
            // cell.
            if (plotSet.Xvar != null)
            {
                worksheet.Range[Localization.StringLookup.GetString(13150)].Value = ((TSymbol)plotSet.Xvar).FullName;
            }
            else
            {
                worksheet.Range[Localization.StringLookup.GetString(13150)].Value = null;
            }
            if (plotSet.Yvar != null)
            {
                worksheet.Range[Localization.StringLookup.GetString(13162)].Value = ((TSymbol)plotSet.Yvar).FullName;
            }
            else
            {
                worksheet.Range[Localization.StringLookup.GetString(13162)].Value = null;
            }
            // Choice cells are filled by splitting the cell's existing validation list (Formula1)
            // on the culture's list separator, where each separator character splits. The list is
            // indexed with the enum's integer value; for example, a three-entry list with
            // IntMethod equal to 1 yields the second entry. A value at or past the entry count
            // throws IndexOutOfRangeException.
            char[] separator = culture.TextInfo.ListSeparator.ToCharArray();
            worksheet.Range[Localization.StringLookup.GetString(13818)].Value = worksheet.Range[Localization.StringLookup.GetString(13818)].Validation.Formula1.Split(separator)[(int)simSet.IntMethod];
            worksheet.Range[Localization.StringLookup.GetString(13840)].Value = worksheet.Range[Localization.StringLookup.GetString(13840)].Validation.Formula1.Split(separator)[(int)simSet.Preset.DetectPeak];
            worksheet.Range[Localization.StringLookup.GetString(13864)].Value = worksheet.Range[Localization.StringLookup.GetString(13864)].Validation.Formula1.Split(separator)[(int)simSet.Preset.DetectLevel];
            // Each boolean preset and plot flag is placed on its own cell through AddCheckBox,
            // with its current value.
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(13890)], simSet.Preset.NormOutput, false);
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(13914)], simSet.Preset.ObsOutput, false);
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(13936)], simSet.Preset.EventOutput, false);
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(13962)], simSet.Preset.UseProfile, false);
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(13986)], plotSet.Xlog, false);
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(13998)], plotSet.Ylog, false);
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(14010)], plotSet.Xgrid, false);
            Sysatro.Edsim.PluLib.SpecialCells.AddCheckBox(worksheet.Range[Localization.StringLookup.GetString(14024)], plotSet.Ygrid, false);
            // Numeric bounds are attached after the values are written. For example, the Xres cell
            // takes 100 to 10000, both font cells take 6 to 96, and the CIRange cell takes 90 to
            // 99.9. The four cells given -1E+100 to 1E+100 are practically unbounded.
            Sysatro.Edsim.PluLib.SpecialCells.AddNumeric(worksheet.Range[Localization.StringLookup.GetString(13628)], false, 100.0, 10000.0);
            Sysatro.Edsim.PluLib.SpecialCells.AddNumeric(worksheet.Range[Localization.StringLookup.GetString(13640)], true, -1E+100, 1E+100);
            Sysatro.Edsim.PluLib.SpecialCells.AddNumeric(worksheet.Range[Localization.StringLookup.GetString(13654)], true, -1E+100, 1E+100);
            Sysatro.Edsim.PluLib.SpecialCells.AddNumeric(worksheet.Range[Localization.StringLookup.GetString(13668)], true, -1E+100, 1E+100);
            Sysatro.Edsim.PluLib.SpecialCells.AddNumeric(worksheet.Range[Localization.StringLookup.GetString(13680)], true, -1E+100, 1E+100);
            Sysatro.Edsim.PluLib.SpecialCells.AddNumeric(worksheet.Range[Localization.StringLookup.GetString(13692)], false, -100.0, 100.0);
            Sysatro.Edsim.PluLib.SpecialCells.AddNumeric(worksheet.Range[Localization.StringLookup.GetString(13710)], false, 0.0, 100.0);
            Sysatro.Edsim.PluLib.SpecialCells.AddNumeric(worksheet.Range[Localization.StringLookup.GetString(13724)], false, 6.0, 96.0);
            Sysatro.Edsim.PluLib.SpecialCells.AddNumeric(worksheet.Range[Localization.StringLookup.GetString(13738)], false, 6.0, 96.0);
            Sysatro.Edsim.PluLib.SpecialCells.AddNumeric(worksheet.Range[Localization.StringLookup.GetString(13752)], false, 90.0, 99.9);
            Sysatro.Edsim.PluLib.SpecialCells.AddNumeric(worksheet.Range[Localization.StringLookup.GetString(13770)], false, -1.0, 1.0);
            // This bound of 1 to 10 goes on a cell that this method writes no value to.
            Sysatro.Edsim.PluLib.SpecialCells.AddNumeric(worksheet.Range[Localization.StringLookup.GetString(14038)], false, 1.0, 10.0);
            // The event object's name is written only when the object is set and its name is still
            // in GetMethodObjectNames(). Otherwise this method leaves the cell unwritten.
            if (simSet.Profile.EventObject != null && GetMethodObjectNames().Contains(simSet.Profile.EventObject.Name))
            {
                worksheet.Range[Localization.StringLookup.GetString(13100)].Value = simSet.Profile.EventObject.Name;
            }
            // The profile variable is written only when it is set and its FullName is in
            // GetVariableNames(true). Otherwise the cell is not written here.
            if (simSet.Profile.ProfileVar != null && GetVariableNames(true).Contains(((TSymbol)simSet.Profile.ProfileVar).FullName))
            {
                worksheet.Range[Localization.StringLookup.GetString(13126)].Value = ((TSymbol)simSet.Profile.ProfileVar).FullName;
            }
            // List boxes for the event object, profile variable and axis variables are attached
            // after their selections are written. The event list passes an empty string where the
            // other three pass a localized string.
            Sysatro.Edsim.PluLib.SpecialCells.AddListbox(worksheet.Range[Localization.StringLookup.GetString(13100)], GetMethodObjectNames(), "", true);
            Sysatro.Edsim.PluLib.SpecialCells.AddListbox(worksheet.Range[Localization.StringLookup.GetString(13126)], GetVariableNames(false), Localization.StringLookup.GetString(14058), true);
            Sysatro.Edsim.PluLib.SpecialCells.AddListbox(worksheet.Range[Localization.StringLookup.GetString(13150)], GetVariableNames(true), Localization.StringLookup.GetString(14070), true);
            Sysatro.Edsim.PluLib.SpecialCells.AddListbox(worksheet.Range[Localization.StringLookup.GetString(13162)], GetVariableNames(false), Localization.StringLookup.GetString(14082), true);
            // Restores the protection state saved before the writes.
            worksheet.ProtectContents = protectContents;
        }
    }
}

/*
 * Fills two worksheets of the workbook view from a model object. PrintTableOutput writes fitted
 * parameters to "Units", each with its value, "±", standard deviation and unit, beside a
 * correlation matrix. WriteVariableTable writes one row per variable to "States", with checkboxes,
 * colour pickers, validation and status colours. On each sheet, the checkboxes at g5 and g6 choose
 * which symbols are listed and whether population values are shown. Both methods turn off sheet
 * protection while writing and then put back the protection state they saved.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SpreadsheetGear;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.NumLib.Fitting;

namespace Sysatro.Edsim {

	public partial class MainForm: Form {

     #region Properties setting

        /// <summary>
        /// The layout is anchored at g6. Parameter names go down the column from two rows below it,
        /// with the value at offset 1, "±" at 2 and the standard deviation at 3. Matrix columns
        /// start at offset 5 and use every second column, with a narrow spacer between them. The
        /// unit column follows at NumOfOutPut*2+5, so three parameters use matrix columns 5, 7 and
        /// 9, and the unit sits at 11.
        /// </summary>
        void PrintTableOutput(TObject aObj) {
         //input worksheet
            if (aObj == null) return;
            ConfigureCheckBoxSheet(aObj);
            IWorksheet WS;
            WS = workbookView.ActiveWorkbook.Worksheets["Units"];
            bool isProtected;
            // The saved flag is restored at the end, so the unlocked cells written below stay
            // editable once protection is back on.
            isProtected = WS.ProtectContents;  WS.ProtectContents = false;
            bool DevFlag = SpecialCells.GetCheckBox(WS.Range["g5"]); // CheckBox status
            bool CorrFlag = SpecialCells.GetCheckBox(WS.Range["g6"]); // CheckBox status
            // The g5 checkbox is passed straight to GetFittedParameters, so it decides which
            // parameters are listed.
            var OutPutList = GetFittedParameters(DevFlag);
            int NumOfOutPut = OutPutList.Count;
            // This is the height of the row above g6; every parameter row is set to it inside the
            // loop.
            double minRowHeight = WS.Range["g6"].Offset(-1, 0).RowHeight;
            // When the g6 checkbox is ticked, the headers read "Value" and "Std Dev" and the cells
            // show population values; otherwise they read "Correlations" and "-".
            WS.Range["g6"].Offset(0, 1).Value = CorrFlag ? "Value" : "Correlations";
            WS.Range["g6"].Offset(0, 3).Value = CorrFlag ? "Std Dev" : "-";
            WS.Range["g6"].Offset(0, NumOfOutPut * 2 + 5).Value = "Unit";
            WS.Range["g6"].Offset(0, NumOfOutPut * 2 + 5).Font.Bold = true;
            for (int i = 0; i < NumOfOutPut; i++) {
                // Parameter i occupies row i+2 and matrix column i*2+5.
                TParameter Prm2 = OutPutList[i] as TParameter;
                //Parameter Name
                IRange Rg = WS.Range["g6"].Offset(i + 2, 0);
                Rg.Value = Prm2.FullName;
                Rg.Font.Bold = true;
                //OutPut Parameter Name
                IRange RgName = WS.Range["g6"].Offset(0, i * 2 + 5);
                RgName.Value = OutPutList[i].FullName;
                RgName.Font.Bold = true;
                RgName.HorizontalAlignment = HAlign.Center;
                RgName.Orientation = 90;
                // The diagonal cell pairs a parameter with itself and gets 1; for example, i=1
                // writes to row 3, column offset 7.
                WS.Range["g6"].Offset(i + 2, i * 2 + 5).Value = 1;
                // OutPut Parameter Name diagonal values
                WS.Range["g6"].Offset(0, i * 2 + 5 + 1).ColumnWidth = 1.5;
                //OutPut value
                WS.Range["g6"].Offset(i + 2, 1).Value = CorrFlag ? Prm2.UnitPopValue : Prm2.UnitValue;
                //OutPut Space symbol between value and Sdev
                WS.Range["g6"].Offset(i + 2, 2).Value = "±";
                //OutPut Sdev
                WS.Range["g6"].Offset(i + 2, 3).Value = CorrFlag ? Prm2.UnitPopSdev : Prm2.UnitSdev;
                //OutPut Unit Name colum
                WS.Range["g6"].Offset(i + 2, NumOfOutPut * 2 + 5).Value = Prm2.Unit.Name;
                //Set Editable values
                WS.Range["g6"].Offset(i + 2, 1).Interior.Color = SpreadsheetGear.Colors.LightBlue;
                //Set Editable Sdev values 
                WS.Range["g6"].Offset(i + 2, 3).Interior.Color = SpreadsheetGear.Colors.LightBlue;
                //Editable
                WS.Range["g6"].Offset(i + 2, 1).Locked = false;
                // Value and deviation cells are unlocked so that they can still be edited after
                // protection is restored.
                WS.Range["g6"].Offset(i + 2, 3).Locked = false;
                WS.Range["g6"].Offset(i + 2, 2).Font.Size = 12;
                //Validation
                SpecialCells.AddNumeric(WS.Range["g6"].Offset(i + 2, 1), Prm2.LogDist, Prm2.UnitMinValue, Prm2.UnitMaxValue);
                // Unlike the value cell, the deviation cell gets fixed wide bounds and true for
                // the flag that the value cell takes from LogDist.
                SpecialCells.AddNumeric(WS.Range["g6"].Offset(i + 2, 3), true, -1e100, 1e100);
                //Set Min Row height
                WS.Range["g6"].Offset(i + 2, 0).RowHeight = minRowHeight;
            }
            // Only pairs with i<j are visited, so the matrix fills below the diagonal at row j+2,
            // column i*2+5. With three parameters, the pair (0,2) lands at row 4, column 5.
            for (int i = 0; i < NumOfOutPut - 1; i++) {
                for (int j = i + 1; j < NumOfOutPut; j++) {
                    double D = 0;
                    //OutPut Correlations values
                    TCorrelation C = modelInfo.GetCorrelation(OutPutList[i].FullName, OutPutList[j].FullName, CorrFlag);
                    // When no correlation is found, D stays 0. Zero is never written, so the cell
                    // stays blank but is still editable and limited to -1..1.
                    if (C != null) D = C.Value;
                    IRange Rg = WS.Range["g6"].Offset(j + 2, i * 2 + 5);
                    if (D != 0) Rg.Value = D;
                    Rg.NumberFormat = "0.00";
                    Rg.Locked = false;
                    Rg.Interior.Color = SpreadsheetGear.Colors.LightGreen;
                    SpecialCells.AddNumeric(Rg, false, -1, 1);
                }
            }
            WS.ProtectContents = isProtected;
            
        }

        /// <summary>
        /// Each variable gets one row, starting at g6 itself, with a fixed column offset for every
        /// property; j counts the rows written.
        /// </summary>
        void WriteVariableTable(TObject aObj) {
         //input worksheet
            if (aObj == null) return;
            IWorksheet WS;
            WS = workbookView.ActiveWorkbook.Worksheets["States"];
            // The sheet is prepared first, before it is written.
            PopulateFullSymbolSheet(aObj, WS);
            bool isProtected;
            isProtected = WS.ProtectContents;WS.ProtectContents = false;
            bool DevFlag = SpecialCells.GetCheckBox(WS.Range["g5"]);
            bool CorrFlag = SpecialCells.GetCheckBox(WS.Range["g6"]);
            // Every variable row is later given the height of g6.
            double minRowHeight = WS.Range["g6"].RowHeight;
            int j = 0;
            foreach (TSymbol O in GetVariables(aObj, DevFlag, true)) {
                TVariable V = (TVariable)O;
                // This changes the model as well as the display: each listed variable's Value is
                // reset to Vini and a TIntVariable's ObservationIndex is cleared. The status
                // colours further down compare against this reset value.
                V.Value = V.Vini;
                if (V is TIntVariable) (V as TIntVariable).ObservationIndex = -1;
                //name
                WS.Range["g6"].Offset(j, 0).Value = V.FullName;
                // Input Value
                WS.Range["g6"].Offset(j, 1).Value = CorrFlag ? V.UnitPopValue : V.UnitValue;
                //Unit
                WS.Range["g6"].Offset(j, 3).Value = V.Unit.Name;
                //Observed Status
                WS.Range["g6"].Offset(j, 13).Value = Enum.GetName(typeof(EWeighting), V.Weighting);
                //Oservation Sdev
                WS.Range["g6"].Offset(j, 15).Value = V.UnitSd0;
                //Oservation Median
                WS.Range["g6"].Offset(j, 17).Value = V.UnitSd1;
                //Oservation Sigma
                WS.Range["g6"].Offset(j, 19).Value = V.UnitSd2;
                //Oservation Trend
                WS.Range["g6"].Offset(j, 21).Value = V.UnitSd3;
                //Alias
                WS.Range["g6"].Offset(j, 23).Value = V.Alias;
                //Label
                WS.Range["g6"].Offset(j, 25).Value = V.Label;     
                //CheckBox default properties
                //Observed
                SpecialCells.AddCheckBox(WS.Range["g6"].Offset(j, 5), V.Observed,true);
                //Axis
                SpecialCells.AddCheckBox(WS.Range["g6"].Offset(j, 6), V.Axis == 1, true);
                //Line
                SpecialCells.AddCheckBox(WS.Range["g6"].Offset(j, 7), V.Line == 1, true);
                //Color
                SpecialCells.AddColorPicker(WS.Range["g6"].Offset(j, 8), V.Color, true);
                //Peak
                if (V is TDifVariable) SpecialCells.AddCheckBox(WS.Range["g6"].Offset(j, 9), (V as TDifVariable).DetectPeak,true);
                //Ignore Interval
                if (V is TIntVariable) SpecialCells.AddCheckBox(WS.Range["g6"].Offset(j, 10), (V as TIntVariable).NoInt,true);
                // LogDist
                SpecialCells.AddCheckBox(WS.Range["g6"].Offset(j, 11), V.LogDist,true);
                //Weighting validation
                SpecialCells.AddListbox(WS.Range["g6"].Offset(j, 13), new List<string>(Enum.GetNames(typeof(EWeighting))), "", null);
                //Min&Max validation
                SpecialCells.AddNumeric(WS.Range["g6"].Offset(j, 1), V.LogDist, V.UnitMinValue, V.UnitMaxValue);
                //Unit validation
                SpecialCells.AddNumeric(WS.Range["g6"].Offset(j, 15), false, 0, 1e100);
                // The median, sigma and trend columns accept any number, while the deviation
                // column at offset 15 is limited to 0 and above.
                SpecialCells.AddNumeric(WS.Range["g6"].Offset(j, 17), false, -1e100, 1e100);
                SpecialCells.AddNumeric(WS.Range["g6"].Offset(j, 19), false, -1e100, 1e100);
                SpecialCells.AddNumeric(WS.Range["g6"].Offset(j, 21), false, -1e100, 1e100);
                //Re set propriety of cell with fixed unit                       
                if (!V.Unit.IsFixed) {
                    // Each variable gets an absolute A1 address in row 1, starting at column t and
                    // moving one column per variable, so j=2 gives $V$1. This address is handed to
                    // AddListbox together with the variable's unit names.
                    string RangeName = WS.Range["t1"].Offset(0, j).GetAddress(true, true, ReferenceStyle.A1, false, null);
                    WS.Range["g6"].Offset(j, 3).Locked = false;
                    SpecialCells.AddListbox(WS.Range["g6"].Offset(j, 3), GetUnitNames(V), RangeName, null);
                    WS.Range["g6"].Offset(j, 3).Validation.ErrorTitle = "Missing Unit Definition";
                }
                else {
                    // A fixed unit cannot be changed, so its cell is locked and painted white.
                    WS.Range["g6"].Offset(j, 3).Locked = true;
                    WS.Range["g6"].Offset(j, 3).Interior.Color = SpreadsheetGear.Colors.White;
                }
                //Add Comment                
                SpecialCells.AddComment(WS.Range["g6"].Offset(j, 0), "Definition:\n" + V.Description, 2.5, .5);
                // Only variables that are not read-only are recoloured; read-only rows keep the
                // fill their cell already has.
                if (!V.ReadOnly) {
                    //set Status colors if the values are not editable
                    if (!CorrFlag) {
                        // Without the g6 checkbox, a value that differs from PopValue turns
                        // yellow; otherwise it is light blue if it differs from Vdef and light
                        // green if not. With the checkbox, only PopValue is compared against Vdef.
                        if (!FormulaEquals(V.Value, V.PopValue)) WS.Range["g6"].Offset(j, 1).Interior.Color = SpreadsheetGear.Colors.Yellow;
                        else if (!FormulaEquals(V.Value, V.Vdef)) WS.Range["g6"].Offset(j, 1).Interior.Color = SpreadsheetGear.Colors.LightBlue;
                        else WS.Range["g6"].Offset(j, 1).Interior.Color = SpreadsheetGear.Colors.LightGreen;
                    }
                    else {
                        //set the values to the proper colors
                        if (!FormulaEquals(V.PopValue, V.Vdef)) WS.Range["g6"].Offset(j, 1).Interior.Color = SpreadsheetGear.Colors.LightBlue;
                        else WS.Range["g6"].Offset(j, 1).Interior.Color = SpreadsheetGear.Colors.LightGreen;
                    }
                }
                //Set Min Row height
                WS.Range["g6"].Offset(j, 0).RowHeight = minRowHeight;
                // j moves on once per variable, so rows stay contiguous whichever optional
                // checkboxes were added.
                j++;
            }
            // The protection state saved before writing is put back.
            WS.ProtectContents = isProtected;
        }
        #endregion 
    }
}

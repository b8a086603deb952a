/*
 * Fills the shared "SYMBOLS" worksheet with one row per symbol of a compartment object: state
 * variables, parameters or constants, depending on which of the three methods is called. Each
 * method returns at once on a null compartment, then calls its matching setup routine and saves
 * the sheet's content protection before switching it off. It reads display options from checkbox
 * cells on the same sheet, then walks the symbols, writing each value, unit and input control into
 * named ranges shifted down by a row counter. It restores the saved protection at the end. The
 * background colour of editable value cells marks how the shown value compares, via
 * AreEqualRounded, with the population value and the default.
 */
namespace Sysatro.Edsim
{
    using System;
    using System.Collections.Generic;
    using Sysatro.Edsim.ModLib;
    using Sysatro.Edsim.PluLib;
    using SpreadsheetGear;

    partial class MainForm
    {
        /// <summary>
        /// Writes one row per TVariable from GetSymbols. As a side effect it resets each variable's
        /// Value to Vini, and each integer variable's ObservationIndex to -1, before the row is
        /// written.
        /// </summary>
        private void FillVariableSheet(TObject aCompartiment)
        {
            if (aCompartiment == null)
            {
                return;
            }

            // The setup call runs before the sheet is touched, so rows are written on top of
            // whatever it leaves in place.
            SetupSymbolSheet(aCompartiment);

            IWorksheet wsSymbols = workbookView.ActiveWorkbook.Worksheets["SYMBOLS"];
            // The previous protection flag is kept so that the end of the method restores it
            // rather than forcing a state; values, locks and controls cannot be written while
            // contents are protected.
            bool lProtection = wsSymbols.ProtectContents;
            wsSymbols.ProtectContents = false;

            // Both options come from checkbox cells on this sheet, so the user's current ticks
            // decide which symbols GetSymbols returns and whether population or individual values
            // are shown.
            bool lWithShowMemory = wsSymbols.Range["LOW_HIDE_VARIABLES"].GetCheckBox();
            bool lWithPopulationValues = wsSymbols.Range["LOW_SELECT_POPULATION_VALUES"].GetCheckBox();
        
            // The height of row E1 is the reference that every written row is given at the end of
            // the loop.
            double lRowHeight = wsSymbols.Range["E1"].RowHeight;

            int i = 0;
            
            // i counts rows below each named range's anchor, and the second Offset argument picks
            // the column, so Offset(2, 3) is two rows down and three columns right of that range's
            // top-left cell.
            foreach (TVariable lVariable in this.GetSymbols(aCompartiment, lWithShowMemory, true))
            {
                TVariable var = lVariable as TVariable;

                // Because Value is reset to Vini here, the colour tests below compare the initial
                // value, not a value left over from an earlier simulation.
                var.Value = var.Vini;
                if (var is TIntVariable)
                {
                    (var as TIntVariable).ObservationIndex = -1;
                }

                wsSymbols.Range["LOW_SS_INITIAL_VALUE_SYMBOL"].Offset(i, 0).Value = var.FullName;
                // Shows UnitPopValue when the population-values box is ticked, otherwise
                // UnitValue.
                wsSymbols.Range["LOW_SS_INITIAL_VALUE_VALUE"].Offset(i, 1).Value = lWithPopulationValues ? var.UnitPopValue : var.UnitValue;
                wsSymbols.Range["LOW_SS_INITIAL_VALUE_VALUE_UNIT"].Offset(i, 3).Value = var.Unit.Name;
                // The weighting enum is written as its member name, the same text offered by the
                // list box built from Enum.GetNames further down.
                wsSymbols.Range["LOW_SS_ADJUST_UNCERTAINTY_WEIGHT"].Offset(i, 13).Value = System.Enum.GetName(typeof(TSpecifyWeight), var.Weighting);
                wsSymbols.Range["LOW_SS_ADJUST_UNCERTAINTY_DEFAULT_SD0"].Offset(i, 15).Value = var.UnitSd0;
                wsSymbols.Range["LOW_SS_ADJUST_UNCERTAINTY_DEFAULT_SD1"].Offset(i, 17).Value = var.UnitSd1;
                wsSymbols.Range["LOW_SS_ADJUST_UNCERTAINTY_DEFAULT_SD2"].Offset(i, 19).Value = var.UnitSd2;
                wsSymbols.Range["LOW_SS_ADJUST_UNCERTAINTY_DEFAULT_SD3"].Offset(i, 21).Value = var.UnitSd3;

                // Axis and Line are integer flags shown as ticked only when equal to 1, so a value
                // of 0 or 2 shows an empty box.
                SpecialCells.AddCheckBox(wsSymbols.Range["LOW_SS_INITIAL_VALUE_OBSERVED"].Offset(i, 5), var.Observed, true);
                SpecialCells.AddCheckBox(wsSymbols.Range["LOW_SS_INITIAL_VALUE_PLOT_AXIS"].Offset(i, 6), var.Axis == 1, true);
                SpecialCells.AddCheckBox(wsSymbols.Range["LOW_SS_INITIAL_VALUE_PLOT_LINE"].Offset(i, 7), var.Line == 1, true);
                SpecialCells.AddColorPicker(wsSymbols.Range["LOW_SS_INITIAL_VALUE_PLOT_COLOR"].Offset(i, 8), var.Color, true);
                
                // The peak-detection box appears only on TDifVariable rows and the no-integration
                // box only on TIntVariable rows; other rows leave those cells as they are.
                if (var is TDifVariable)
                {
                    SpecialCells.AddCheckBox(wsSymbols.Range["LOW_SS_INITIAL_VALUE_DETECT_PEAK"].Offset(i, 9), (var as TDifVariable).DetectPeak, true);
                }

                if (var is TIntVariable)
                {
                    SpecialCells.AddCheckBox(wsSymbols.Range["LOW_SS_INITIAL_VALUE_NO_INT"].Offset(i, 10), (var as TIntVariable).NoInt, true);
                }

                SpecialCells.AddCheckBox(wsSymbols.Range["LOW_SS_INITIAL_VALUE_LOG_DIST"].Offset(i, 11), var.LogDist, true);
                SpecialCells.AddListbox(wsSymbols.Range["LOW_SS_INITIAL_VALUE_UNIT"].Offset(i, 13), new List<string>(System.Enum.GetNames(typeof(Sysatro.Edsim.ModLib.TSpecifyWeight))), "");

                // The value cell is limited to UnitMinValue..UnitMaxValue with LogDist passed on,
                // while the uncertainty cells get the wide range -1e100..+1e100.
                SpecialCells.AddNumeric(wsSymbols.Range["LOW_SS_INITIAL_VALUE_UNIT_MIN"].Offset(i, 1), var.LogDist, var.UnitMinValue, var.UnitMaxValue);
                SpecialCells.AddNumeric(wsSymbols.Range["LOW_SS_ADJUST_UNCERTAINTY_DEFAULT"].Offset(i, 15), false, -1e100, +1e100);
                SpecialCells.AddNumeric(wsSymbols.Range["LOW_SS_ADJUST_UNCERTAINTY_DEFAULT_SD1_HELPER"].Offset(i, 16), false, -1e100, +1e100);
                SpecialCells.AddNumeric(wsSymbols.Range["LOW_SS_ADJUST_UNCERTAINTY_DEFAULT_SD2_HELPER"].Offset(i, 19), false, -1e100, +1e100);
                SpecialCells.AddNumeric(wsSymbols.Range["LOW_SS_ADJUST_UNCERTAINTY_DEFAULT_SD3_HELPER"].Offset(i, 21), false, -1e100, +1e100);


                // A unit that is not fixed gets an unlocked cell with a list of units of the same
                // quantity; a fixed unit's cell is locked and painted white, so it cannot be
                // edited once protection is restored.
                if (!var.Unit.IsFixed)
                {
                    wsSymbols.Range["LOW_SS_INITIAL_VALUE_VALUE_UNIT"].Offset(i, 3).Locked = false;
                    SpecialCells.AddListbox(wsSymbols.Range["LOW_SS_INITIAL_VALUE_UNIT"].Offset(i, 3), GetUnitNames(var.Unit.Quantity), "");
                    wsSymbols.Range["LOW_SS_INITIAL_VALUE_UNIT"].Offset(i, 3).Validation.ErrorTitle = "Unit list";
                }
                else
                {
                    wsSymbols.Range["LOW_SS_INITIAL_VALUE_VALUE_UNIT"].Offset(i, 3).Locked = true;
                    wsSymbols.Range["LOW_SS_INITIAL_VALUE_VALUE_UNIT"].Offset(i, 3).Interior.Color = Colors.White;
                }                

                // The description becomes a cell comment on the symbol name, prefixed with "#".
                SpecialCells.AddComment(wsSymbols.Range["LOW_SS_INITIAL_VALUE_SYMBOL"].Offset(i, 0), "#" + var.Description, 2.5, 0.5);

                // Only editable variables are coloured. Without population values yellow wins: a
                // value equal to Vdef but not to PopValue is still yellow; light blue means equal
                // to PopValue but not Vdef, light green equal to both. With population values only
                // PopValue against Vdef decides between light blue and light green.
                if (!var.ReadOnly)
                {
                    if (!lWithPopulationValues)
                    {
                        if (!AreEqualRounded(var.Value, var.PopValue))
                        {
                            wsSymbols.Range["LOW_SS_INITIAL_VALUE_VALUE"].Offset(i, 1).Interior.Color = Colors.Yellow;
                        }
                        else if (!AreEqualRounded(var.Value, var.Vdef))
                        {
                            wsSymbols.Range["LOW_SS_INITIAL_VALUE_VALUE"].Offset(i, 1).Interior.Color = Colors.LightBlue;
                        }
                        else
                        {
                            wsSymbols.Range["LOW_SS_INITIAL_VALUE_VALUE"].Offset(i, 1).Interior.Color = Colors.LightGreen;
                        }
                    }
                    else
                    {
                        if (!AreEqualRounded(var.PopValue, var.Vdef))
                        {
                            wsSymbols.Range["LOW_SS_INITIAL_VALUE_VALUE"].Offset(i, 1).Interior.Color = Colors.LightBlue;
                        }
                        else
                        {
                            wsSymbols.Range["LOW_SS_INITIAL_VALUE_VALUE"].Offset(i, 1).Interior.Color = Colors.LightGreen;
                        }
                    }
                }

                wsSymbols.Range["LOW_SS_INITIAL_VALUE_SYMBOL"].Offset(i, 0).RowHeight = lRowHeight;

                i++;
            }

            // Puts back the protection state saved before writing.
            wsSymbols.ProtectContents = lProtection;
        }

        /// <summary>
        /// Writes one row per TParameter from GetObjectSymbols, without changing any parameter
        /// value. Read-only parameters get name, value, SD, unit and unit list only; editable ones
        /// also get fit and Bayes boxes, scaler and covariate settings, numeric limits and colour
        /// coding.
        /// </summary>
        private void FillParameterSheet(TObject aCompartiment)
        {
            if (aCompartiment == null)
            {
                return;
            }

            SetupParameterSheet(aCompartiment);

            IWorksheet wsSymbols = workbookView.ActiveWorkbook.Worksheets["SYMBOLS"];
            bool lProtection = wsSymbols.ProtectContents;
            wsSymbols.ProtectContents = false;

            bool lWithShowMemory = wsSymbols.Range["LOW_HIDE_VARIABLES"].GetCheckBox();
            bool lWithPopulationValues = wsSymbols.Range["LOW_SELECT_POPULATION_VALUES"].GetCheckBox();

            double lRowHeight = wsSymbols.Range["E1"].RowHeight;

            int i = 0;

            foreach (TParameter var in this.GetObjectSymbols(aCompartiment, lWithShowMemory))
            {
                wsSymbols.Range["LOW_PP_SYMBOL"].Offset(i, 0).Value = var.FullName;
                wsSymbols.Range["LOW_PP_DEFAULT_VALUE"].Offset(i, 1).Value = lWithPopulationValues ? var.UnitPopValue : var.UnitValue;
                // The default value's own unit column shows a dash; the parameter's unit name is
                // written once, in the SD unit column.
                wsSymbols.Range["LOW_PP_DEFAULT_VALUE_UNIT"].Offset(i, 2).Value = "-";
                // SD follows the same switch as the value: UnitPopSdev with population values
                // ticked, otherwise UnitSdev.
                wsSymbols.Range["LOW_PP_SD"].Offset(i, 3).Value = lWithPopulationValues ? var.UnitPopSdev : var.UnitSdev;
                wsSymbols.Range["LOW_PP_SD_UNIT"].Offset(i, 5).Value = var.Unit.Name;

                wsSymbols.Range["LOW_PP_DEFAULT_VALUE_UNIT"].Offset(i, 2).Font.Size = 12;

                SpecialCells.AddComment(wsSymbols.Range["LOW_PP_SYMBOL"].Offset(i, 0), "#" + var.Description, 2.5, 0.5);
          
                wsSymbols.Range["LOW_PP_SYMBOL"].Offset(i, 0).RowHeight = lRowHeight;
                
                // The unit list is built from BaseUnit's quantity, not from Unit.
                SpecialCells.AddListbox(wsSymbols.Range["LOW_PP_SD_UNIT"].Offset(i, 5), GetUnitNames(var.BaseUnit.Quantity), "");
                wsSymbols.Range["LOW_PP_SD_UNIT"].Offset(i, 5).Validation.ErrorTitle = "Unit list";
                                
                // i is still advanced before skipping, so the next parameter gets its own row.
                if (var.ReadOnly)
                {
                    i++;
                    continue;
                }

                SpecialCells.AddCheckBox(wsSymbols.Range["LOW_PP_SELECT_FIT"].Offset(i, 7), var.Fitted, true);
                SpecialCells.AddCheckBox(wsSymbols.Range["LOW_PP_SELECT_BAYES"].Offset(i, 8), var.Bayes, true);
                SpecialCells.AddCheckBox(wsSymbols.Range["LOW_PP_LOG_DIST"].Offset(i, 9), var.LogDist, true);
                // The scaler factor is shown only for ScalerFormat 2 or higher; with format 1 the
                // factor cell is set to null while the format cell still shows 1.
                wsSymbols.Range["LOW_PP_SD_SCALAR_VALUE"].Offset(i, 13).Value = (var.ScalerFormat >= 2) ? var.ScalerFactor : (double?)null;
                wsSymbols.Range["LOW_PP_SD_SCALAR_FORMAT"].Offset(i, 15).Value = var.ScalerFormat;
                // Scaler and covariate names are written only when those symbols are set,
                // otherwise the cells keep their previous content.
                if (var.ScalerSymbol != null)
                    wsSymbols.Range["LOW_PP_SD_SCALAR_SYMBOL"].Offset(i, 11).Value = (var.ScalerSymbol as TSymbol).FullName;
                if (var.CovarSymbol != null)
                    wsSymbols.Range["LOW_PP_SD_COVAR_SYMBOL"].Offset(i, 17).Value = (var.CovarSymbol as TSymbol).FullName;
                
                SpecialCells.AddNumeric(wsSymbols.Range["LOW_PP_DEFAULT_VALUE_UNIT"].Offset(i, 1), var.LogDist, var.MinValue, var.MaxValue);
                SpecialCells.AddNumeric(wsSymbols.Range["LOW_PP_SD"].Offset(i, 3), true, -1e100, +1e100);
                // Scaler factors are limited to 0..10, while SD accepts -1e100..+1e100 with the
                // log flag set to true.
                SpecialCells.AddNumeric(wsSymbols.Range["LOW_PP_SD_SCALAR_VALUE"].Offset(i, 13), false, 0.0, 10.0);
                
                SpecialCells.AddListbox(wsSymbols.Range["LOW_PP_SD_SCALAR_SYMBOL"].Offset(i, 11), GetSymbolFullNames(), "");
                SpecialCells.AddListbox(wsSymbols.Range["LOW_PP_SD_SCALAR_FORMAT"].Offset(i, 15), new List<string> { "1", "2", "3", "4" }, "");
                // The covariate list comes from GetNonCircularSymbolNames for this compartment,
                // the scaler list from all full symbol names.
                SpecialCells.AddListbox(wsSymbols.Range["LOW_PP_SD_COVAR_SYMBOL"].Offset(i, 17), GetNonCircularSymbolNames(aCompartiment), "");
                
                wsSymbols.Range["LOW_PP_SD_SCALAR_SYMBOL"].Offset(i, 11).Validation.ErrorTitle = "Parameters";
                wsSymbols.Range["LOW_PP_SD_COVAR_SYMBOL"].Offset(i, 15).Validation.ErrorTitle = "Parameters";

                // The column is set to width 15 and auto-fitted only when its text exceeds 18
                // characters.
                wsSymbols.Range["LOW_PP_SD"].Offset(i, 5).ColumnWidth = 15;
                if (wsSymbols.Range["LOW_PP_SD"].Offset(i, 5).Value.ToString().Length > 18)
                    wsSymbols.Range["LOW_PP_SD"].Offset(i, 5).Columns.AutoFit();

                // Both passes apply the same colour, to column offsets 1 and 3 (j = 0 and 1).
                // Without population values the test uses unit values (UnitValue, UnitPopValue,
                // UnitVdef); with them it compares PopValue and Vdef.
                for (int j = 0; j < 2; j++)
                {
                    if (!lWithPopulationValues)
                    {
                        if (!AreEqualRounded(var.UnitValue, var.UnitPopValue))
                        {
                            wsSymbols.Range["LOW_PP_DEFAULT_VALUE_UNIT"].Offset(i, 1 + j * 2).Interior.Color = Colors.Yellow;
                        }
                        else if (!AreEqualRounded(var.UnitValue, var.UnitVdef))
                        {
                            wsSymbols.Range["LOW_PP_DEFAULT_VALUE_UNIT"].Offset(i, 1 + j * 2).Interior.Color = Colors.LightBlue;
                        }
                        else
                        {
                            wsSymbols.Range["LOW_PP_DEFAULT_VALUE_UNIT"].Offset(i, 1 + j * 2).Interior.Color = Colors.LightGreen;
                        }
                    }
                    else
                    {
                        if (!AreEqualRounded(var.PopValue, var.Vdef))
                        {
                            wsSymbols.Range["LOW_PP_DEFAULT_VALUE_UNIT"].Offset(i, 1 + j * 2).Interior.Color = Colors.LightBlue;
                        }
                        else
                        {
                            wsSymbols.Range["LOW_PP_DEFAULT_VALUE_UNIT"].Offset(i, 1 + j * 2).Interior.Color = Colors.LightGreen;
                        }
                    }
                }
                                
                i++;
            }

            wsSymbols.ProtectContents = lProtection;
        }

        /// <summary>
        /// Writes one row per TConstant from GetSortedSymbols after SetupFlagSheet. Only the
        /// hide-variables checkbox is read, so constants always show UnitValue with no population
        /// option.
        /// </summary>
        private void FillConstantSheet(TObject aCompartiment)
        {
            if (aCompartiment == null)
            {
                return;
            }

            SetupFlagSheet(aCompartiment);

            IWorksheet wsSymbols = workbookView.ActiveWorkbook.Worksheets["SYMBOLS"];
            bool lProtection = wsSymbols.ProtectContents;
            wsSymbols.ProtectContents = false;

            bool lWithShowMemory = wsSymbols.Range["LOW_HIDE_VARIABLES"].GetCheckBox();

            int i = 0;

            foreach (TConstant var in this.GetSortedSymbols(aCompartiment, lWithShowMemory))
            {
                wsSymbols.Range["LOW_CONST_SYMBOL"].Offset(i, 0).Value = var.FullName;
                wsSymbols.Range["LOW_CONST_VALUE"].Offset(i, 1).Value = var.UnitValue;
                wsSymbols.Range["LOW_CONST_UNIT"].Offset(i, 3).Value = var.Unit.Name;
                        
                SpecialCells.AddComment(wsSymbols.Range["LOW_CONST_SYMBOL"].Offset(i, 0), "#" + var.Description, 2.5, 0.5);
                                                
                // Read-only constants keep name, value, unit and comment, but get no numeric
                // limits, unit list or colour.
                if (var.ReadOnly)
                {
                    i++;
                    continue;
                }

                SpecialCells.AddNumeric(wsSymbols.Range["LOW_CONST_VALUE"].Offset(i, 1), var.LogDist, var.MinValue, var.MaxValue);
                SpecialCells.AddListbox(wsSymbols.Range["LOW_CONST_UNIT"].Offset(i, 3), GetUnitNames(var.Unit.Quantity), "");
                wsSymbols.Range["LOW_CONST_UNIT"].Offset(i, 3).Validation.ErrorTitle = "Unit list";
                                                
                // Constants have two colours only: light blue when Value differs from Vdef after
                // rounding, light green otherwise.
                if (!AreEqualRounded(var.Value, var.Vdef))
                {
                    wsSymbols.Range["LOW_CONST_VALUE"].Offset(i, 1).Interior.Color = Colors.LightBlue;
                }
                else
                {
                    wsSymbols.Range["LOW_CONST_VALUE"].Offset(i, 1).Interior.Color = Colors.LightGreen;
                }
                
                i++;
            }

            // Restores the protection state saved at the start.
            wsSymbols.ProtectContents = lProtection;
        }
    }
}

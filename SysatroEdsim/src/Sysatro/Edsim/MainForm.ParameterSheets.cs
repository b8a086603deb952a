/*
 * Fills four named worksheets of the active workbook in the workbook view with one model object's
 * symbols: estimated parameters on "Estimates", constants on "Constants", option choices on
 * "Links" and external names on "Symbols". Each method returns on a null object, runs the matching
 * Populate helper on its sheet, saves and clears ProtectContents, and reads the sheet's own
 * ShowFullNames checkbox to pick the symbol list. It then writes one row per symbol below the
 * "FirstSymbol" cell and restores protection. On the first three sheets, editable rows also get
 * input controls and a colour that compares the current value with its default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MindFusion.Diagramming;

namespace Sysatro.Edsim
{
	public partial class MainForm : Form
	{

    /// <summary>
    /// Parameter row layout, by column offset from FirstSymbol: 0 name, 1 value, 2 "±", 3 standard
    /// deviation, 5 unit, 19 alias, 21 label. Editable rows add 7–9 Fitted/Bayes/LogDist
    /// checkboxes, 11 scaler symbol, 13 scaler factor, 15 scaler format and 17 covariant symbol.
    /// </summary>
    private void FillParameterSheet(Sysatro.Edsim.ModLib.TObject obj)
    {
      if (obj == null) return;

      SpreadsheetGear.IWorksheet ws1 = this.workbookView.ActiveWorkbook.Worksheets["Estimates"];
      PopulateSymbolSheetWithComments(obj, ws1);

      bool pc = ws1.ProtectContents;
      ws1.ProtectContents = false;

      bool fullName = PluLib.SpecialCells.GetCheckBox(ws1.Range["ShowFullNames"]);
      // With ShowPopMeans ticked, the value and deviation columns show population values and the
      // colouring below compares against the default only.
      bool popMean = PluLib.SpecialCells.GetCheckBox(ws1.Range["ShowPopMeans"]);
      double height = ws1.Range["FirstSymbol"].RowHeight;

      int i = 0;
      foreach (ModLib.TSymbol symbol in GetParameters(obj, fullName))
      {
        // The cast requires every symbol from GetParameters to be a TParameter; any other type
        // throws InvalidCastException.
        ModLib.TParameter parameter = (ModLib.TParameter)symbol;

        ws1.Range["FirstSymbol"].Offset(i, 0).Value = symbol.FullName;
        ws1.Range["FirstSymbol"].Offset(i, 1).Value = popMean ? symbol.UnitPopValue : symbol.UnitValue;
        ws1.Range["FirstSymbol"].Offset(i, 2).Value = "±";
        ws1.Range["FirstSymbol"].Offset(i, 3).Value = popMean ? parameter.UnitPopSdev : parameter.UnitSdev;
        ws1.Range["FirstSymbol"].Offset(i, 5).Value = symbol.Unit.Name;
        ws1.Range["FirstSymbol"].Offset(i, 2).Font.Size = 12;

        PluLib.SpecialCells.AddComment(ws1.Range["FirstSymbol"].Offset(i, 0), "Beschrijving: " + symbol.Description, 2.5, 0.5);

        ws1.Range["FirstSymbol"].Offset(i, 0).RowHeight = height;

        // The unit list box writes its choice to an absolute A1 address in the FirstUnit row, one
        // column per symbol; for i = 2 that is the cell two columns right of FirstUnit.
        if (!symbol.Unit.IsFixed)
        {
          string address = ws1.Range["FirstUnit"].Offset(0,i).GetAddress(true, true, SpreadsheetGear.ReferenceStyle.A1, false, null);
          PluLib.SpecialCells.AddListbox(ws1.Range["FirstSymbol"].Offset(i, 5), GetUnitNames(parameter), address);
          ws1.Range["FirstSymbol"].Offset(i, 5).Validation.ErrorTitle = "Let OP: wijziging meeteenheid";
        }
        else
        {
          // A fixed unit cannot be changed, so its cell is locked and painted white instead of
          // getting a list box.
          ws1.Range["FirstSymbol"].Offset(i, 5).Locked = true;
          ws1.Range["FirstSymbol"].Offset(i, 5).Interior.Color = SpreadsheetGear.Colors.White;
        }

        ws1.Range["FirstSymbol"].Offset(i, 19).Value = symbol.Alias;
        ws1.Range["FirstSymbol"].Offset(i, 21).Value = symbol.Label;

        // Read-only rows get values but no controls. i is incremented in both branches, so each
        // symbol takes exactly one row.
        if (symbol.ReadOnly)
        {
          i++;
        }
        else
        {
          PluLib.SpecialCells.AddCheckBox(ws1.Range["FirstSymbol"].Offset(i, 7), parameter.Fitted, true);
          PluLib.SpecialCells.AddCheckBox(ws1.Range["FirstSymbol"].Offset(i, 8), parameter.Bayes, true);
          PluLib.SpecialCells.AddCheckBox(ws1.Range["FirstSymbol"].Offset(i, 9), symbol.LogDist, true);

          // The factor is shown only for scaler formats 2 and up; format 0 or 1 writes null and
          // leaves the cell empty.
          ws1.Range["FirstSymbol"].Offset(i, 13).Value = parameter.ScalerFormat >= 2 ? parameter.ScalerFactor : (double?)null;
          ws1.Range["FirstSymbol"].Offset(i, 15).Value = parameter.ScalerFormat;
          if (parameter.ScalerSymbol != null) ws1.Range["FirstSymbol"].Offset(i, 11).Value = parameter.ScalerSymbol.FullName;
          if (parameter.CovarSymbol != null) ws1.Range["FirstSymbol"].Offset(i, 17).Value = parameter.CovarSymbol.FullName;

          // Value input is bounded by the symbol's unit min and max. The deviation allows ±1E+100,
          // and the factor is limited to −10…10.
          PluLib.SpecialCells.AddNumeric(ws1.Range["FirstSymbol"].Offset(i, 1), symbol.LogDist, symbol.UnitMinValue, symbol.UnitMaxValue);
          PluLib.SpecialCells.AddNumeric(ws1.Range["FirstSymbol"].Offset(i, 3), true, -1.0E+100, 1.0E+100);
          PluLib.SpecialCells.AddNumeric(ws1.Range["FirstSymbol"].Offset(i, 13), false, -10, 10);

          PluLib.SpecialCells.AddListbox(ws1.Range["FirstSymbol"].Offset(i, 11), AllSymbols(), "", true);
          PluLib.SpecialCells.AddListbox(ws1.Range["FirstSymbol"].Offset(i, 15), new List<string> { PluLib.SpecialCells.ScalerFormatSingle, PluLib.SpecialCells.ScalerFormatMultiLin, PluLib.SpecialCells.ScalerFormatMultiLog, PluLib.SpecialCells.ScalerFormatPoly });
          PluLib.SpecialCells.AddListbox(ws1.Range["FirstSymbol"].Offset(i, 17), GetCovariantVariableNames(obj), "", true);

          ws1.Range["FirstSymbol"].Offset(i, 11).Validation.ErrorTitle = "Let OP: wijziging meeteenheid";
          ws1.Range["FirstSymbol"].Offset(i, 15).Validation.ErrorTitle = "Let OP: wijziging meeteenheid";

          // The unit column is reset to width 15 and auto-fitted only when the unit text is longer
          // than 18 characters.
          ws1.Range["FirstSymbol"].Offset(i, 5).ColumnWidth = 15.0;
          if (ws1.Range["FirstSymbol"].Offset(i, 5).Value.ToString().Length > 18) ws1.Range["FirstSymbol"].Offset(i, 5).Columns.AutoFit();

          // j = 0 and j = 1 give offsets 1 and 3, so the value and deviation cells share one
          // colour. Yellow (value differs from population value) takes precedence over light blue
          // (differs from default); light green means it matches both.
          for (int j = 0; j < 2; j++)
          {
            if (!popMean)
            {
              if (!FormulaEquals(symbol.UnitValue, symbol.UnitPopValue)) ws1.Range["FirstSymbol"].Offset(i, 1 + j * 2).Interior.Color = SpreadsheetGear.Colors.Yellow;              
              else if (!FormulaEquals(symbol.UnitValue, symbol.UnitVdef)) ws1.Range["FirstSymbol"].Offset(i, 1 + j * 2).Interior.Color = SpreadsheetGear.Colors.LightBlue;
              else ws1.Range["FirstSymbol"].Offset(i, 1 + j * 2).Interior.Color = SpreadsheetGear.Colors.LightGreen;
            }
            else
            {
              if (!FormulaEquals(symbol.PopValue, symbol.Vdef)) ws1.Range["FirstSymbol"].Offset(i, 1 + j * 2).Interior.Color = SpreadsheetGear.Colors.LightBlue;
              else ws1.Range["FirstSymbol"].Offset(i, 1 + j * 2).Interior.Color = SpreadsheetGear.Colors.LightGreen;
            }
          }

          i++;
        }
      }

      ws1.ProtectContents = pc;
    }
    /// <summary>
    /// Constant row layout: 0 name, 1 value, 3 unit, 5 alias, 7 label. Only editable rows get a
    /// bounded numeric input, unit handling and colouring.
    /// </summary>
    private void FillConstantSheet(Sysatro.Edsim.ModLib.TObject obj)
    {
      if (obj == null) return;

      SpreadsheetGear.IWorksheet ws2 = this.workbookView.ActiveWorkbook.Worksheets["Constants"];
      PopulateReducedSymbolSheet(obj, ws2);

      bool pc = ws2.ProtectContents;
      ws2.ProtectContents = false;

      bool fullName = PluLib.SpecialCells.GetCheckBox(ws2.Range["ShowFullNames"]);

      int i = 0;
      foreach (ModLib.TSymbol symbol in GetConstants(obj, fullName))
      {
        // The TConstant cast is needed only to supply GetUnitNames; a symbol of another type
        // throws InvalidCastException.
        ModLib.TConstant constant = (ModLib.TConstant)symbol;

        ws2.Range["FirstSymbol"].Offset(i, 0).Value = symbol.FullName;
        ws2.Range["FirstSymbol"].Offset(i, 1).Value = symbol.UnitValue;
        ws2.Range["FirstSymbol"].Offset(i, 3).Value = symbol.Unit.Name;
        ws2.Range["FirstSymbol"].Offset(i, 5).Value = symbol.Alias;
        ws2.Range["FirstSymbol"].Offset(i, 7).Value = symbol.Label;

        PluLib.SpecialCells.AddComment(ws2.Range["FirstSymbol"].Offset(i, 0), "Beschrijving: " + symbol.Description, 2.5, 0.5);

        if (symbol.ReadOnly)
        {
          i++;
        }
        else
        {
          PluLib.SpecialCells.AddNumeric(ws2.Range["FirstSymbol"].Offset(i, 1), symbol.LogDist, symbol.UnitMinValue, symbol.UnitMaxValue);

          // Unlike the parameter sheet, unit list boxes and locking apply only to editable
          // constants, so a read-only constant's unit cell holds just its name.
          if (!symbol.Unit.IsFixed)
          {
            string address = ws2.Range["FirstUnit"].Offset(0, i).GetAddress(true, true, SpreadsheetGear.ReferenceStyle.A1, false, null);
            PluLib.SpecialCells.AddListbox(ws2.Range["FirstSymbol"].Offset(i, 3), GetUnitNames(constant), address);
            ws2.Range["FirstSymbol"].Offset(i, 3).Validation.ErrorTitle = "Let OP: wijziging meeteenheid";
          }
          else
          {
            ws2.Range["FirstSymbol"].Offset(i, 3).Locked = true;
            ws2.Range["FirstSymbol"].Offset(i, 3).Interior.Color = SpreadsheetGear.Colors.White;
          }

          // The comparison uses the raw Value and Vdef rather than unit-converted values: light
          // blue when it differs from the default, light green when equal.
          if (!FormulaEquals(symbol.Value, symbol.Vdef)) ws2.Range["FirstSymbol"].Offset(i, 1).Interior.Color = SpreadsheetGear.Colors.LightBlue;
          else ws2.Range["FirstSymbol"].Offset(i, 1).Interior.Color = SpreadsheetGear.Colors.LightGreen;

          i++;
        }
      }
      ws2.ProtectContents = pc;
    }

    /// <summary>
    /// Fills the "Links" sheet with each optional constant's name and current Option. Editable rows
    /// get a list box of that constant's Options, coloured by whether the value differs from its
    /// default.
    /// </summary>
    private void FillOptionSheet(Sysatro.Edsim.ModLib.TObject obj)
    {
      if (obj == null) return;

      SpreadsheetGear.IWorksheet ws3 = this.workbookView.ActiveWorkbook.Worksheets["Links"];
      PopulateOptionalSymbolSheet(obj, ws3);

      bool pc = ws3.ProtectContents;
      ws3.ProtectContents = false;

      bool fullName = PluLib.SpecialCells.GetCheckBox(ws3.Range["ShowFullNames"]);

      int i = 0;
      foreach (ModLib.TSymbol symbol in GetOptionalConstants(obj, fullName))
      {
        // The cast gives access to Option and Options, which the TSymbol base is not used for
        // here.
        ModLib.TOptConstant constant = (ModLib.TOptConstant)symbol;

        ws3.Range["FirstSymbol"].Offset(i, 0).Value = symbol.FullName;
        ws3.Range["FirstSymbol"].Offset(i, 1).Value = constant.Option;

        PluLib.SpecialCells.AddComment(ws3.Range["FirstSymbol"].Offset(i, 0), "Beschrijving: " + symbol.Description, 2.5, 0.5);

        if (symbol.ReadOnly)
        {
          i++;
        }
        else
        {

          PluLib.SpecialCells.AddListbox(ws3.Range["FirstSymbol"].Offset(i, 1), constant.Options);

          if (!FormulaEquals(symbol.Value, symbol.Vdef)) ws3.Range["FirstSymbol"].Offset(i, 1).Interior.Color = SpreadsheetGear.Colors.LightBlue;
          else ws3.Range["FirstSymbol"].Offset(i, 1).Interior.Color = SpreadsheetGear.Colors.LightGreen;

          i++;
        }
      }

      ws3.ProtectContents = pc;
    }

    /// <summary>
    /// Fills the "Symbols" sheet with each external symbol's name, its ExtName and a description
    /// comment. No controls are added and read-only symbols are not treated differently.
    /// </summary>
    private void FillSymbolSheet(Sysatro.Edsim.ModLib.TObject obj)
    {
      if (obj == null) return;

      SpreadsheetGear.IWorksheet ws4 = this.workbookView.ActiveWorkbook.Worksheets["Symbols"];
      PopulateExtFixSymbolSheet(obj, ws4);

      bool pc = ws4.ProtectContents;
      ws4.ProtectContents = false;

      bool fullName = PluLib.SpecialCells.GetCheckBox(ws4.Range["ShowFullNames"]);

      int i = 0;
      foreach (ModLib.TSymbol symbol in GetExternals(obj, fullName))
      {
        ws4.Range["FirstSymbol"].Offset(i, 0).Value = symbol.FullName;
        ws4.Range["FirstSymbol"].Offset(i, 1).Value = symbol.ExtName;

        PluLib.SpecialCells.AddComment(ws4.Range["FirstSymbol"].Offset(i, 0), "Beschrijving: " + symbol.Description, 2.5, 0.5);

        i++;
      }
      ws4.ProtectContents = pc;
    }


	}
}

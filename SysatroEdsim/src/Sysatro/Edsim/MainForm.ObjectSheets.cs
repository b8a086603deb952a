/*
 * Fills worksheets of the workbook shown in workbookView from model and application state: fit
 * settings on "Methods", application options on "Processes", the selected object's properties and
 * event schedule on "Parameters", and its observations on "Variables". Each method returns at once
 * while the form is hidden. It then clears or configures its sheet through a helper and lifts
 * content protection. Values and cell controls are written through PluLib.SpecialCells, and the
 * earlier protection flag is put back at the end. The object and observation fills also draw on
 * the diagram and on helper lists of substances, units, methods and variables.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using MindFusion.Diagramming;
using MindFusion.Diagramming.WinForms;
using MindFusion.Diagramming.Export;

using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;

namespace Sysatro.Edsim
{
  /// <summary>Define the MainForm class.</summary>
  public partial class MainForm : Form
  {
    /// <summary>
    /// Copies the model's FitSet into the named cells of the "Methods" sheet as check boxes, list
    /// choices and validated numbers.
    /// </summary>
    private void LoadFitSheet()
    {
      // Nothing is written while the form is hidden, so the sheet keeps its earlier contents until
      // a later call made while it is visible.
      if (this.Visible)
      {
        // Get worksheet
        ClearSpecialCellsSheet();

        IWorksheet ws = workbookView.ActiveWorkbook.Worksheets["Methods"];
        // Get fit set
        ModFit.FitSet f = modelInfo.FitSet;

        // The protection flag is saved before unlocking so it can be restored at the end; anything
        // that leaves between here and the restore leaves the sheet unprotected.
        var readOnly = ws.ProtectContents; ws.ProtectContents = false;

        // Set fit settings
        PluLib.SpecialCells.AddCheckBox(ws.Range["FIT_BAYES"], f.Bayes, false);
        PluLib.SpecialCells.AddCheckBox(ws.Range["POR_BAYES"], f.PorrBayes, false);
        // A PFactor outside (1, 10] is replaced by 1.25 before it is written; for example 0.5 or
        // 12 both become 1.25, while 10 is kept.
        if (f.PFactor <= 1 || f.PFactor > 10) f.PFactor = 1.25;

        // Set fit settings
        char[] sep = culture.TextInfo.ListSeparator.ToCharArray();
        // The cell's validation list is split on the culture's list separator and indexed by the
        // enum's integer value. An enum value of 2 picks the third entry, so the list order must
        // match the enum order, and a value past the list's end throws.
        ws.Range["FIT_METHOD"].Value = ws.Range["FIT_METHOD"].Validation.Formula1.Split(sep)[(int) f.Method];
        ws.Range["FIT_MODE"].Value = ws.Range["FIT_MODE"].Validation.Formula1.Split(sep)[(int) f.Mode];
        ws.Range["FIT_MODS"].Value = ws.Range["FIT_MODS"].Validation.Formula1.Split(sep)[(int) f.Mods];
        ws.Range["FIT_STOP" ].Value = f.Stop;
        ws.Range["FIT_MITER"].Value = f.MaxIter;
        ws.Range["FIT_OITER"].Value = f.OutIter;
        ws.Range["FIT_PFACT"].Value = f.PFactor;
        // Set fit cells
        PluLib.SpecialCells.AddNumeric(ws.Range["FIT_STOP"],  false, 1e-12, 0.01);
        PluLib.SpecialCells.AddNumeric(ws.Range["FIT_MITER"], false, 0, int.MaxValue);
        PluLib.SpecialCells.AddNumeric(ws.Range["FIT_OITER"], false, 0, int.MaxValue);
        PluLib.SpecialCells.AddNumeric(ws.Range["FIT_PFACT"], false, 1, 1000);

        ws.ProtectContents = readOnly;
      }
    }

    /// <summary>
    /// Shows the stored user settings on the "Processes" sheet as color pickers and check boxes,
    /// with no other model data.
    /// </summary>
    private void LoadSettingsSheet()
    {
      if (!this.Visible)
        return;

      // Initialize Excel
      ClearSecondarySheet(); IWorksheet ws = workbookView.ActiveWorkbook.Worksheets["Processes"];

      var readOnly = ws.ProtectContents; ws.ProtectContents = false;

      // The colors are stored as ARGB integers and handed straight to the pickers.
      PluLib.SpecialCells.AddColorPicker(ws.Range["OptDesktopColor" ], global::Edsim.Properties.Settings.Default.DesktopColor, false);
      PluLib.SpecialCells.AddColorPicker(ws.Range["OptObjectColor"  ], global::Edsim.Properties.Settings.Default.ObjectColor,  false);
      PluLib.SpecialCells.AddColorPicker(ws.Range["OptLinkColor"    ], global::Edsim.Properties.Settings.Default.LinkColor,    false);

      PluLib.SpecialCells.AddCheckBox(ws.Range["OptStartExcel"  ], global::Edsim.Properties.Settings.Default.StartExcel,   false);
      PluLib.SpecialCells.AddCheckBox(ws.Range["OptStartVisio"  ], global::Edsim.Properties.Settings.Default.StartVisio,   false);
      PluLib.SpecialCells.AddCheckBox(ws.Range["OptErrorDialog" ], global::Edsim.Properties.Settings.Default.ErrorDialog,  false);

      PluLib.SpecialCells.AddCheckBox(ws.Range["OptLargeButtons"], global::Edsim.Properties.Settings.Default.LargeButtons,  false);

      PluLib.SpecialCells.AddCheckBox(ws.Range["OptScaleDiagram"], global::Edsim.Properties.Settings.Default.ScaleDiagram,  false);
      PluLib.SpecialCells.AddCheckBox(ws.Range["OptScaleInput"  ], global::Edsim.Properties.Settings.Default.ScaleInput,    false);
      PluLib.SpecialCells.AddCheckBox(ws.Range["OptScaleOutput" ], global::Edsim.Properties.Settings.Default.ScaleOutput,   false);
      PluLib.SpecialCells.AddCheckBox(ws.Range["OptScalePlugIns"], global::Edsim.Properties.Settings.Default.ScalePlugIns,  false);

      PluLib.SpecialCells.AddCheckBox(ws.Range["OptIniCurve"    ], global::Edsim.Properties.Settings.Default.IniCurve,     false);
      PluLib.SpecialCells.AddCheckBox(ws.Range["OptPopCurve"    ], global::Edsim.Properties.Settings.Default.PopCurve,     false);

      ws.ProtectContents = readOnly;
    }

    /// <summary>
    /// Shows one model object on the "Parameters" sheet: name, class, substance, link, method,
    /// comments and, when enabled, its event schedule with per-constant unit and value validation.
    /// A null object writes nothing.
    /// </summary>
    private void FillObjectSheet(ModLib.TObject o)
    {
      if (!this.Visible)
        return;

      // Check for object
      if (o == null)
        return;

      ConfigureMainSheet(o); IWorksheet ws = workbookView.ActiveWorkbook.Worksheets["Parameters"];

      var readOnly = ws.ProtectContents; ws.ProtectContents = false;

      // Set object
      ws.Range["ItemObject"].Value = o.Name;
      // The runtime class name is shown, so subclasses display their own name.
      ws.Range["ItemClass"].Value = o.GetType().Name;

      // Set substance
      if (o.Substance != null)
      {
        // The substance drop-down and the "new" input title are only added when the cell is
        // unlocked; a locked cell just gets the value.
        if (!ws.Range["ItemSubstance"].Locked)
        {
          List<string> items = GetSubstanceNames();
          // Set list box
          PluLib.SpecialCells.AddListbox(ws.Range["ItemSubstance"], items);
          ws.Range["ItemSubstance"].Validation.InputTitle = "new";
        }
        ws.Range["ItemSubstance"].Value = o.Substance.Name;
        ws.Range["ItemMolWeight"].Value = o.Substance.MolWeight;
      }
      else
      {
        // Objects without a substance show "n/a" in both cells.
        ws.Range["ItemSubstance"].Value = @"n/a";
        ws.Range["ItemMolWeight"].Value = @"n/a";
      }

      // Set interactant
      PluLib.SpecialCells.AddCheckBox(ws.Range["ItemInteractant"], o.Interactant, false);
      // Set solute
      PluLib.SpecialCells.AddNumeric(ws.Range["ItemMolWeight"], false, 1, 1e6);

      // Set color
      var obj = diagram.FindNodeById(o.Name) as ShapeNode;
      // Objects without a shape node of the same id in the diagram get no color picker. A node
      // without a brush shows the default object color.
      if (obj != null)
      {
        int color = global::Edsim.Properties.Settings.Default.ObjectColor;
        if (obj.Brush != null)
          color = ((MindFusion.Drawing.SolidBrush) obj.Brush).Color.ToArgb();
        PluLib.SpecialCells.AddColorPicker(ws.Range["OptObjectColor"], color, false);
      }

      //------
      // Link
      //------
      if (o.LinkObject != null)
      {
        // Set linked object
        ws.Range["ItemLink"].Value = o.LinkObject.Name;
      }
      // The link list is rebuilt on every fill, even when the object has no current link.
      PluLib.SpecialCells.AddListbox(ws.Range["ItemLink"], FindCompatibleObjects(o), "", true);

      //--------
      // Method
      //--------
      var lst = GetMethodObjectNames(); bool hasMethod = o.hasMethod("Method") && lst.Count > 0;
      // The method list appears only if the object has a "Method" member and at least one method
      // object exists. The current method is preselected only when its name is in that list.
      if (hasMethod)
      {
        if (o.EventObject != null && lst.Contains(o.EventObject.Name))
        {
          // Set method
          ws.Range["ItemMethod"].Value = o.EventObject.Name;
        }
        // Set list box
        PluLib.SpecialCells.AddListbox(ws.Range["ItemMethod"], lst, "", true);
      }

      //----------
      // Schedule
      //----------
      bool hasSchedule = o.hasEvents;
      // The schedule is shown only for objects with events that do not hide their schedule.
      hasSchedule &= !o.HideSchedule;

      //----------
      // Comments
      //----------
      if (o.Notes != null && o.Notes != "")
      {
        // Set comments
        int rows = ws.Range["ItemComments"].RowCount;
        // Notes are split on CRLF and LF; lines beyond the comment range's row count are dropped,
        // so five lines in a three-row range write only the first three.
        string[] notes = o.Notes.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
        for (int i = 0; i < notes.Length; i++)
          if (i < rows)
          {
            ws.Range["ItemComments"].Cells[i, 0].Value = notes[i];
          }
      }

      //------
      // Rows
      //------
      if (hasSchedule)
      {
        // Set heights
        ws.Range["ItemVariables"].Offset(0, 0).RowHeight = ws.Range["ItemPadding"].RowHeight;
        ws.Range["ItemVariables"].Offset(1, 0).RowHeight = ws.Range["ItemPadding"].RowHeight;

        // The schedule body is shaded and unlocked so the user can type events into it.
        ws.Range["ItemPlaceholder"].Interior.Color = Colors.LightGreen;
        ws.Range["ItemPlaceholder"].Locked = false;

        // Set variables
        int col = 0;
        // Each event constant gets its own column: name in the header row, unit drop-down in the
        // row below it, and numeric validation with the constant's limits over the whole
        // placeholder column.
        int row = ws.Range["ItemPlaceholder"].RowCount;
        foreach (ModLib.TSymbol s in GetEventConstants(o))
        {
          PluLib.SpecialCells.AddListbox(ws.Range["ItemVariables"].Offset(1, col), GetUnitNames(s));
          ws.Range["ItemVariables"].Offset(0, col).Value = s.Name;
          ws.Range["ItemVariables"].Offset(1, col).Value = s.Unit.Name;
          ws.Range["ItemVariables"].Offset(1, col).Locked = false;
          PluLib.SpecialCells.AddComment(ws.Range["ItemVariables"].Offset(0, col), s.Description);
          PluLib.SpecialCells.AddNumeric(ws.Range["ItemPlaceholder"].Range[0, col, row, col], s.LogDist, s.MinValue, s.MaxValue);
          col++;
        }

        // Set events
        for (int i = 0; i < o.Events.Count; i++)
        {
          // Events beyond the placeholder's row count are not shown.
          if (i >= ws.Range["ItemPlaceholder"].RowCount)
            break;
          ModLib.TEvent e = o.Events[i];
          // The values written are those read back after SetEvent and GetEvent(e, false);
          // GetEvent(e, true) is called only after the cells are filled.
          o.SetEvent(e, true);
          o.GetEvent(e, false);

          ws.Range["ItemPlaceholder"].Cells[i, 0].Value = e.Eval;
          ws.Range["ItemPlaceholder"].Cells[i, 1].Value = e.Tnul;
          // Duration and interval cells stay empty unless positive.
          if (e.Tdur > 0) ws.Range["ItemPlaceholder"].Cells[i, 2].Value = e.Tdur;
          if (e.Tint > 0) ws.Range["ItemPlaceholder"].Cells[i, 3].Value = e.Tint;
          ws.Range["ItemPlaceholder"].Cells[i, 4].Value = e.Nevt;

          o.GetEvent(e, true);

          // Excluded events are marked yellow, others light green.
          ws.Range["ItemPlaceholder"].Cells[i, 0, i, 4].Interior.Color = (e.Exclude ? Colors.Yellow : Colors.LightGreen);
        }
      }

      // Adjust view
      ws.WindowInfo.ScrollRow = 10;

      // Set tooltip
      PluLib.SpecialCells.AddComment(ws.Range["ItemObject"], o.Description, 1.5, 1);

      // Protection is restored only on this path; the early returns above happen before it is
      // lifted.
      ws.ProtectContents = readOnly;
    }

    /// <summary>
    /// Shows the object's observations on the "Variables" sheet as a table with one time column
    /// followed by value columns and, where needed, standard deviation columns.
    /// </summary>
    private void FillObservationSheet(ModLib.TObject o)
    {
      if (!this.Visible)
        return;

      // Check for object
      if (o == null)
        return;

      // Initialize Excel
      ConfigureNumericSheet(o); IWorksheet ws = workbookView.ActiveWorkbook.Worksheets["Variables"];

      var readOnly = ws.ProtectContents; ws.ProtectContents = false;

      // If dimensionless units
      bool flag = PluLib.SpecialCells.GetCheckBox(ws.Range["DATUNIT"]);

      // Collect units
      // Units in dataset on horizontal scalar axis
      if (!flag)
        PluLib.SpecialCells.AddListbox(ws.Range["DATHORZ"], GetFullNames(GetVariables(o, flag, false), true), "");
      else
        PluLib.SpecialCells.AddListbox(ws.Range["DATHORZ"], GetFullNames(GetVariables(o, flag, false), true), "-");
      // The cell one row below and one column left of DATHORZ gets the unit name of the end-time
      // symbol.
      ws.Range["DATHORZ"].Cells[0,0].Offset(1,-1).Value =((ModLib.TSymbol) modelInfo.SystemInfo.Tend).Unit.Name;
      for (int i = 0;  i < 10; i++)
      {
        // Each of the ten cells below DATHORZ gets a formula taking half of the cell at the same
        // address on the 'DATA:' sheet.
        var c = ws.Range["DATHORZ"].Cells[0,i]; c.Offset(1,0).Formula = @"='DATA:'!"+c.Address+" / 2";
      }

      // Collect datasets
      List<double> datasets = GetObservationTimes(o, flag);


      // Write properties dataset (A,B,C) and variables (D,E..)
      int col = 1;
      // Columns are assigned in variable order from 1, skipping variables without observations.
      // With X (no sdev) and Y (with sdev), X takes column 1, Y column 2, Y's sdev column 3, and
      // the next variable starts at 4.
      foreach (ModLib.TSymbol v in GetVariables(o, flag, false))
      {
        var variable = (ModLib.TVariable) v;
        if (variable.Observations.Count > 0)
        {
          bool uncertainty = false;
          // Write variable name in "@D9"
          ws.Range["DATAROW0"].Cells[0,col].Offset(-2,0).Value = ((ModLib.TSymbol)variable).FullName;
          // Unlock "A10:A1008" and "@D10:@D1008"
          ws.Range["DATAROW0"].Cells[0,0].Range[0,0,999,0].Locked = false;
          // One thousand rows of the time column and of the value column are unlocked for editing.
          ws.Range["DATAROW0"].Cells[0,col].Range[0,0,999,0].Locked = false;
          // Each observation goes to the row whose index matches its time in the dataset list, so
          // observations of different variables at the same time share a row.
          foreach (ModLib.TObservation obs in variable.Observations)
          {
            // Find index slot of dataset
            int indx = datasets.IndexOf(obs.UnitTobs);
            // Write correct dataset value in slot "@A10:@A1008"
            ws.Range["DATAROW0"].Cells[indx, 0].Value = obs.UnitTobs;
            // Write correct observation value in slot "@D10:@D1008"
            ws.Range["DATAROW0"].Cells[indx, col].Value = obs.UnitValue;
            if (obs.UnitSdev > 0)
            {
              // Write standard deviation value in slot "@E10:@E1008"
              uncertainty = true;
              // A single positive sdev is enough to give the variable an sdev column; observations
              // without one leave that cell empty.
              ws.Range["DATAROW0"].Cells[indx, col+1].Value = obs.UnitSdev;
            }
            // Excluded observations are shaded yellow with wrapped text, others light green.
            ws.Range["DATAROW0"].Cells[indx, col].Interior.Color = obs.Exclude ? Colors.Yellow : Colors.LightGreen;
            ws.Range["DATAROW0"].Cells[indx, col].WrapText = obs.Exclude;
          }

          // Add uncertainty column
          if (uncertainty)
          {
            ws.Range["DATAROW0"].Cells[0,col+1].Offset(-2,0).Value = ((ModLib.TSymbol)variable).FullName + " (sdev)";
            // Unlock "@E9:@E1008"
            ws.Range["DATAROW0"].Cells[0,col+1].Range[0,0,999,0].Locked = false;
            col++;
          }
          col++;
        }
      }
      // Add cell numerical format and validation to all observation value cells
      int rows = ws.Range["DATAROW0"].RowCount;

      // The numeric check from -1e100 to 1e100 is applied to the first column only, from row 0
      // through the range's row count.
      PluLib.SpecialCells.AddNumeric(ws.Range["DATAROW0"].Range[0,0,rows,0],true,-1e100,1e100);

      ws.ProtectContents = readOnly;

      // Shading is applied after protection is restored, to the used part of DATABODY.
      ApplyLockedShading(PluLib.SpecialCells.UsedRange(ws.Range["DATABODY"]));
    }
  }
}

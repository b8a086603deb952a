/*
 * Copies values from named worksheets of the active workbook into the model's system, simulation,
 * plot and fit settings, into the application settings, and into single model objects. Numbers are
 * read from fixed cells or named ranges. Drop-down cells become enum values through their position
 * in the cell's validation list, which is split on the current culture's list separator. Object
 * references are resolved by name with FindObjectByName and FindSymbolByName. ReadObjectSheet and
 * LoadObservations also re-lock, clear or validate sheet cells while they read, so the sheet's
 * protection state changes as a side effect.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.NumLib.Fitting;

namespace Sysatro.Edsim
{
  #region Main Form Code
  public partial class MainForm : Form
  {
    #region LoadSimulationSheet
    /// <summary>
    /// Fills the system end time, the simulation settings and the plot settings from the localized
    /// simulation sheet. dataOnly gates only the end time's number; its unit and all other settings
    /// are read on every call.
    /// </summary>
    void LoadSimulationSheet(bool dataOnly = true)
    {
      IWorksheet sheet = workbookView.ActiveWorkbook.Worksheets[Localization.StringLookup.GetString(5138)];
      TSystem sys = modelInfo.SystemInfo;
      SimSet simSet = modelInfo.SimSet;
      TPlotSet plotSet = modelInfo.PlotSet;

      // The unit name sits two columns right of C13 (cell E13) and is looked up by name in the
      // quantity's units. It is set before UnitValue below, so that number is taken in the new
      // unit, and Tsim shares the same unit.
      sys.Tend.Unit = sys.Tend.Quantity.Units[sheet.Range["C13"].Offset(0, 2).Value.ToString()];
      sys.Tsim.Unit = sys.Tend.Unit;
      if (dataOnly)
      {
        sys.Tend.UnitValue = MathExt.Convert<double>(sheet.Range["C13"].Value, null, 0.0);
        // Vbak is copied from Value after UnitValue has been assigned, so it holds the newly read
        // end time.
        sys.Tend.Vbak = sys.Tend.Value;
      }

      // The cell is read as a double and then cast, which truncates, so 1000.7 becomes 1000.
      simSet.Xres = (int)MathExt.Convert<double>(sheet.Range["C15"].Value, null, 1000.0);
      simSet.dXint = MathExt.Convert<double>(sheet.Range["C16"].Value, null, 0.1);
      simSet.dXfac = MathExt.Convert<double>(sheet.Range["C17"].Value, null, 0.15);
      simSet.Yerr = MathExt.Convert<double>(sheet.Range["C18"].Value, null, 1e-6);
      simSet.Xerr = MathExt.Convert<double>(sheet.Range["C19"].Value, null, 1e-6);
      simSet.Profile.Tdal = MathExt.Convert<double>(sheet.Range["C20"].Value, null, 0.0);
      simSet.Profile.Ttop = MathExt.Convert<double>(sheet.Range["C21"].Value, null, 0.0);

      plotSet.Xfont = MathExt.Convert<double>(sheet.Range["C23"].Value, null, 10.0);
      plotSet.Yfont = MathExt.Convert<double>(sheet.Range["C24"].Value, null, 10.0);
      plotSet.CIRange = MathExt.Convert<double>(sheet.Range["C25"].Value, null, 95.0);
      plotSet.CIBrightness = MathExt.Convert<double>(sheet.Range["C27"].Value, null, 0.8);
      plotSet.CIWeight = MathExt.Convert<double>(sheet.Range["C29"].Value, null, 1.5);

      char[] listSep = culture.TextInfo.ListSeparator.ToCharArray();
      // IndexOf gives the position of the cell's text in its drop-down list, e.g. list
      // "Euler;RK4;Gear" with ";" as separator and value "RK4" gives 1. A value not in the list
      // gives -1, which is cast as is.
      simSet.IntMethod = (IntMethod)Array.IndexOf(sheet.Range["C31"].Validation.Formula1.Split(listSep), sheet.Range["C31"].Value);
      simSet.Preset.DetectPeak = (PeakDetect)Array.IndexOf(sheet.Range["C32"].Validation.Formula1.Split(listSep), sheet.Range["C32"].Value);
      simSet.Preset.DetectLevel = (LevelDetect)Array.IndexOf(sheet.Range["C33"].Validation.Formula1.Split(listSep), sheet.Range["C33"].Value);

      simSet.Preset.NormOutput = PluLib.SpecialCells.GetCheckBox(sheet.Range["C34"]);
      simSet.Preset.ObsOutput = PluLib.SpecialCells.GetCheckBox(sheet.Range["C35"]);
      simSet.Preset.EventOutput = PluLib.SpecialCells.GetCheckBox(sheet.Range["C36"]);
      simSet.Preset.UseProfile = PluLib.SpecialCells.GetCheckBox(sheet.Range["C37"]);
      // This flag is always cleared here, whatever the sheet holds.
      simSet.Preset.AbortOnSS = false;
      plotSet.Xlog = PluLib.SpecialCells.GetCheckBox(sheet.Range["C38"]);
      plotSet.Ylog = PluLib.SpecialCells.GetCheckBox(sheet.Range["C39"]);
      plotSet.Xgrid = PluLib.SpecialCells.GetCheckBox(sheet.Range["C40"]);
      plotSet.Ygrid = PluLib.SpecialCells.GetCheckBox(sheet.Range["C41"]);

      // Names come from cells C28, C26, C30 and C42. The "as TVariable" casts give null when a
      // name resolves to a symbol that is not a variable.
      simSet.Profile.EventObject = FindObjectByName(sheet.Range["C28"].Value);
      simSet.Profile.ProfileVar = FindSymbolByName(sheet.Range["C26"].Value) as TVariable;
      plotSet.Xvar = FindSymbolByName(sheet.Range["C30"].Value) as TVariable;
      plotSet.Yvar = FindSymbolByName(sheet.Range["C42"].Value) as TVariable;
    }
    #endregion

    #region LoadFitSheet
    /// <summary>
    /// Fills the fit settings from the Methods sheet: three drop-downs map to enums by list
    /// position, four numeric cells, and two Bayes checkboxes. The iteration counts are truncated
    /// to int.
    /// </summary>
    void LoadFitSheet(bool dataOnly = true)
    {
      IWorksheet sheet = workbookView.ActiveWorkbook.Worksheets["Methods"];
      FitSet fitSet = modelInfo.FitSet;

      char[] listSep = culture.TextInfo.ListSeparator.ToCharArray();
      fitSet.Method = (FitMethod)Array.IndexOf(sheet.Range["B3"].Validation.Formula1.Split(listSep), sheet.Range["B3"].Value);
      fitSet.Mode = (EGradient)Array.IndexOf(sheet.Range["B4"].Validation.Formula1.Split(listSep), sheet.Range["B4"].Value);
      fitSet.Mods = (EGradient)Array.IndexOf(sheet.Range["B5"].Validation.Formula1.Split(listSep), sheet.Range["B5"].Value);
      fitSet.Stop = MathExt.Convert<double>(sheet.Range["C19"].Value, null, 1e-8);
      fitSet.MaxIter = (int)MathExt.Convert<double>(sheet.Range["C21"].Value, null, 0.0);
      fitSet.OutIter = (int)MathExt.Convert<double>(sheet.Range["C22"].Value, null, 1.0);
      fitSet.PFactor = MathExt.Convert<double>(sheet.Range["C23"].Value, null, 2.0);
      fitSet.Bayes = PluLib.SpecialCells.GetCheckBox(sheet.Range["B25"]);
      fitSet.PorrBayes = PluLib.SpecialCells.GetCheckBox(sheet.Range["B26"]);

      // Checking Bayes rebuilds the model from the diagram and stores it in modelInfo.Model as a
      // side effect. Only parameters flagged both Bayes and Fitted count. With none, the user is
      // told, the Bayes panel is closed and the flag is cleared.
      if (fitSet.Bayes)
      {
        modelInfo.Model = BuildModelFromDiagram();
        int n = ((TModel)modelInfo.Model).Parameters.Values.Count(p => p.Bayes && p.Fitted);
        if (n == 0)
        {
          logger.Out("No parameters selected for fitting with Bayes' Rule.\nNote that 'Independent' cannot be used as an explanatory variable in Bayes' Rule.", null);
          ToggleSplitPanel(mainSplitter, BayesButton, false);
          fitSet.Bayes = false;
        }
      }
      // PorrBayes survives only while Bayes is on, including the case where Bayes was just
      // switched off above.
      if (!fitSet.Bayes) fitSet.PorrBayes = false;
    }
    #endregion

    #region SaveSettingsSheet
    /// <summary>
    /// Copies three color pickers and the checkbox options from the Processes sheet into the
    /// application settings and saves them. Only then are GuiScale and ApplyToolbarSize run, so the
    /// new scale and button-size choices take effect at once.
    /// </summary>
    void SaveSettingsSheet(bool dataOnly = true)
    {
      IWorksheet sheet = workbookView.ActiveWorkbook.Worksheets["Processes"];

      global::Edsim.Properties.Settings.Default.DesktopColor = PluLib.SpecialCells.GetColorPicker(sheet.Range["C2"]);
      global::Edsim.Properties.Settings.Default.ObjectColor = PluLib.SpecialCells.GetColorPicker(sheet.Range["D2"]);
      global::Edsim.Properties.Settings.Default.LinkColor = PluLib.SpecialCells.GetColorPicker(sheet.Range["E2"]);
      global::Edsim.Properties.Settings.Default.StartExcel = PluLib.SpecialCells.GetCheckBox(sheet.Range["C3"]);
      global::Edsim.Properties.Settings.Default.StartVisio = PluLib.SpecialCells.GetCheckBox(sheet.Range["C4"]);
      global::Edsim.Properties.Settings.Default.ErrorDialog = PluLib.SpecialCells.GetCheckBox(sheet.Range["C5"]);
      global::Edsim.Properties.Settings.Default.LargeButtons = PluLib.SpecialCells.GetCheckBox(sheet.Range["C11"]);
      global::Edsim.Properties.Settings.Default.ScaleDiagram = PluLib.SpecialCells.GetCheckBox(sheet.Range["C6"]);
      global::Edsim.Properties.Settings.Default.ScaleInput = PluLib.SpecialCells.GetCheckBox(sheet.Range["C7"]);
      global::Edsim.Properties.Settings.Default.ScaleOutput = PluLib.SpecialCells.GetCheckBox(sheet.Range["C8"]);
      global::Edsim.Properties.Settings.Default.ScalePlugIns = PluLib.SpecialCells.GetCheckBox(sheet.Range["C9"]);
      global::Edsim.Properties.Settings.Default.IniCurve = PluLib.SpecialCells.GetCheckBox(sheet.Range["C12"]);
      global::Edsim.Properties.Settings.Default.PopCurve = PluLib.SpecialCells.GetCheckBox(sheet.Range["C18"]);
      global::Edsim.Properties.Settings.Default.Save();
      GuiScale(true);
      ApplyToolbarSize();
    }
    #endregion

    #region ReadObjectSheet
    /// <summary>
    /// Updates one object from the Parameters sheet's named ranges and returns at once for a null
    /// item. Locked cells mark fields that do not apply to this object, and those fields are
    /// skipped or left null.
    /// </summary>
    void ReadObjectSheet(TObject Item, bool dataOnly = true)
    {
      if (Item == null) return;

      IWorksheet sheet = workbookView.ActiveWorkbook.Worksheets["Parameters"];
      if (!sheet.Range["ItemSubstance"].Locked)
      {
        // The substance is reset to "N/A" with weight 1 first, so an empty name cell leaves that
        // value. A name with a weight uses both cells; a name alone uses the one-argument
        // constructor.
        Item.Substance = new TSubstance("N/A", 1);
        if (sheet.Range["ItemSubstance"].Value != null)
        {
          if (sheet.Range["ItemMolWeight"].Value != null)
          {
            Item.Substance = new TSubstance(sheet.Range["ItemSubstance"].Value.ToString(), MathExt.Convert<double>(sheet.Range["ItemMolWeight"].Value, 1.0));
          }
          else
          {
            Item.Substance = new TSubstance(sheet.Range["ItemSubstance"].Value.ToString());
          }
        }
      }
      Item.LinkObject = null;
      Item.LinkObject = FindObjectByName(sheet.Range["ItemLink"].Value);
      // EventObject is cleared first and looked up only when the method cell is unlocked, so a
      // locked cell leaves it null.
      Item.EventObject = null;
      if (!sheet.Range["ItemMethod"].Locked)
      {
        Item.EventObject = FindObjectByName(sheet.Range["ItemMethod"].Value);
      }
      Item.Interactant = PluLib.SpecialCells.GetCheckBox(sheet.Range["ItemInteractant"]);

      Item.Notes = "";
      // Each cell of the comment range adds its text plus a newline, and empty cells give empty
      // lines. TrimEnd then strips every trailing CR and LF, e.g. "a", empty, "b", empty gives
      // "a\n\nb\n\n" and then "a\n\nb".
      object[,] n = ((object[,])sheet.Range["ItemComments"].Value);
      for (int i = 0; i < n.Length; i++)
      {
        if (n[i, 0] != null) Item.Notes += n[i, 0].ToString();
        Item.Notes += Environment.NewLine;
      }
      Item.Notes = Item.Notes.TrimEnd(Environment.NewLine.ToCharArray());

      // The event block runs only while the placeholder is unlocked. It then re-locks the
      // placeholder for objects without events, which skips this block on later reads.
      if (!sheet.Range["ItemPlaceholder"].Locked)
      {
        IRange Evt = sheet.Range["ItemPlaceholder"];
        sheet.Range["ItemPlaceholder"].Locked = !Item.hasEvents;
        if (Item.hasEvents)
        {
          var k = 0;
          // Event constant units are read from the row below their names, one column per constant
          // in order, where the object sheet writes them.
          foreach (TSymbol constant in GetEventConstants(Item))
            constant.Unit = ResolveUnit(constant.Unit, sheet.Range["ItemVariables"].Offset(1, k++).Value, null);
          // Constant units are always refreshed, but the event list is rebuilt only when dataOnly
          // is set. Returning here leaves the existing events untouched.
          if (!dataOnly) return;
          Item.Events.Clear();
          // Each placeholder row with a non-empty first cell becomes one event: time, amplitude,
          // width, asymmetry and a unit count that is truncated to int. Rows with an empty first
          // cell are skipped.
          for (int i = 0; i < Evt.RowCount; i++)
          {
            double time = MathExt.Convert<double>(Evt.Cells[i, 0].Value, null, 0.0);
            if (Evt.Cells[i, 0].Value != null)
            {
              double amp = MathExt.Convert<double>(Evt.Cells[i, 1].Value, null, 0.0);
              double wid = MathExt.Convert<double>(Evt.Cells[i, 2].Value, null, 0.0);
              double asy = MathExt.Convert<double>(Evt.Cells[i, 3].Value, null, 0.0);
              double unt = MathExt.Convert<double>(Evt.Cells[i, 4].Value, null, 1.0);
              TEvent ev = Item.AddUnitEvent(time, amp, wid, asy, (int)unt, 0);
              // A yellow fill on the time cell marks the event as excluded.
              ev.Exclude = (Evt.Cells[i, 0].Interior.Color == SpreadsheetGear.Colors.Yellow);
            }
          }

          // Events are sorted after reading, so row order on the sheet does not matter.
          Item.SortEvents();
        }
      }
    }
    #endregion

    #region LoadObservations

    /// <summary>
    /// Rebuilds the observation lists from the Variables sheet, and does nothing unless dataOnly is
    /// set. Column 0 of the used data range holds times, and each other column is labeled two rows
    /// above the first data row. The C3 checkbox chooses which variables' observations are cleared
    /// first.
    /// </summary>
    void LoadObservations(TObject Item, bool dataOnly = true)
    {
      if (Item == null) return;
      if (!dataOnly) return;

      IWorksheet sheet = workbookView.ActiveWorkbook.Worksheets["Variables"];
      bool isChecked = PluLib.SpecialCells.GetCheckBox(sheet.Range["C3"]);

      IRange Obs = PluLib.SpecialCells.UsedRange(sheet.Range["DATAROW0"]);

      foreach (TSymbol As in GetVariables(Item, isChecked, false))
        ((TVariable)As).Observations.Clear();

      int rows = sheet.Range["DATAROW0"].RowCount;

      string key;
      TVariable Var;
      bool isReg;
      // The first pass sets up the cells only. A labeled column gets numeric validation from its
      // variable's log flag and range, or a ±1e100 range when the label is not a symbol. An
      // unlabeled column is locked and cleared, while the time column stays editable. Protection
      // is lifted around these edits and restored afterward.
      for (int col = 1; col < Obs.ColumnCount; col++)
      {
        isReg = true;
        if (Obs.Cells[0, col].Offset(-2, 0).Value != null)
        {
          // first setup new columns
          isReg = false;
          key = Obs.Cells[0, col].Offset(-2, 0).Value.ToString();
          if (Item.Model.Symbols.ContainsKey(key))
          {
            Var = (TVariable)Item.Model.Symbols[key];
            PluLib.SpecialCells.AddNumeric(sheet.Range["DATAROW0"].Range[0, col, rows, col], Var.LogDist, Var.UnitMinValue, Var.UnitMaxValue);
          }
          else
          {
            PluLib.SpecialCells.AddNumeric(sheet.Range["DATAROW0"].Range[0, col, rows, col], true, -1e100, 1e100);
          }
        }
        sheet.ProtectContents = false;
        sheet.Range["DATAROW0"].Range[0, 0, 999, 0].Locked = false;
        sheet.Range["DATAROW0"].Range[0, col, 999, col].Locked = isReg;
        if (isReg == true) sheet.Range["DATAROW0"].Range[0, col, 999, col].ClearContents();
        sheet.ProtectContents = true;
      }

      // Shading is applied after the pass above, so it reflects the new locked state.
      ApplyLockedShading(PluLib.SpecialCells.UsedRange(sheet.Range["DATABODY"]));
      for (int col = 1; col < Obs.ColumnCount; col++)
      {
        // The second pass reads values. A value column adds at most one observation per time, so
        // later duplicate times are ignored. An sdev column only sets UnitSdev on an observation
        // that already exists at the same time. It therefore has to follow its value column, e.g.
        // T=2 with value 5 adds an observation, and T=2 with sdev 0.3 then sets its deviation.
        if (Obs.Cells[0, col].Offset(-2, 0).Value == null) continue;
        string key2 = Obs.Cells[0, col].Offset(-2, 0).Value.ToString();
        // A key ending in " (sdev)" marks a standard deviation column, as the observation sheet
        // writes it; the rest is the symbol's full name.
        bool isSd = key2.EndsWith(" (sdev)");

        key2 = key2.Replace(" (sdev)", "");
        Var = (TVariable)Item.Model.Symbols[key2];
        for (int row = 0; row < Obs.RowCount; row++)
        {
          if (Obs.Cells[row, 0].Value != null && Obs.Cells[row, col].Value != null)
          {
            double Tobs = MathExt.Convert<double>(Obs.Cells[row, 0].Value, null, 0.0);
            double val = MathExt.Convert<double>(Obs.Cells[row, col].Value, null, 0.0);
            TObservation obs = Var.Observations.Find(obs2 => (obs2.Tobs == Tobs));

            if (obs == null)
            {
              // add each observation only once
              if (!isSd)
              {
                obs = Var.AddObservation(Tobs, val, true);
                obs.Exclude = (Obs.Cells[row, col].Interior.Color == SpreadsheetGear.Colors.Yellow);
              }
            }
            else if (isSd)
            {
              obs.UnitSdev = val;
            }
          }
        }

        // Under WLSD or WLSS weighting, the variable falls back to OLSR when the four unit sd
        // terms sum to zero and either there are no observations or not every observation has Sdev
        // > 0. For example, zero sd terms with 5 observations, of which 3 have a deviation, gives
        // OLSR.
        if (Var.Weighting == EWeighting.WLSD || Var.Weighting == EWeighting.WLSS)
        {
          double d = Var.UnitSd0 + Var.UnitSd1 + Var.UnitSd2 + Var.UnitSd3;
          int iObs = Var.Observations.Count;
          int iSdv = Var.Observations.Count(obs => obs.Sdev > 0);
          if ((d == 0) && ((iObs == 0) || (iObs != iSdv))) Var.Weighting = EWeighting.OLSR;
        }
      }
    }

    #endregion
  }
  #endregion
}

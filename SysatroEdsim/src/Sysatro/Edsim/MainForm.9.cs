/*
 * These methods copy the FitData worksheet of the active workbook into a fitting object's model:
 * observations, correlations, variable display and weighting settings, parameters, constants,
 * option constants and external names. Each loader reads the population-fit checkbox to choose
 * which symbol list to walk. It matches sheet rows to symbols by a running index, so the worksheet
 * rows must follow the order in which those getter methods return symbols. With userEntry false,
 * numeric values are skipped, and some loaders do nothing at all. Weighting and Bayes flags are
 * switched off when the sheet gives them no SD or prior data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;


using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.NumLib.Fitting;

using MindFusion.Drawing;
using MindFusion.Diagramming;

using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;


namespace Sysatro.Edsim
{
  public partial class MainForm : Form
  {
    //-------------------------------------------------------------
    #region Fitting tables
    //-------------------------------------------------------------

    void LoadObservations(TObject objFitting, bool userEntry = true)
    {
      // Null objects and non-user loads leave existing observations untouched.
      if (objFitting == null) return;
      if (!userEntry) return;
      
      IWorksheet wsFitData = workbookView.ActiveWorkbook.Worksheets[TabName.FitData];
      bool systemFit = wsFitData.Range[CellAddr.cbPopulationFit].GetCheckBox();
      // UsedRange limits both passes to columns and rows that hold data; rowCount below spans the
      // whole fit range.
      IRange rgFitRange = wsFitData.Range[CellAddr.rgFitRange].UsedRange();
      
      // Every variable's observations are cleared before reloading, so cells removed from the
      // sheet also vanish from the model.
      foreach (TVariable v in GetSymbols(objFitting, systemFit, false)) v.Observations.Clear();
      int rowCount = wsFitData.Range[CellAddr.rgFitRange].RowCount;
      // Column 0 holds time, so value columns start at 1.
      for (int i = 1; i < rgFitRange.ColumnCount; ++i)
      {
        bool noSD = true;
        // A column's header sits two rows above its first data cell; a column without a header is
        // treated as having no SD data.
        if (rgFitRange.Cells[0, i].Offset(-2, 0).Value != null)
        {
          noSD = false;
          string name = rgFitRange.Cells[0, i].Offset(-2, 0).Value.ToString();
          if (objFitting.Model.Symbols.ContainsKey(name))
          {
            TVariable v = objFitting.Model.Symbols[name] as TVariable;
            // Known symbols get AddNumeric with their log flag and unit bounds; unknown headers
            // get the wide range -1e100 to 1e100.
            wsFitData.Range[CellAddr.rgFitRange].Range[0, i, rowCount, i].AddNumeric(v.LogDist, v.UnitMinValue, v.UnitMaxValue);
          }
          else wsFitData.Range[CellAddr.rgFitRange].Range[0, i, rowCount, i].AddNumeric(true, -1e100, 1e100);
        }

        // Locking changes need protection lifted, then restored after each column.
        wsFitData.ProtectContents = false;
        wsFitData.Range[CellAddr.rgFitRange].Range[0, 0, 999, 0].Locked = false;  // time column white
        // SD cells for a column without a header are locked and emptied below.
        wsFitData.Range[CellAddr.rgSD].Range[0, i, 999, i].Locked = noSD;          
        if (noSD) wsFitData.Range[CellAddr.rgSD].Range[0, i, 999, i].ClearContents();
        wsFitData.ProtectContents = true;
      }

      ColorCellsByLock(wsFitData.Range[CellAddr.rgFitRange].UsedRange());

      for (int col = 1; col < rgFitRange.ColumnCount; ++col)
      {
        if (rgFitRange.Cells[0, col].Offset(-2, 0).Value != null)
        {
          string name = rgFitRange.Cells[0, col].Offset(-2, 0).Value.ToString();
          // A three-part name such as "a.b.c" marks a population SD column; it is cut to "a.b" so
          // it finds the same variable as its value column.
          bool noSD = name.Split('.').Length == 3;  // fit by population
          if (name.Split('.').Length >= 2) name = name.Split('.')[0] + "." + name.Split('.')[1];
          TVariable v = objFitting.Model.Symbols.ContainsKey(name) ? objFitting.Model.Symbols[name] as TVariable : null;
          if (v == null) continue;
          
          for (int row = 0; row < rgFitRange.RowCount; ++row)
          {
            // Rows lacking either a time or a value are skipped.
            if (rgFitRange.Cells[row, 0].Value != null && rgFitRange.Cells[row, col].Value != null)
            {
              TObservation obs;
              double Tobs = rgFitRange.Cells[row, 0].Value.Convert<double>();
              double Vobs = rgFitRange.Cells[row, col].Value.Convert<double>();
              // Log-distributed variables cannot take a zero value.
              if (v.LogDist && Vobs == 0) continue; // must be positive
              // Observations are matched by exact time equality, so an SD column only fills rows
              // that an earlier value column already created.
              obs = v.Observations.Find(o => o.Tobs == Tobs);
              if (obs == null)
              {
                if (!noSD) obs = v.AddObservation(Tobs, Vobs, true);
                // A yellow cell marks an observation as excluded from the fit.
                if (obs != null) obs.Exclude = rgFitRange.Cells[row, col].Interior.Color == Colors.Yellow;
              }
              else if (noSD) obs.UnitSdev = Vobs;
            }
          }
          
          if (v.Weighting == EWeighting.SD1Var || v.Weighting == EWeighting.SD2Var)
          {
            // make sure there is enough info in maintab to determine SD
            double sd = v.UnitSd0 + v.UnitSd1 + v.UnitSd2 + v.UnitSd3;
            int unitSdObs = v.Observations.Count;
            int numSdObs = v.Observations.Count(o => o.UnitSdev > 0);
            // Variance weighting needs either nonzero SD coefficients or a positive SD on every
            // observation; for example, 5 observations with only 3 SDs and all coefficients zero
            // fall back to EWeighting.N.
            if (sd == 0 && (unitSdObs == 0 || unitSdObs != numSdObs)) v.Weighting = EWeighting.N;
          }
        }
      }
    }

    void LoadCorrelations(TObject objFitting, bool userEntry = true)
    {
      // Correlations are only read for user entry.
      if (objFitting == null || !userEntry) return;

      IWorksheet wsFitData = workbookView.ActiveWorkbook.Worksheets[TabName.FitData];

      bool systemFit = wsFitData.Range[CellAddr.cbPopulationFit].GetCheckBox();
      // This checkbox decides whether sheet values go to the individual fields or the population
      // (Pop) fields.
      bool fromOptmz = wsFitData.Range[CellAddr.rgCorrelations].Offset(0, -2).GetCheckBox();
      List<TSymbol> fitCoreStates = GetModelSymbols(systemFit);

      int fvcnt = fitCoreStates.Count;
      for (int f = 0; f < fvcnt; ++f)
      {
        TParameter p = fitCoreStates[f] as TParameter;
        // Parameter rows start two rows below the anchor, with the value in column 1 and the
        // uncertainty in column 3.
        double uv = wsFitData.Range[CellAddr.rgParamLowLimits].Offset(f + 2, 1).Value.Convert<double>();
        double unc = wsFitData.Range[CellAddr.rgParamLowLimits].Offset(f + 2, 3).Value.Convert<double>();
        if (!fromOptmz) p.UnitValue = uv;
        else p.UnitPopValue = uv;
        if (!fromOptmz) p.UnitSdev = unc;
        else p.UnitPopSdev = unc;
      }

      // Only the lower triangle is read: f=0, v=1 reads row offset 3, column 5; f=1, v=2 reads row
      // 4, column 7, so each parameter takes two columns.
      for (int f = 0; f < fvcnt - 1; ++f)
        for (int v = f + 1; v < fvcnt; ++v)
        {
          IRange rcell = wsFitData.Range[CellAddr.rgCorrelations].Offset(v + 2, f * 2 + 5);
          double corr = rcell.Value.Convert<double>();
          // Zero cells make no call, so only nonzero correlations are passed on.
          if (corr != 0)
            modelInfo.SetCorrelation(fitCoreStates[f].FullName, fitCoreStates[v].FullName, corr, fromOptmz);
        }
    }

    void LoadSymbolSettings(TObject objFitting, bool userEntry = true)
    {
      //-- populate variable fitting routine

      if (objFitting == null) return;

      IWorksheet wsFitData = workbookView.ActiveWorkbook.Worksheets[TabName.FitData];

      bool systemFit = wsFitData.Range[CellAddr.cbPopulationFit].GetCheckBox();
      bool fromOptmz = wsFitData.Range[CellAddr.rgCorrelations].Offset(0, -2).GetCheckBox();
      int index = 0;
      // Row index tracks the enumeration order of GetSymbols; each setting is read from a named
      // anchor with its own column offset.
      foreach (TVariable v in GetSymbols(objFitting, systemFit, true))
      {
        // Fixed units are kept; other units are resolved from the unit cell with no fallback.
        if (!v.Unit.IsFixed)
          v.Unit = ResolveUnit(v.Unit, wsFitData.Range[CellAddr.rgVariableCnstUnit].Offset(index, 3).Value, null);

        v.Observed = wsFitData.Range[CellAddr.rgVariables].Offset(index, 5).GetCheckBox();
        v.Axis = wsFitData.Range[CellAddr.rgFitPlots].Offset(index, 6).GetCheckBox() ? 1 : 0;
        v.Line = wsFitData.Range[CellAddr.rgExtrapolate].Offset(index, 7).GetCheckBox() ? 1 : 0;
        v.Color = wsFitData.Range[CellAddr.rgPlotCells].Offset(index, 8).GetColorPicker();
        if (v is TDifVariable) (v as TDifVariable).DetectPeak = wsFitData.Range[CellAddr.rgSimpleAnalysis].Offset(index, 9).GetCheckBox();
        if (v is TIntVariable) (v as TIntVariable).NoInt = wsFitData.Range[CellAddr.rgSimpleAnalysisInt].Offset(index, 10).GetCheckBox();
        v.LogDist = wsFitData.Range[CellAddr.rgLog].Offset(index, 11).GetCheckBox();

        // Enum.Parse matches the cell text case-insensitively and throws if the text names no
        // EWeighting member.
        v.Weighting = (EWeighting)Enum.Parse(typeof(EWeighting), wsFitData.Range[CellAddr.rgVarWeighting].Offset(index, 13).Text, true);
        // Values and the four SD coefficients (every other column from 15 to 21) are only taken
        // from user entry.
        if (userEntry)
        {
          double uv = wsFitData.Range[CellAddr.rgOptimize].Offset(index, 1).Value.Convert<double>();
          v.UnitSd0 = wsFitData.Range[CellAddr.rgWeightSD].Offset(index, 15).Value.Convert<double>();
          v.UnitSd1 = wsFitData.Range[CellAddr.rgWeightSD].Offset(index, 17).Value.Convert<double>();
          v.UnitSd2 = wsFitData.Range[CellAddr.rgWeightSD].Offset(index, 19).Value.Convert<double>();
          v.UnitSd3 = wsFitData.Range[CellAddr.rgWeightSD].Offset(index, 21).Value.Convert<double>();
          if (!fromOptmz) v.UnitValue = uv;
          else v.UnitPopValue = uv;
        }
        if (v.Weighting == EWeighting.SD1Var || v.Weighting == EWeighting.SD2Var)
        {
          // make sure there is enough info in maintab to determine SD
          double sd = v.UnitSd0 + v.UnitSd1 + v.UnitSd2 + v.UnitSd3;
          // This check sees whatever observations are attached at the time, which LoadObservations
          // replaces.
          int unitSdObs = v.Observations.Count;
          int numSdObs = v.Observations.Count(o => o.UnitSdev > 0);
          if (sd == 0 && (unitSdObs == 0 || unitSdObs != numSdObs))
          {
            logger.Out("resetting weighting to None: " + v.FullName);
            // Each reset is logged and the Bayes split panel is hidden.
            ToggleSplitPanel(ChartSplit, BayesToolButton, false);
            v.Weighting = EWeighting.N;
          }
        }
        index++;
      }
    }

    void LoadParameters(TObject objFitting, bool userEntry = true)
    {
      if (objFitting == null) return;

      IWorksheet wsFitData = workbookView.ActiveWorkbook.Worksheets[TabName.FitData];

      bool systemFit = wsFitData.Range[CellAddr.cbPopulationFit].GetCheckBox();
      bool fromOptmz = wsFitData.Range[CellAddr.rgCorrelations].Offset(0, -2).GetCheckBox();
      int index = 0;
      foreach (TParameter p in GetObjectSymbols(objFitting, systemFit))
      {
        // The unit is resolved even for read-only parameters, falling back to the base unit.
        p.Unit = ResolveUnit(p.BaseUnit, wsFitData.Range[CellAddr.rgParamUnits].Offset(index, 5).Value, p.BaseUnit);
        // Read-only rows still advance the index so later rows stay aligned.
        if (p.ReadOnly) { index++; continue; }
        p.Fitted = wsFitData.Range[CellAddr.rgVariables].Offset(index, 7).GetCheckBox();
        p.Bayes = wsFitData.Range[CellAddr.rgVariables].Offset(index, 8).GetCheckBox();
        p.LogDist = wsFitData.Range[CellAddr.rgVariables].Offset(index, 9).GetCheckBox();
        // 1 is passed as the default scaling factor.
        p.ScalerFactor = wsFitData.Range[CellAddr.rgClear].Offset(index, 13).Value.Convert<double>(null, 1d);
        p.ScalerFormat = (int)wsFitData.Range[CellAddr.rgClear].Offset(index, 15).Value.Convert<double>();
        // A name that resolves to a non-variable symbol yields null through the as cast.
        p.ScalerSymbol = FindSymbolByFullName(wsFitData.Range[CellAddr.rgClear].Offset(index, 11).Value) as TVariable;
        p.CovarSymbol = FindSymbolByFullName(wsFitData.Range[CellAddr.rgClear].Offset(index, 17).Value) as TVariable;
        if (userEntry)
        {
          double uv = wsFitData.Range[CellAddr.rgOptimize].Offset(index, 1).Value.Convert<double>();
          double unc = wsFitData.Range[CellAddr.rgOptimize].Offset(index, 3).Value.Convert<double>();
          if (!fromOptmz) p.UnitValue = uv;
          else p.UnitPopValue = uv;
          if (!fromOptmz) p.UnitSdev = unc;
          else p.UnitPopSdev = unc;
        }

        // Bayes fitting needs both a population value and a population SD; each missing one is
        // logged separately, so a parameter can log twice.
        if (p.Bayes)
        {
          if (p.UnitPopValue == 0)
          {
            logger.Out("Resetting Bayes False - no priors: " + p.FullName);
            ToggleSplitPanel(ChartSplit, BayesToolButton, false);
            p.Bayes = false;
          }
          if (p.UnitPopSdev == 0)
          {
            logger.Out("Resetting Bayes False - no variances: " + p.FullName);
            ToggleSplitPanel(ChartSplit, BayesToolButton, false);
            p.Bayes = false;
          }
        }

        index++;
      }
    }

    void LoadConstants(TObject objFitting, bool userEntry = true)
    {
      if (objFitting == null) return;

      IWorksheet wsFitData = workbookView.ActiveWorkbook.Worksheets[TabName.FitData];

      bool systemFit = wsFitData.Range[CellAddr.cbPopulationFit].GetCheckBox();
      int index = 0;
      foreach (TConstant c in GetSortedSymbols(objFitting, systemFit))
      {
        if (c.ReadOnly) { index++; continue; }

        // The unit is looked up by the cell text within the constant's quantity.
        c.Unit = c.Unit.Quantity.Units[wsFitData.Range[CellAddr.rgConstants].Offset(index, 3).Value.ToString()];
        if (userEntry) c.UnitValue = wsFitData.Range[CellAddr.rgConstants].Offset(index, 1).Value.Convert<double>();
        index++;
      }
    }

    void LoadOptConstants(TObject objFitting, bool userEntry = true)
    {
      if (objFitting == null) return;

      IWorksheet wsFitData = workbookView.ActiveWorkbook.Worksheets[TabName.FitData];

      bool systemFit = wsFitData.Range[CellAddr.cbPopulationFit].GetCheckBox();
      int index = 0;
      foreach (TOptConstant c in GetSortedTypedSymbols(objFitting, systemFit))
      {
        if (c.ReadOnly) { index++; continue; }

        // An empty option cell becomes an empty string.
        if (userEntry) c.Option = wsFitData.Range[CellAddr.rgOptConsts].Offset(index, 1).Value.Convert<string>(null, "");

        index++;
      }
    }

    void LoadExternalNames(TObject objFitting, bool userEntry = true)
    {
      if (objFitting == null) return;
      // External names are only read for user entry.
      if (!userEntry) return;
      IWorksheet wsFitData = workbookView.ActiveWorkbook.Worksheets[TabName.FitData];

      bool systemFit = wsFitData.Range[CellAddr.cbPopulationFit].GetCheckBox();
      int index = 0;
      foreach (TSymbol s in GetSortedExternals(objFitting, systemFit))
      {
        s.ExtName = wsFitData.Range[CellAddr.rgFitExtPlots].Offset(index, 1).Value.Convert<string>(null, "");
        ++index;
      }
    }

    //-------------------------------------------------------------

    void UpdateOptimizationCharts()
    {
      // optimization plots

      chartView.BeginUpdate();
      // try/finally makes sure EndUpdate runs, so the chart view resumes redrawing even if the
      // loop throws.
      try
      {
        IChart chart = ((IChartSheet)chartView.ActiveWorkbook.Sheets[TabName.OptPlot]).Chart;

        foreach (ShapeNode n in diagram.Nodes)
        {
          // Only nodes showing a stretched image are restored: their shape comes back from their
          // tagged object, the image is cleared, the fill made opaque and the text refreshed.
          if (n.Image != null && n.ImageAlign == ImageAlign.Stretch)
          {
            n.Shape = GetNodeShape(n.Tag as TObject);
            n.Image = null;
            n.Transparent = false;
            UpdateNodeText(n, false);
          }
        }
      }
      finally { chartView.EndUpdate(); }
    }
    #endregion
  }
}

/*
 * Writes a model's simulation and fit results into a SpreadsheetGear workbook shown in a
 * WorkbookView, and builds the matching chart series. Run and Fit subscribe Output to the
 * simulator's output event, call PreSim to resolve the chart and the named ranges on the "Sim",
 * "Fit", "Observations", "Symbols" and "Debug" sheets and clear them, let the model run while
 * Output writes one row per point, then call PostSim to build series, axes, observation markers,
 * symbol tables and diagnostics. Fit also redraws the chart on each fitter report and ends with
 * PostFit's fit report. PreSim must run before any method that uses the range or chart fields. The
 * Store and Load methods export chart series to XML, CSV or an R script and read XML, CSV and
 * two-column text back as literal-array series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Windows.Forms;

using Sysatro.Edsim.NumLib.Fitting;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.FileLib;

namespace Sysatro.Edsim.OutSsg
    {
    public class SsgOutput
        {
        /// <summary>
        /// When left at default(DateTime), x values and observation times are written as plain unit
        /// values; otherwise hours are added to this date and the cells get the date format built
        /// in the constructor.
        /// </summary>
        public DateTime DateOffset;
        /// <summary>
        /// Number of output rows written so far, as the last index plus one; BuildSeries sizes
        /// series ranges from it.
        /// </summary>
        long Ndat;

        string chartName;
        WorkbookView view;
        TWorkModel model;
        Simulator simulator;
        Fitter fitter;

        TVariable[] vars;

        /// <summary>
        /// These sheets and the ranges below are only set in PreSim and are reused by every later
        /// writer.
        /// </summary>
        IWorksheet outSheet, fitSheet, obsSheet, symSheet, dbgSheet;
        ISheet chtSheet;

        IChart chart;
        IRange info, output, obs, sym, dbg, fdata;
        ISeriesCollection scol;

        /// <summary>
        /// Date-time number format: the first two parts of the culture's short date pattern plus
        /// its short time pattern.
        /// </summary>
        string dformat;

        //-------------------------
        public SsgOutput(WorkbookView view)
            {
            this.view = view;
            this.chartName = "Chart";

            view.BackgroundCalculation = false;     // workaround

            // Builds dformat from the workbook culture. For example, with separator "/", pattern
            // "dd/MM/yyyy" and time pattern "HH:mm", the split gives {"dd","MM","yyyy"}, so
            // dformat becomes "dd/MM HH:mm" and the year is dropped.
            System.Globalization.CultureInfo culture = view.ActiveWorkbookSet.Culture;

            string separator = culture.DateTimeFormat.DateSeparator;
            string datePattern = view.ActiveWorkbookSet.Culture.DateTimeFormat.ShortDatePattern;
            string timePattern = view.ActiveWorkbookSet.Culture.DateTimeFormat.ShortTimePattern;

            // Split takes each character of the separator as a split point, so a multi-character
            // separator splits on each of its characters.
            string[] array = datePattern.Split(separator.ToCharArray());

            dformat = "";
            if (array.Length > 0) dformat += array[0];
            if (array.Length > 1) dformat += separator + array[1];
            // The space is added only when a date part exists, so an empty date pattern leaves
            // just the time pattern.
            if (dformat != "") dformat += " ";
            dformat += timePattern;
            }

        //-------------------------
        public SsgOutput(WorkbookView view, string chartName) : this(view)
            {
            // The chart name is either a chart sheet name or "Sheet.Shape" for a chart embedded in
            // a worksheet; PreSim parses it.
            this.chartName = chartName;
            }

        //-------------------------
        public SsgOutput(TWorkModel model, WorkbookView view) : this(view)
            {
            this.model = model;
            simulator = model.Simulator;
            fitter = model.Fitter;

            // Picks the plotted y variables: observed ones other than the x variable. Their order
            // fixes the output columns, because Output and BuildSeries both walk this array with
            // the same column counter.
            vars = model.Variables.Values.Where(v => v.Observed && v != model.PlotSet.Xvar).ToList().ToArray();
            }

        //-------------------------
        public SsgOutput(TWorkModel model, WorkbookView view, string chartName)
            : this(model, view)
            {
            this.chartName = chartName;
            }


        // --------------------------
        // Public interface
        // --------------------------
        // Clear
        // --------------------------
        public void Clear()
            {
            // Only resets the sheets and the chart references; no simulation runs.
            view.BeginUpdate();
            try
                {
                PreSim();
                }
            finally
                {
                view.EndUpdate();
                }
            }

        // --------------------------
        // Run
        // --------------------------
        public void Run(SimMode mode = SimMode.Standard, bool beginUpdate = true)
            {
            // Handlers are added on each call and none are removed here, so each later Run or Fit
            // adds another subscription to these events.
            simulator.OutputEvent += new SimOutput(Output);
            model.DebugProc += new DebugProcHandler(Debug);

            // With beginUpdate false, the caller owns the BeginUpdate/EndUpdate pair around this
            // call.
            if (beginUpdate) view.BeginUpdate();

            try
                {
                PreSim();       // Initialize sheets
                model.Run(mode);
                PostSim();      // Finish sheets
                }
            finally
                {
                if(beginUpdate)
                    view.EndUpdate();
                }
            }

        // --------------------------
        // Fit
        // --------------------------
        public void Fit(bool beginUpdate = true)
            {
            simulator.OutputEvent += new SimOutput(Output);
            fitter.OutputEvent += new FitOutput(FitOutput);

            if (beginUpdate) view.BeginUpdate();

            try
                {
                // The first run and PostSim show the curves for the starting parameters before
                // fitting starts.
                PreSim();       // Initialize sheets
                model.Run();
                PostSim();      // Finish sheets

                // After fitting, the model is run again so the output rows hold the curves for the
                // fitted parameters, and PostSim rebuilds the chart from them before PostFit
                // writes the report.
                model.Fit();
                model.Run();
                PostSim();      // Finish sheets
                PostFit();      // Finish sheets
                }
            finally
                {
                if (beginUpdate) view.EndUpdate();
                }
            }


        // --------------------------
        // Private from here...
        // --------------------------
        // Output
        // --------------------------
        void Output(long index, OutType outType, ref bool abort)
            {
            // We cannot use position index, as some .eds files have a final point at exactly Tend
            Ndat = index + 1;

            // Columns 0 and 1 of info hold the point index and output type; PostSim writes their
            // headers two and one columns left of output, so info is expected to sit right next to
            // output.
            info.Offset((int)index, 0).Value = index;
            info.Offset((int)index, 1).Value = outType.ToString();

            // Column 0 of output holds x: the plain unit value, or, with a DateOffset, the x
            // variable's raw Value taken as hours after DateOffset. For example, Value 36 from
            // midnight on a given day gives noon on the next day.
            if (DateOffset == default(DateTime))
                {
                output.Offset((int)index, 0).Value = ((TSymbol)model.PlotSet.Xvar).UnitValue;
                output.Offset((int)index, 0).NumberFormat = "General";
                }
            else
                {
                output.Offset((int)index, 0).Value = DateOffset.AddHours((double)((TSymbol)model.PlotSet.Xvar).Value);
                output.Offset((int)index, 0).NumberFormat = dformat;
                }

            // Columns from 1 on: each variable followed by its aux vars. With aux counts {2, 0},
            // variable 0 is column 1, its aux vars columns 2 and 3, and variable 1 column 4.
            int c = 1;
            for (int v = 0; v < vars.Length; v++)
                {
                output.Offset((int)index, c).Value = ((TSymbol)vars[v]).UnitValue;
                c++;
                for (int s = 0; s < vars[v].AuxVars.Count; s++)
                    {
                    output.Offset((int)index, c).Value = ((TSymbol)vars[v].AuxVars[s]).UnitValue;
                    c++;
                    }
                }
            }

        // --------------------------
        // FitOutput
        // --------------------------
        void FitOutput(FitAlgorithm algo, ref bool abort)
            {
            // Called by the fitter during fitting: rebuilds the series, since the point count may
            // have changed, re-adds the observation markers, and repaints so progress shows while
            // the view is in update mode.
            BuildSeries();

            DumpObservations();

            Refresh();
            }

        void Debug(int index, string msg)
            {
            // Writes one row of the debug range: wall-clock time as text, current simulation time
            // in units, and the message.
            dbg.Offset(index, 0).NumberFormat = "HH:mm:ss.000";
            dbg.Offset(index, 0).Value = DateTime.Now.ToString("HH:mm:ss.fff");
            dbg.Offset(index, 1).Value = ((TSymbol)model.Sys.Tsim).UnitValue;
            dbg.Offset(index, 2).Value = msg;
            }


        void Refresh()
            {
            // Closes the open update so the view repaints, then reopens it, so callers must
            // already be inside a BeginUpdate.
            view.EndUpdate();
            view.Refresh();
            view.BeginUpdate();
            }


        // --------------------------
        // Series
        // --------------------------
        void BuildSeries()
            {
            // Deletes from the last series to the first, so removing one does not shift the
            // indexes still to be visited.
            for (int c = scol.Count - 1; c >= 0; c--) scol[c].Delete();

            // A placeholder series is added first and deleted at the end, so while building,
            // series number n is at index n of scol, matching output column n.
            ISeries s = scol.Add();             // To sync SeriesCollection

            int n = 1;
            int l = 0;       // log counter

            for (int v = 0; v < vars.Length; v++)
                {
                // First run, then auxvars

                int clr = BuildSeries(n, vars[v], vars[v].Color);
                n++;

                for (int a = 0; a < vars[v].AuxVars.Count; a++)
                    {
                    if (vars[v].AuxVars[a].Tag != null)
                        {
                        BuildSeries(n, vars[v].AuxVars[a], 0xffffff);
                        n++;
                        }
                    else
                        {
                        BuildSeries(n, vars[v].AuxVars[a], clr);
                        n++;
                        }
                    }

                // scol[n - 1] is the last series added for this variable; l counts variables whose
                // last series went to the secondary axis.
                if (scol[n - 1].AxisGroup == AxisGroup.Secondary) l++;
                }

            // Revive single Linear series to primary
            if (l == scol.Count - 1) scol[0].AxisGroup = AxisGroup.Primary;

            s.Delete();
            }

        //-------------------------
        int BuildSeries(int c, TSymbol v, int color = 0xffffff)
            {
            // Builds the series for output column c. The name format "FullName (Unit)" is what
            // DumpObservations and FittedSeries search for later.
            ISeries s = scol.Add();

            DisplayHeader(c, v);

            s.Name = v.FullName + " (" + v.Unit.Name + ")";

            // With no rows yet written, the series is left without data ranges. Otherwise rows 0
            // to Ndat - 1 are used; for Ndat = 100 that is rows 0..99 of column 0 for x and of
            // column c for y.
            if (Ndat > 0)
                {
                s.XValues = output.Range[0, 0, (int)Ndat - 1, 0];
                s.Values = output.Range[0, c, (int)Ndat - 1, c];
                }

            if (v.Axis != 0)                                      s.AxisGroup = AxisGroup.Secondary;
            s.MarkerStyle = MarkerStyle.None;
            s.Format.Line.Weight = 1.5;
            if (v.Line != 0)                                      s.Format.Line.DashStyle = LineDashStyle.Dash;

            // 0xffffff works as "no colour" here, so pure white cannot be requested through this
            // argument.
            if (color != 0xffffff)                                s.Format.Line.ForeColor.RGB = ColorFromRGB(color);

            // The returned ARGB value is the colour actually shown, either the one set above or
            // the chart's default, which lets aux vars copy it.
            return s.Format.Line.ForeColor.RGB.ToArgb();
            }


        //-------------------------
        // PreSim
        //-------------------------
        void PreSim()
            {
            // "Chart" takes the chart of a chart sheet named Chart; "Plot.Chart 1" takes the shape
            // "Chart 1" on worksheet Plot. Only the first two dot-separated parts are used.
            string[] b = chartName.Split('.');
            chtSheet = (ISheet)view.ActiveWorkbook.Sheets[b[0]];

            if (b.Length == 1)
                {
                IChartSheet c = (IChartSheet)chtSheet;
                chart = c.Chart;
                }
            else
                {
                IWorksheet w = (IWorksheet)chtSheet;
                IShape sh = w.Shapes[b[1]];

                chart = sh.Chart;
                }

            scol = chart.SeriesCollection;

            outSheet = view.ActiveWorkbook.Worksheets["Sim"];
            fitSheet = view.ActiveWorkbook.Worksheets["Fit"];
            obsSheet = view.ActiveWorkbook.Worksheets["Observations"];
            symSheet = view.ActiveWorkbook.Worksheets["Symbols"];
            dbgSheet = view.ActiveWorkbook.Worksheets["Debug"];

            // These named ranges must exist in the workbook; headers for info, output and obs live
            // in the two rows above each range.
            info = outSheet.Range["info"];
            output = outSheet.Range["output"];
            obs = obsSheet.Range["obs"];
            sym = symSheet.Range["vars"];
            dbg = dbgSheet.Range["debug"];
            fdata = fitSheet.Range["fdata"];

            // ClearRange clears across the used columns of the sheet, so this also clears the
            // output columns of the Sim sheet, including their two header rows, from info's header
            // row down.
            ClearRange(info.Offset(-2, 0));
            ClearRange(obs.Offset(-2, 0));
            ClearRange(sym);
            ClearRange(fdata);

            // FitSet and FitSum are cleared here but not written by any method shown, so they stay
            // empty after a run.
            fitSheet.Range["FitSet"].Clear();
            fitSheet.Range["FitSum"].Clear();

            // Layout
            FreezePanes(output.Offset(0, 1));
            FreezePanes(obs);
            FreezePanes(sym);
            FreezePanes(dbg);
            }


        //-------------------------
        // PostSim
        //-------------------------
        void PostSim()
            {
            chart.ChartType = ChartType.XYScatterLinesNoMarkers;
            chart.PlotArea.Format.Line.Visible = true;
            chart.HasTitle = false;

            // Headers for the two info columns left of output; the "name,unit" strings are split
            // by DisplayHeader, so "Type,-" shows Type over "(-)".
            DisplayHeader(-1, "Type,-");
            DisplayHeader(-2, "Index,-");
            DisplayHeader(0, model.PlotSet.Xvar);

            // Series are built before the axes, so the y-axis label below can depend on how many
            // series there are.
            BuildSeries();

            // Axes
            IAxis axis;
            if (chart.HasAxis[AxisType.Category, AxisGroup.Primary])
                {
                axis = chart.Axes[AxisType.Category, AxisGroup.Primary];
                axis.HasTitle = true;
                axis.ScaleType = ScaleType.Linear;
                axis.MinimumScaleIsAuto = true;
                axis.MaximumScaleIsAuto = true;
                axis.Crosses = AxisCrosses.Automatic;
                axis.HasMinorGridlines = false;
                axis.HasMajorGridlines = model.PlotSet.Xgrid;

                if (model.PlotSet.Xlog)
                    {
                    axis.Crosses = AxisCrosses.Minimum;
                    axis.ScaleType = ScaleType.Logarithmic;
                    }

                // A time x-axis is scaled from 0, or from DateOffset, to Tend. The lower bound is
                // skipped on a log axis, because a log scale cannot include zero.
                if (model.PlotSet.Xvar == model.Sys.Tsim)
                    {
                    if (DateOffset == default(DateTime))
                        {
                        // Axis
                        axis.AxisTitle.Text = "Time (" + model.PlotSet.Xvar.Unit.Name + ")";

                        // Scale
                        axis.MaximumScale = model.Sys.Tend.UnitValue;
                        if (!model.PlotSet.Xlog) axis.MinimumScale = 0;
                        }
                    else
                        {
                        // Axis
                        axis.AxisTitle.Text = "Date & Time";

                        // Scale
                        axis.MaximumScale = DateOffset.AddHours((double)model.Sys.Tend.Value).ToOADate();
                        if (!model.PlotSet.Xlog) axis.MinimumScale = DateOffset.ToOADate();
                        }
                    }
                else
                    {
                    // Axis
                    axis.AxisTitle.Text = model.PlotSet.Xvar.FullName + " (" + model.PlotSet.Xvar.Unit.Name + ")";
                    }

                if (model.PlotSet.Xlog)
                    {
                    axis.ScaleType = ScaleType.Logarithmic;
                    }
                }

            if (chart.HasAxis[AxisType.Value, AxisGroup.Primary])
                {
                axis = chart.Axes[AxisType.Value, AxisGroup.Primary];
                axis.HasTitle = true;
                axis.ScaleType = ScaleType.Linear;
                axis.MinimumScaleIsAuto = true;
                axis.MaximumScaleIsAuto = true;
                axis.Crosses = AxisCrosses.Automatic;
                axis.HasMinorGridlines = false;
                axis.HasMajorGridlines = model.PlotSet.Ygrid;

                if (model.PlotSet.Ylog)
                    {
                    axis.Crosses = AxisCrosses.Minimum;
                    axis.ScaleType = ScaleType.Logarithmic;
                    }

                // LABEL
                if (model.PlotSet.Yvar == null)
                    {
                    // Without a named Yvar, a lone series lends its name to the axis title;
                    // otherwise the generic title is used.
                    if (chart.SeriesCollection.Count != 1) axis.AxisTitle.Text = "Variable.";
                    else                                   axis.AxisTitle.Text = chart.SeriesCollection[0].Name;
                    }
                else
                    {
                    axis.AxisTitle.Text = model.PlotSet.Yvar.FullName + " (" + model.PlotSet.Yvar.Unit.Name + ")";
                    }
                }

            if (chart.HasAxis[AxisType.Value, AxisGroup.Secondary])
                {
                axis = chart.Axes[AxisType.Value, AxisGroup.Secondary];
                axis.HasTitle = false;
                axis.ScaleType = ScaleType.Linear;
                axis.MinimumScaleIsAuto = true;
                axis.MaximumScaleIsAuto = true;
                axis.Crosses = AxisCrosses.Automatic;
                axis.HasMinorGridlines = false;
                axis.HasMajorGridlines = false;

                if (model.PlotSet.Ylog)
                    {
                    axis.Crosses = AxisCrosses.Minimum;
                    axis.ScaleType = ScaleType.Logarithmic;
                    }
                }

            // Observations
            DumpObservations();

            // Symbols
            DumpSymbols();

            // Diagnostics
            ShowDiagnostics();

            // Final adjustments
            ILegend legend;
            if (chart.HasLegend)
                {
                legend = chart.Legend;
                legend.Position = LegendPosition.Right;
                legend.Format.Line.Visible = true;
                }

            // Selecting the chart sheet brings the chart back to the front after FreezePanes
            // selected the other sheets.
            chtSheet.Select();
            Refresh();
            }


        // --------------------------
        // PostFit
        // --------------------------
        public void PostFit(IWorksheet sheet)
            {
            // Lets a caller send the report to another sheet; the fitSheet field keeps pointing to
            // that sheet afterwards.
            fitSheet = sheet;
            PostFit();
            }

        public void PostFit()
            {
            // Row counter inside the FData area. Sections follow each other, each with a red title
            // row and a bold header row, and each ends with one blank row.
            int c = 0;

            // Info
            fitSheet.Range["Source"].Value = model.Name;
            fitSheet.Range["Bayes"].Value = model.Fitter.Settings.Bayes ? "Yes" : "No";
            fitSheet.Range["PorrBayes"].Value = model.Fitter.Settings.PorrBayes ? "Yes" : "No";
            fitSheet.Range["Algo"].Value = model.Fitter.Settings.Method.ToString();
            fitSheet.Range["Stop"].Value = model.Fitter.Settings.Stop;
            fitSheet.Range["Stop"].NumberFormat = "0.0E+00";
            fitSheet.Range["Nitr"].Value = model.Fitter.Algo.Iterations;
            fitSheet.Range["Nsim"].Value = model.Fitter.Algo.Simulations;
            fitSheet.Range["CPUtime"].Value = model.Fitter.Algo.CPUtime;
            fitSheet.Range["Nobs"].Value = model.Fitter.Algo.Fmod.Nobs;
            fitSheet.Range["Npar"].Value = model.Fitter.Algo.Fmod.Npar;
            fitSheet.Range["Df"].Value = model.Fitter.Algo.Fmod.Df;
            fitSheet.Range["RMS"].Value = model.Fitter.Algo.Fmod.RMS;
            fitSheet.Range["RR"].Value = model.Fitter.Algo.Fmod.RR;
            fitSheet.Range["Akaike"].Value = model.Fitter.Algo.Fmod.Akaike;
            fitSheet.Range["USS"].Value = model.Fitter.Algo.Fmod.USS;
            fitSheet.Range["WSS"].Value = model.Fitter.Algo.Fmod.WSS;
            fitSheet.Range["ESS"].Value = model.Fitter.Algo.Fmod.ESS;
            fitSheet.Range["PSS"].Value = model.Fitter.Algo.Fmod.PSS;
            fitSheet.Range["OSS"].Value = model.Fitter.Algo.Fmod.OSS;
            fitSheet.Range["SW"].Value = model.Fitter.Algo.Fmod.SW;
            fitSheet.Range["SY"].Value = model.Fitter.Algo.Fmod.SY;
            fitSheet.Range["SYY"].Value = model.Fitter.Algo.Fmod.SYY;

            // Writes the VARIABLES section: observed variables that have observations, with unit,
            // weighting and log-distribution flag.
            SetText(fitSheet.Range["FData"].Offset(c, 0), "VARIABLES", 0, true, Colors.Red);
            c++;

            SetText(fitSheet.Range["FData"].Offset(c, 0), "Var", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 1), "Unit", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 2), "Weight", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 3), "LogDist", 0, true);
            c++;

            foreach (TVariable var in model.Variables.Values.Where(v => v.Observed && v.Observations.Count > 0))
                {
                fitSheet.Range["FData"].Offset(c, 0).Value = var.FullName;
                fitSheet.Range["FData"].Offset(c, 1).Value = var.Unit.Name;
                fitSheet.Range["FData"].Offset(c, 2).Value = var.Weighting.ToString();
                fitSheet.Range["FData"].Offset(c, 3).Value = var.LogDist ? "Yes" : "No";
                c++;
                }
            c++;

            SetText(fitSheet.Range["FData"].Offset(c, 0), "PARAMETERS", 0, true, Colors.Red);
            c++;

            SetText(fitSheet.Range["FData"].Offset(c, 0), "Parm", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 1), "Unit", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 2), "Type", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 3), "LogDist", 0, true);

            SetText(fitSheet.Range["FData"].Offset(c, 4), "Pop", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 5), "Ini", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 6), "Fit", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 7), "se", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 8), "cv(%)", 0, true);
            c++;

            // Writes the PARAMETERS section for parameters that are not read-only. Fit, se and cv
            // are only filled for fitted parameters, and Pop only for fitted Bayes ones. cv is se
            // over the fitted value in percent: value 2 and se 0.1 give 5.
            foreach (TParameter par in model.Parameters.Values.Where(p => !p.ReadOnly))
                {
                fitSheet.Range["FData"].Offset(c, 0).Value = par.FullName;
                fitSheet.Range["FData"].Offset(c, 1).Value = par.Unit.Name;
                fitSheet.Range["FData"].Offset(c, 2).Value = par.FitType(model.Fitter.Settings.Bayes, false);
                fitSheet.Range["FData"].Offset(c, 3).Value = par.LogDist ? "Yes" : "No";
                fitSheet.Range["FData"].Offset(c, 5).Value = par.UnitPini;
                if (par.Fitted)
                    {
                    fitSheet.Range["FData"].Offset(c, 6).Value = par.UnitValue;
                    fitSheet.Range["FData"].Offset(c, 7).Value = par.UnitSdev;
                    fitSheet.Range["FData"].Offset(c, 8).Value = par.UnitSdev / par.UnitValue * 100;
                    if (par.Bayes)
                        fitSheet.Range["FData"].Offset(c, 4).Value = par.UnitPopValue;
                    }
                c++;
                }
            c++;

            SetText(fitSheet.Range["FData"].Offset(c, 0), "CORRELATIONS", 0, true, Colors.Red);
            c++;

            SetText(fitSheet.Range["FData"].Offset(c, 0), "Parm1", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 1), "Parm2", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 2), "Corr", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 3), "Covar", 0, true);
            c++;

            // One row per parameter pair with m < n, the upper triangle of the matrices. Four
            // fitted parameters give 6 rows, pairs (0,1), (0,2), (0,3), (1,2), (1,3), (2,3).
            for (int m = 0; m < model.Fitter.Parameters.Length - 1; m++)
                for (int n = m + 1; n < model.Fitter.Parameters.Length; n++)
                    {
                    fitSheet.Range["FData"].Offset(c, 0).Value = model.Fitter.Parameters[m].FullName;
                    fitSheet.Range["FData"].Offset(c, 1).Value = model.Fitter.Parameters[n].FullName;
                    fitSheet.Range["FData"].Offset(c, 2).Value = model.Fitter.Algo.Fmod.Corr[m, n];
                    fitSheet.Range["FData"].Offset(c, 3).Value = model.Fitter.Algo.Fmod.Covr[m, n];
                    c++;
                    }
            c++;

            SetText(fitSheet.Range["FData"].Offset(c, 0), "OBSERVATIONS", 0, true, Colors.Red);
            c++;

            SetText(fitSheet.Range["FData"].Offset(c, 0), "Var", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 1), "Unit", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 2), "Time (h)", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 3), "Obs", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 4), "Est", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 5), "Res", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 6), "Sdev", 0, true);
            SetText(fitSheet.Range["FData"].Offset(c, 7), "Weight", 0, true);
            c++;

            // Writes the OBSERVATIONS section: one row per observation used by the fitter. The
            // residual is observed minus predicted, so 5.0 observed and 4.2 predicted gives 0.8.
            for (int r = 0; r < model.Fitter.Observations.Length; r++)
                {
                fitSheet.Range["FData"].Offset(c, 0).Value = model.Fitter.Observations[r].Variable.FullName;
                fitSheet.Range["FData"].Offset(c, 1).Value = model.Fitter.Observations[r].Variable.Unit.Name;
                fitSheet.Range["FData"].Offset(c, 2).Value = model.Fitter.Observations[r].Tobs;
                fitSheet.Range["FData"].Offset(c, 3).Value = model.Fitter.Observations[r].UnitValue;
                fitSheet.Range["FData"].Offset(c, 4).Value = model.Fitter.Observations[r].UnitVpred;

                fitSheet.Range["FData"].Offset(c, 5).Value = model.Fitter.Observations[r].UnitValue - model.Fitter.Observations[r].UnitVpred;

                fitSheet.Range["FData"].Offset(c, 6).Value = model.Fitter.Observations[r].UnitSfit;
                fitSheet.Range["FData"].Offset(c, 7).Value = model.Fitter.Observations[r].Weight;
                c++;
                }
            }


        // --------------------------
        // DisplayHeader
        // --------------------------
        void DisplayHeader(int col, object v)
            {
            string p, u;
            // A TVariable gives its own name, unit and hidden flag. Any other value must render as
            // "name,unit"; a string without a comma makes the [1] index throw.
            if (v is TVariable)
                {
                TVariable var = v as TVariable;

                p = var.FullName;
                u = var.Unit.Name;
                output.Offset(0, col).EntireColumn.Hidden = var.Hidden;
                }
            else
                {
                p = v.ToString().Split(',')[0];
                u = v.ToString().Split(',')[1];
                output.Offset(0, col).EntireColumn.Hidden = false;
                }

            // The name goes two rows above the data and the unit, in brackets, one row above.
            output.Offset(-2, col).Value = p;
            output.Offset(-1, col).Value = "(" + u + ")";

            output.Offset(-2, col).Font.Bold = true;
            output.Offset(-1, col).Font.Bold = true;
            }

        // --------------------------
        // Debug
        // --------------------------
        void ShowDiagnostics()
            {
            // Copies the simulator's run statistics into the named cells of the Debug sheet.
            SetText(dbgSheet.Range["CPUtime"], simulator.Stats.CPUtime);
            SetText(dbgSheet.Range["dXmin"], simulator.Stats.dXmin);
            SetText(dbgSheet.Range["dXmax"], simulator.Stats.dXmax);
            SetText(dbgSheet.Range["dXnum"], simulator.Stats.dXnum);
            SetText(dbgSheet.Range["dXdec"], simulator.Stats.dXdec);
            }

        // --------------------------
        // Symbols
        // --------------------------
        void DumpSymbols()
            {
            // Writes four symbol tables, each starting at its own named range with a bold title
            // one row above.
            DumpSymbols("vars", "Variables", model.Variables.Values.ToList<TSymbol>());
            DumpSymbols("pars", "Parameters", model.Parameters.Values.ToList<TSymbol>());
            DumpSymbols("cons", "Constants", model.Constants.Values.ToList<TSymbol>());

            // Events were cut from model.Constants
            DumpSymbols("evts", "Events", model.EvtConstants.Values.ToList<TSymbol>());
            }

        void DumpSymbols(string tag, string header, List<TSymbol> symbols, int offset = 0)
            {
            // Header
            symSheet.Range[tag].Offset(-1 + offset, 0).Value = header;
            symSheet.Range[tag].Offset(-1 + offset, 0).Font.Bold = true;

            // Values
            int c = 0;
            foreach (TSymbol s in symbols)
                {
                // Colouring applies to editable parameters and to objects whose exact type is
                // TConstant, not subclasses. Yellow means the value differs from PopValue; light
                // blue means it matches PopValue but differs from Vdef.
                if ((s is TParameter && !s.ReadOnly) || s.GetType() == typeof(TConstant))
                    {
                    // Background color
                    if (s.Value != s.PopValue) symSheet.Range[tag].Offset(c, 1).Interior.Color = SpreadsheetGear.Colors.Yellow;
                    else if (s.Value != s.Vdef) symSheet.Range[tag].Offset(c, 1).Interior.Color = SpreadsheetGear.Colors.LightBlue;
                    }

                // Each symbol takes one row: name, value in units, unit name. The offset argument
                // shifts these rows, while the colour above is placed at row c.
                symSheet.Range[tag].Offset(c + offset, 0).Value = s.FullName;
                symSheet.Range[tag].Offset(c + offset, 1).Value = s.UnitValue;
                symSheet.Range[tag].Offset(c + offset, 2).Value = s.Unit.Name;
                c++;
                }
            }

        // -------------------------
        // Observations
        // -------------------------
        void DumpObservations()
            {
            // o counts the variables that have kept observations. Each takes four columns of obs:
            // time, value, predicted value and a narrow spacer, so variable o = 2 uses columns 8
            // to 11.
            int o = 0;
            ISeries yseries;	// Same Y to compare error

            foreach (TVariable var in model.Variables.Values)
                {
                // Create header
                List<TObservation> obslist = var.Observations.Where(obs => !obs.Exclude).ToList();
                if (obslist.Count > 0)
                    {
                    // Header
                    SetText(obs.Offset(-2, 4 * o), var.FullName, 0, true);
                    SetText(obs.Offset(-2, 4 * o + 1), var.Unit.Name);
                    SetText(obs.Offset(-1, 4 * o), "Time", 0, true);
                    SetText(obs.Offset(-1, 4 * o + 1), "Value", 0, true);
                    SetText(obs.Offset(-1, 4 * o + 2), "Vpred", 0, true);

                    obs.Offset(0, 4 * o + 3).ColumnWidth = 2;

                    obs.Offset(-1, 4 * o).EntireColumn.Hidden = var.Hidden;
                    obs.Offset(-1, 4 * o + 1).EntireColumn.Hidden = var.Hidden;
                    obs.Offset(-1, 4 * o + 2).EntireColumn.Hidden = var.Hidden;
                    }

                // Fill out
                int n = 0;
                foreach (TObservation obser in var.Observations.Where(obs => !obs.Exclude))
                    {
                    // The time column follows the same rule as output column 0, so observation
                    // markers line up with the simulated x values on a date axis.
                    if (DateOffset == default(DateTime))
                        {
                        obs.Offset(n, 4 * o).Value = obser.UnitTobs;
                        obs.Offset(n, 4 * o).NumberFormat = "General";
                        }
                    else
                        {
                        obs.Offset(n, 4 * o).Value = DateOffset.AddHours((double)obser.Tobs);
                        obs.Offset(n, 4 * o).NumberFormat = dformat;
                        }

                    obs.Offset(n, 4 * o + 1).Value = obser.UnitValue;
                    obs.Offset(n, 4 * o + 2).Value = obser.UnitVpred;
                    n++;
                    }

                // Markers are only drawn against a time x-axis, since observation times can only
                // be placed on that axis.
                if (n > 0)
                    {
                    // Time series
                    // Add observed series if time x-axis; there is a corresponging simultaneous series
                    if (model.PlotSet.Xvar == null || model.PlotSet.Xvar == model.Sys.Tsim)
                        {
                        // Find proper series
                        yseries = null;
                        for (int t = 0; t < chart.SeriesCollection.Count; t++)
                            {
                            ISeries ysr = chart.SeriesCollection[t];
                            // Finds the simulated series by BuildSeries' "FullName (Unit)" name;
                            // without such a series no marker series is added.
                            if (ysr.Name == var.FullName + " (" + var.Unit.Name + ")")
                                {
                                yseries = ysr;
                                break;
                                }
                            }

                        if (yseries != null)
                            {
                            // Copy its color
                            ISeries series = chart.SeriesCollection.Add();
                            // Square brackets keep this name from matching the round-bracket
                            // lookups here and in FittedSeries. Because BuildSeries deletes every
                            // series first, repeated calls during fitting do not pile up markers.
                            series.Name = var.FullName + " [" + var.Unit.Name + "]";

                            series.XValues = obs.Range[0, 4 * o, n - 1, 4 * o];
                            series.Values = obs.Range[0, 4 * o + 1, n - 1, 4 * o + 1];
                            series.Format.Line.Visible = false;
                            series.MarkerStyle = MarkerStyle.Circle;
                            series.MarkerSize = 7;
                            // The marker takes the simulated line's colour and axis, so data and
                            // curve read as one variable.
                            series.MarkerBackgroundColor = yseries.Format.Line.ForeColor.RGB;
                            series.AxisGroup = yseries.AxisGroup;
                            }
                        }

                    o++;
                    } // end if (n > 0)
                }
            }

        //--------------------------
        // Formatting helpers
        // -------------------------
        void SetText(IRange r, object value, int size = 0, bool bold = false, Color? color = null)
            {
            // Defaults to black text. A size of 0 keeps the current font size; every call centres
            // the cell.
            if (color == null) color = Colors.Black;

            r.Value = value;
            r.Font.Bold = bold;
            r.Font.Color = color.Value;
            if (size != 0) r.Font.Size = size;
            r.HorizontalAlignment = HAlign.Center;
            }

        //-------------------------
        // Clear entire range
        public void ClearRange(IRange r)
            {
            // Shifts the used range down by r's zero-based row and clears it. When the used range
            // starts at the top row, this clears everything from r's row down, across the used
            // columns.
            r.Worksheet.UsedRange.Offset(r.Row, 0).Clear();
            }

        //-------------------------
        // Freeze panes on range
        public void FreezePanes(IRange r)
            {
            ((ISheet)r.Worksheet).Select();
            // The sheet is selected first so that selecting r and freezing act on r's own sheet
            // window.
            r.Select();
            r.Worksheet.WindowInfo.FreezePanes = true;
            }
        // -------------------------
        // .NET to SSG color convertion
        // -------------------------
        Color ColorFromRGB(int rgb)
            {
            // The int is read as ARGB, so the low three bytes are red, green and blue.
            var col = System.Drawing.Color.FromArgb(rgb);
            return (SpreadsheetGear.Drawing.Color.GetSpreadsheetGearColor(col));
            }


        //-------------------------
        // Store ECX series
        //-------------------------
        public void StoreECX(string file, List<ISeries> series, string prefix, string postfix, LineDashStyle? style = null, bool? append = null)
            {
            // Writes series to an XML file with a Curves root, one Curve element per series and
            // one Point per data row.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("Curves"));

            // With no series given, the fitted variables' simulated series are stored and an
            // existing file is always appended to, without asking.
            if (series == null)
                {
                series = FittedSeries();
                if (System.IO.File.Exists(file))
                    {
                    doc.Load(file);
                    root = doc.DocumentElement;
                    }
                }
            else if (System.IO.File.Exists(file))
                {
                // Given series and an existing file: append follows the caller's flag, or the
                // user's answer when the flag is null; otherwise the file is overwritten.
                if (append == null)
                    {
                    var dr = MessageBox.Show("Append to this file?",
                                             "Append or overwrite?",
                                             MessageBoxButtons.YesNo);

                    append = dr == System.Windows.Forms.DialogResult.Yes;
                    }

                if (append == true)
                    {
                    doc.Load(file);
                    root = doc.DocumentElement;
                    }
                }

            foreach (ISeries s in series)
                {
                if (style != null) s.Format.Line.DashStyle = style.Value;

                // The series formula reference, such as "Sim!B5:B104", is split on '!' and the
                // address part is read from outSheet. A series given as a literal array has no
                // '!', so the [1] index fails.
                object[,] x = (object[,])outSheet.Range[s.XValues.ToString().Split('!')[1]].Cells.Value;
                object[,] y = (object[,])outSheet.Range[s.Values.ToString().Split('!')[1]].Cells.Value;

                XmlElement c = (XmlElement)root.AppendChild(doc.CreateElement("Curve"));
                // The colour is stored as a signed ARGB int, the line style as the enum's int
                // value, and the axis as "1" for secondary and "0" for primary, which LoadECX
                // reads back.
                c.SetAttribute("name", prefix + s.Name + postfix);
                c.SetAttribute("color", s.Format.Line.ForeColor.RGB.ToArgb().ToString());
                c.SetAttribute("line", ((int)s.Format.Line.DashStyle).ToString());
                c.SetAttribute("axis", s.AxisGroup == AxisGroup.Secondary ? "1" : "0");

                for (int i = 0; i < x.Length; i++)
                    {
                    XmlElement p = (XmlElement)c.AppendChild(doc.CreateElement("Point"));
                    // Invariant culture keeps the decimal point a dot whatever the workbook
                    // culture; the values are left-aligned and padded to 16 characters, and
                    // LoadECX trims them.
                    p.SetAttribute("x", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,-16}", x[i, 0]));
                    p.SetAttribute("y", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,-16}", y[i, 0]));
                    }


                }

            doc.Save(file);
            }

        //-------------------------
        // Load ECX series
        //-------------------------
        public List<ISeries> LoadECX(string file, bool clear = false)
            {
            // With clear set, every series is removed first, so the chart then shows only the
            // loaded curves.
            if (clear) for (int c = scol.Count - 1; c >= 0; c--) scol[c].Delete();  // Delete all

            List<ISeries> slist = new List<ISeries>();

            // A null file name means Edsim++.ecx in the application's startup folder.
            if (file == null) file = Application.StartupPath + "\\Edsim++.ecx";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);

            XmlElement root = doc.DocumentElement;

            // Each Curve becomes a new chart series whose data are literal arrays rather than cell
            // ranges.
            XmlNodeList clist = root.SelectNodes("/Curves/Curve");
            foreach (XmlElement c in clist)
                {
                ISeries s = chart.SeriesCollection.Add();   // Must create first!
                slist.Add(s);

                s.Name = c.Attributes["name"].Value;
                s.Format.Line.ForeColor.RGB = ColorFromRGB(int.Parse(c.Attributes["color"].Value));
                s.Format.Line.DashStyle = (LineDashStyle)int.Parse(c.Attributes["line"].Value);
                s.MarkerStyle = MarkerStyle.None;
                s.AxisGroup = c.Attributes["axis"].Value == "1" ? AxisGroup.Secondary : AxisGroup.Primary;
                s.Format.Line.Weight = 1.5;
                s.Explosion = 1;

                string x = "={";
                string y = "={";
                foreach (XmlElement p in c.ChildNodes)
                    {
                    // A comma goes before every point except the first. Points (0,1) and (2,3)
                    // give x "={0,2}" and y "={1,3}".
                    if (!x.EndsWith("{")) { x += ","; y += ","; }

                    x += p.Attributes["x"].Value.Trim();
                    y += p.Attributes["y"].Value.Trim();
                    }
                x += "}";
                y += "}";

                s.XValues = x;
                s.Values = y;
                }

            return (slist);
            }


        //-------------------------
        // Store CSV series
        //-------------------------
        public void StoreCSV(string file, List<ISeries> series, string prefix, string postfix)
            {
            // Declining the overwrite prompt returns without writing anything.
            if (System.IO.File.Exists(file))
                {
                var dr = MessageBox.Show("Overwrite to this file?",
                                         "Overwrite?",
                                          MessageBoxButtons.YesNo);

                if (dr == System.Windows.Forms.DialogResult.No) return;
                }

            // The row count comes from the first series' x range plus one header row, so every
            // series is expected to have at most that many points.
            int r = 1 + outSheet.Range[series[0].XValues.ToString().Split('!')[1]].Cells.RowCount;
            int c = 1 + series.Count;

            string[,] res = new string[r, c];

            int i = 1;
            foreach (ISeries s in series)
                {
                // Column 0 holds x; each series rewrites it, so the last series' x values remain.
                // Series built from output share column 0, so these are the same values.
                res[0, 0] = model.PlotSet.Xvar.FullName + " (" + model.PlotSet.Xvar.Unit.Name + ")";
                res[0, i] = prefix + s.Name + postfix;

                int j = 1;
                object[,] x = (object[,])outSheet.Range[s.XValues.ToString().Split('!')[1]].Cells.Value;
                object[,] y = (object[,])outSheet.Range[s.Values.ToString().Split('!')[1]].Cells.Value;
                for (int k = 0; k < x.Length; k++)
                    {
                    // Invariant culture keeps a dot as decimal mark, so the comma stays free to
                    // separate fields.
                    res[j, 0] = Convert.ToString(x[k, 0], System.Globalization.CultureInfo.InvariantCulture);
                    res[j, i] = Convert.ToString(y[k, 0], System.Globalization.CultureInfo.InvariantCulture);
                    j++;
                    }

                i++;
                }

            string txt = "";
            // Rows are joined with commas and ended with CRLF, the line break LoadCSV splits on.
            for (int j = 0; j < r; j++)
                {
                for (int k = 0; k < c; k++)
                    {
                    if (k > 0) txt += ",";
                    txt += res[j, k];
                    }
                txt += "\r\n";
                }

            FileExt.WriteFile(file, txt);
            }

        //-------------------------
        // Store R script of the chart's cell series
        //-------------------------
        public void StoreR(string file)
            {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            // Reads the cells behind a series' x or y reference from outSheet. Numeric doubles are
            // printed in round-trip format, anything else as NA, and the list is wrapped in R's
            // c().
            string Vector(ISeries s, bool xs) => "c(" + string.Join(", ", ((object[,])outSheet.Range[(xs ? s.XValues : s.Values).ToString().Split('!')[1]].Cells.Value)
                .Cast<object>().Select(v => v is double d ? d.ToString("R", inv) : "NA")) + ")";
            // Makes an R string literal, escaping backslashes first and then double quotes, so a
            // name He said "x" becomes "He said \"x\"".
            string Quote(string t) => "\"" + t.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

            List<ISeries> series = new List<ISeries>();
            // Only series backed by cell ranges have '!' in their reference; literal-array series
            // from the Load methods are skipped.
            foreach (ISeries s in chart.SeriesCollection) if (s.XValues.ToString().Contains("!")) series.Add(s);

            string txt = "# " + model.Name + ": chart series written by Edsim\r\n";
            for (int i = 0; i < series.Count; i++)
                {
                txt += "x" + (i + 1) + " <- " + Vector(series[i], true) + "\r\n";
                txt += "y" + (i + 1) + " <- " + Vector(series[i], false) + "\r\n";
                }
            // The alpha byte is masked off, giving "#RRGGBB" strings such as "#FF0000" for red.
            string cols = string.Join(", ", series.Select(s => Quote("#" + (s.Format.Line.ForeColor.RGB.ToArgb() & 0xffffff).ToString("X6"))));
            txt += "cols <- c(" + cols + ")\r\n";
            // An empty plot with limits over all vectors, ignoring NA, makes room for every curve
            // before any is drawn.
            txt += "plot(NULL, xlim = range(" + string.Join(", ", series.Select((s, i) => "x" + (i + 1))) + ", na.rm = TRUE), ylim = range("
                + string.Join(", ", series.Select((s, i) => "y" + (i + 1))) + ", na.rm = TRUE), xlab = "
                + Quote(model.PlotSet.Xvar.FullName + " (" + model.PlotSet.Xvar.Unit.Name + ")") + ", ylab = \"\")\r\n";
            // Series without markers are drawn as lines; marker series, such as observations, as
            // points.
            for (int i = 0; i < series.Count; i++)
                txt += (series[i].MarkerStyle == MarkerStyle.None ? "lines" : "points") + "(x" + (i + 1) + ", y" + (i + 1) + ", col = cols[" + (i + 1) + "])\r\n";
            txt += "legend(\"topright\", legend = c(" + string.Join(", ", series.Select(s => Quote(s.Name))) + "), col = cols, lty = 1)\r\n";

            FileExt.WriteFile(file, txt);
            }

        //-------------------------
        // Load CSV series
        //-------------------------
        public List<ISeries> LoadCSV(string file)
            {
            // This local list shadows the scol field and only collects the series added here.
            List<ISeries> scol = new List<ISeries>();

            // Trim removes a final CRLF, so the split gives no empty last line. The first line
            // holds names, column 0 is x, and each further column becomes one series.
            string txt = FileExt.ReadFile(file).Trim();
            string[] lines = txt.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string[][] fields = new string[lines.Length][];
            for (int i = 0; i < fields.Length; i++) fields[i] = lines[i].Split(',');

            int r = fields.Length;
            int c = fields[0].Length;

            for (int j = 1; j < c; j++)
                {
                ISeries s = chart.SeriesCollection.Add();   // Must create first!
                scol.Add(s);

                s.Name = fields[0][j];
                s.Format.Line.Weight = 1.5;
                s.Explosion = 1;

                string x = "={";
                string y = "={";
                // Data rows start at 1, after the header. Rows "t,a" "0,1" "2,3" give series a
                // with x "={0,2}" and y "={1,3}".
                for (int i = 1; i < r; i++)
                    {
                    if (i != 1) { x += ","; y += ","; }
                    x += fields[i][0];
                    y += fields[i][j];
                    }
                x += "}";
                y += "}";

                s.XValues = x;
                s.Values = y;
                }

            return (scol);
            }

        //-------------------------
        // Load Excel data
        //-------------------------
        public List<ISeries> LoadEXP(string file)
            {
            // Reads two-column x,y text with no header row into one series named after the file.
            List<ISeries> scol = new List<ISeries>();

            string txt = FileExt.ReadFile(file).Trim();
            string[] lines = txt.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string[][] fields = new string[lines.Length][];
            for (int i = 0; i < fields.Length; i++) fields[i] = lines[i].Split(',');

            int r = fields.Length;

            ISeries s = chart.SeriesCollection.Add();   // Must create first!
            scol.Add(s);

            s.Name = Path.GetFileNameWithoutExtension(file);
            s.Format.Line.Weight = 1.5;
            s.Explosion = 1;

            string x = "={";
            string y = "={";
            for (int i = 0; i < r; i++)
                {
                // Reading stops at the first row whose second field is blank, so any rows below it
                // are ignored.
                if (fields[i][1].Trim() == "") break;
                if (i != 0) { x += ","; y += ","; }
                x += fields[i][0];
                y += fields[i][1];
                }
            x += "}";
            y += "}";

            s.XValues = x;
            s.Values = y;

            return (scol);
            }

        //-------------------------
        // Fitted series
        //-------------------------
        List<ISeries> FittedSeries()
            {
            List<ISeries> list = new List<ISeries>();

            // Matches each observed variable that has observations with its simulated series by
            // BuildSeries' round-bracket name; the bracketed marker series are not matched.
            foreach (TVariable var in model.Variables.Values.Where(v => v.Observed && v.Observations.Count > 0))
                {
                for (int i = 0; i < chart.SeriesCollection.Count; i++)
                    {
                    ISeries s = chart.SeriesCollection[i];
                    if (s.Name == var.FullName + " (" + var.Unit.Name + ")") list.Add(s);
                    }
                }

            return (list);
            }
        }
    }

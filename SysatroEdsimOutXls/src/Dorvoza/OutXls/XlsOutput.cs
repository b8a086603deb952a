/*
 * Builds a hidden Excel workbook through NetOffice COM automation and fills it with a work model's
 * simulation, observation, symbol, debug and fit results. The constructor hooks the model's debug
 * event and calls BuildWorkbook, which lays out a chart and five worksheets and defines workbook
 * names for anchor cells. The later writers (ShowFitResults, DumpSymbols, DumpObservations) find
 * their cells by those names plus row and column offsets, so the layout and the writers must
 * agree. Debug messages are only buffered in memory. An auto-reset event set by the workbook's
 * BeforeClose event lets ShowFitResults block until the book is closed.
 */
using ExcelApi = NetOffice.ExcelApi;
using Office = NetOffice.OfficeApi;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModWrk;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Sysatro.Dorvoza.OutMem;
using System.Threading;
using Sysatro.Dorvoza.MatLib;


namespace Sysatro.Dorvoza.OutXls
{
    public class XlsOutput : MemOutput, IDisposable
    {
        /// <summary>
        /// Set only by WorkbookBeforeClose; ShowFitResults waits on it when asked to.
        /// </summary>
        private EventWaitHandle waitHandle;
        /// <summary>
        /// Root COM object; Dispose releases it and not the workbook, sheet, chart or axis handles
        /// held beside it.
        /// </summary>
        private ExcelApi.Application oApp;
        private ExcelApi.Workbook oBook;
        private ExcelApi.Worksheet oSimSheet;
        private ExcelApi.Worksheet oObsSheet;
        private ExcelApi.Worksheet oSymSheet;
        private ExcelApi.Worksheet oDbgSheet;
        private ExcelApi.Worksheet oFitSheet;
        private ExcelApi.Chart oChart;
        private ExcelApi.Axis oAxis;
        private bool _disposed = false;
        private object[,] DebugArray;
        /// <summary>
        /// Each entry holds three values: a time-of-day string, the simulation time, and the
        /// message text. These match the three columns headed on the Debug sheet.
        /// </summary>
        private List<object[]> DebugList = new List<object[]>();

        /// <summary>
        /// The base constructor runs first, so the model and ObsVars that BuildWorkbook reads are
        /// already available. The debug handler is attached before the workbook is built.
        /// </summary>
        public XlsOutput(TWorkModel model) : base(model)
        {
            model.DebugProc += new DebugProcHandler(Debug);
            BuildWorkbook();
            waitHandle = new AutoResetEvent(false);
        }

        /// <summary>
        /// Calls Dispose(false), which makes no COM calls and only drops the wait handle reference.
        /// </summary>
        ~XlsOutput()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag turns repeated calls into no-ops. Managed and COM resources are
        /// released only on the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (waitHandle != null)
                    {
                        waitHandle.Dispose();
                    }

                    if (this.oApp != null)  // NetOffice.COMObject instance
                    {
                        this.oApp.Dispose();
                    }
                }
                waitHandle = null;
                this._disposed = true;
            }
        }

        /// <summary>
        /// Writes the parameter, correlation and observation tables relative to the FData anchor at
        /// A18 of the Fit sheet. Offset[1, 1] from A18 is B19, so the parameter header fills
        /// B19:J19 and the first parameter goes to row 20.
        /// </summary>
        public void ShowFitResults(bool wait, ExcelLoadNotifier callback = null)
        {
            int n = 1;

            SetText(oFitSheet.Range["FData"].Offset[n, 1], "Parm", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 2], "Unit", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 3], "Type", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 4], "Pop", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 5], "Ini", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 6], "Fit", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 7], "sd", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 8], "se", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 9], "cv", 0, true);

            n++;  // Heading

            // One row per entry of model.Parameters. The Pop column is filled only for Bayes
            // parameters and is otherwise left empty.
            foreach (TParameter param in model.Parameters.Values)
            {
                oFitSheet.Range["FData"].Offset[n, 1].Value = param.FullName;
                oFitSheet.Range["FData"].Offset[n, 2].Value = param.Unit.Name;
                oFitSheet.Range["FData"].Offset[n, 3].Value = param.FitType(model.Fitter.Settings.Bayes, false);

                if (param.Bayes)
                {
                    oFitSheet.Range["FData"].Offset[n, 4].Value = param.UnitPopValue;
                }

                oFitSheet.Range["FData"].Offset[n, 5].Value = param.UnitPini;
                oFitSheet.Range["FData"].Offset[n, 6].Value = param.UnitValue;
                oFitSheet.Range["FData"].Offset[n, 7].Value = param.UnitSdev;

                n++;
            }

            // With P parameters, n is P+2 after the loop. This step leaves that row blank, and the
            // CORRELATIONS title lands at P+3.
            n++;

            SetText(oFitSheet.Range["FData"].Offset[n, 1], "CORRELATIONS", 0, true, BGR(0xFF0000));

            n++;

            SetText(oFitSheet.Range["FData"].Offset[n, 1], "Parm1", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 2], "Parm2", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 3], "Corr", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 4], "Covar", 0, true);

            n++;

            // Lists each unordered pair of the fitter's parameter array once, indexing Corr and
            // Covr by array position. With 3 parameters the rows are (0,1), (0,2) and (1,2). With
            // 0 or 1 parameters no rows are written.
            for (int i = 0; i < model.Fitter.Parameters.Length - 1; i++)
            {
                for (int j = i + 1; j < model.Fitter.Parameters.Length; j++)
                {
                    oFitSheet.Range["FData"].Offset[n, 1].Value = model.Fitter.Parameters[i].FullName;
                    oFitSheet.Range["FData"].Offset[n, 2].Value = model.Fitter.Parameters[j].FullName;
                    oFitSheet.Range["FData"].Offset[n, 3].Value = model.Fitter.Algo.Fmod.Corr[i, j];
                    oFitSheet.Range["FData"].Offset[n, 4].Value = model.Fitter.Algo.Fmod.Covr[i, j];
                    n++;
                }
            }

            n++;

            SetText(oFitSheet.Range["FData"].Offset[n, 1], "OBSERVATIONS", 0, true, BGR(0xFF0000));

            n++;

            SetText(oFitSheet.Range["FData"].Offset[n, 1], "Var", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 2], "Unit", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 3], "Time (h)", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 4], "Obs", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 5], "Est", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 6], "Weight", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 7], "Res", 0, true);
            SetText(oFitSheet.Range["FData"].Offset[n, 8], "WRes", 0, true);

            n++;

            for (int j = 0; j < model.Fitter.Observations.Length; j++)
            {
                oFitSheet.Range["FData"].Offset[n, 1].Value = model.Fitter.Observations[j].Variable.FullName;
                oFitSheet.Range["FData"].Offset[n, 2].Value = model.Fitter.Observations[j].Variable.Unit.Name;
                oFitSheet.Range["FData"].Offset[n, 3].Value = model.Fitter.Observations[j].Tobs;
                oFitSheet.Range["FData"].Offset[n, 4].Value = model.Fitter.Observations[j].UnitValue;
                oFitSheet.Range["FData"].Offset[n, 5].Value = model.Fitter.Observations[j].UnitVpred;
                n++;
            }

            // The callback runs after every cell is written and before any wait.
            if (callback != null) { callback(); }
            // Blocks the calling thread until WorkbookBeforeClose sets the event. Being
            // auto-reset, each close releases one wait.
            if (wait) { waitHandle.WaitOne(); }
        }


        /// <summary>
        /// Excel starts hidden, with screen updating, events and alerts turned off. With alerts
        /// off, sheet deletion in RemoveAllWorksheets happens without a confirmation prompt.
        /// </summary>
        private void BuildWorkbook()
        {
            oApp = new ExcelApi.Application
            {
                Visible = false,
                ScreenUpdating = false,
                EnableEvents = false,
                DisplayAlerts = false
            };
            oApp.WindowState = ExcelApi.Enums.XlWindowState.xlNormal;
            oBook = oApp.Workbooks.Add();
            // Releases a waiting ShowFitResults when the book starts to close.
            oBook.BeforeCloseEvent += WorkbookBeforeClose;

            // create sheets, the Chart has to be created before any worksheet, otherwise it will be inserted after that worksheet
            oChart = AddChart(oBook, "Chart", null, null);

            // remove any other worksheet (including charts)
            RemoveAllWorksheets(oBook);

            // build worksheets in reverse order so that they appear in the right order in the book
            oSimSheet = AddSheet(oBook, "Sim", null, oChart);
            // Each new sheet is added after the previous one, giving the order Chart, Sim, Fit,
            // Observations, Symbols, Debug.
            oFitSheet = AddSheet(oBook, "Fit", null, oSimSheet);
            oObsSheet = AddSheet(oBook, "Observations", null, oFitSheet);
            oSymSheet = AddSheet(oBook, "Symbols", null, oObsSheet);
            oDbgSheet = AddSheet(oBook, "Debug", null, oSymSheet);

            // modify settings
            oSymSheet.PageSetup.Orientation = ExcelApi.Enums.XlPageOrientation.xlLandscape;
            oDbgSheet.PageSetup.Orientation = ExcelApi.Enums.XlPageOrientation.xlLandscape;
            oFitSheet.PageSetup.Orientation = ExcelApi.Enums.XlPageOrientation.xlLandscape;

            SetText(oSimSheet.Range["A1"], "SIMULATION OUTPUT", 18, true);
            SetText(oFitSheet.Range["A1"], "FIT OUTPUT", 18, true);
            SetText(oObsSheet.Range["A1"], "OBSERVATIONS", 18, true);
            SetText(oSymSheet.Range["A1"], "DIAGNOSTICS", 18, true);
            SetText(oDbgSheet.Range["A1"], "DEBUG OUTPUT", 18, true);

            // Headers
            // -------

            // debug sheet
            SetText(oDbgSheet.Range["A3"], "Simulation Time (ms)", 0, true);
            // Labels in column A. Since A:B is merged further down, the values named CPUtime
            // through dXdec sit in column C.
            SetText(oDbgSheet.Range["A4"], "Smallest step size (h)", 0, true);
            SetText(oDbgSheet.Range["A5"], "Largest step size(h)", 0, true);
            SetText(oDbgSheet.Range["A6"], "Number of steps", 0, true);
            SetText(oDbgSheet.Range["A7"], "Number of step size reductions", 0, true);

            // Row 9 heads the debug log, whose first data row is the name "debug" at A10. The
            // three columns match the three values stored per DebugList entry.
            SetText(oDbgSheet.Range["A9"], "Real Time", 0, true);
            SetText(oDbgSheet.Range["B9"], "Sim Time", 0, true);
            SetText(oDbgSheet.Range["C9"], "Message", 0, true);


            // fit sheet (first header - settings)
            SetText(oFitSheet.Range["A3"], "SETTINGS", 0, true, BGR(0xFF0000));
            // Settings values go into column B under the names Bayes, Weight, Source and Algo.
            SetText(oFitSheet.Range["A4"], "Bayes", 0, true);
            SetText(oFitSheet.Range["A5"], "Weight", 0, true);
            SetText(oFitSheet.Range["A6"], "Source", 0, true);
            SetText(oFitSheet.Range["A7"], "Algorithm", 0, true);

            // fit sheet (second header - summary)
            SetText(oFitSheet.Range["A9"], "SUMMARY", 0, true, BGR(0xFF0000));
            // Summary values occupy B10:B15 under the names Nitr, Nsim, SS, WSS, RR and Akaike.
            SetText(oFitSheet.Range["A10"], "Iterations", 0, true);
            SetText(oFitSheet.Range["A11"], "Simulations", 0, true);
            SetText(oFitSheet.Range["A12"], "SS", 0, true);
            SetText(oFitSheet.Range["A13"], "WSS", 0, true);
            SetText(oFitSheet.Range["A14"], "RR", 0, true);
            SetText(oFitSheet.Range["A15"], "Akaike", 0, true);

            // fit sheet (third header - parameters)
            SetText(oFitSheet.Range["A17"], "PARAMETERS", 0, true, BGR(0xFF0000));


            // merge cells for values
            oDbgSheet.Range["A3:B3"].Merge();
            // Merging widens each statistics label so it does not collide with its value cell in
            // column C.
            oDbgSheet.Range["A4:B4"].Merge();
            oDbgSheet.Range["A5:B5"].Merge();
            oDbgSheet.Range["A6:B6"].Merge();
            oDbgSheet.Range["A7:B7"].Merge();

            // set column widths
            oSymSheet.Range["A:A"].ColumnWidth = 16;
            // Widens the anchor columns of the four symbol blocks named vars, pars, cons and evts
            // below.
            oSymSheet.Range["D:D"].ColumnWidth = 16;
            oSymSheet.Range["G:G"].ColumnWidth = 16;
            oSymSheet.Range["J:J"].ColumnWidth = 16;

            oSymSheet.Range["C:C"].ColumnWidth = 5;
            oSymSheet.Range["F:F"].ColumnWidth = 5;
            oSymSheet.Range["I:I"].ColumnWidth = 5;

            // Debug log columns: real time, simulation time, and a wide message column.
            oDbgSheet.Range["A:A"].ColumnWidth = 15;
            oDbgSheet.Range["B:B"].ColumnWidth = 15;
            oDbgSheet.Range["C:C"].ColumnWidth = 90;

            oFitSheet.Range["A:A"].ColumnWidth = 16;
            oFitSheet.Range["B:B"].ColumnWidth = 16;

            // convert real time cell into hh:mm:ss.fff numeric format
            oDbgSheet.Range["A:A"].NumberFormat = "HH:mm:ss.000";


            // create global named references
            // ------------------------------
            oBook.Names.Add("info", oSimSheet.Range["A3"]);
            oBook.Names.Add("output", oSimSheet.Range["C3"]);
            oBook.Names.Add("obs", oObsSheet.Range["A5"]);
            oBook.Names.Add("vars", oSymSheet.Range["A4"]);
            oBook.Names.Add("pars", oSymSheet.Range["D4"]);
            oBook.Names.Add("cons", oSymSheet.Range["G4"]);
            oBook.Names.Add("evts", oSymSheet.Range["J4"]);
            oBook.Names.Add("CPUtime", oDbgSheet.Range["C3"]);
            oBook.Names.Add("dXmin", oDbgSheet.Range["C4"]);
            oBook.Names.Add("dXmax", oDbgSheet.Range["C5"]);
            oBook.Names.Add("dXnum", oDbgSheet.Range["C6"]);
            oBook.Names.Add("dXdec", oDbgSheet.Range["C7"]);
            oBook.Names.Add("debug", oDbgSheet.Range["A10"]);
            oBook.Names.Add("Bayes", oFitSheet.Range["B4"]);
            oBook.Names.Add("Weight", oFitSheet.Range["B5"]);
            oBook.Names.Add("Source", oFitSheet.Range["B6"]);
            oBook.Names.Add("Algo", oFitSheet.Range["B7"]);
            oBook.Names.Add("Nitr", oFitSheet.Range["B10"]);
            oBook.Names.Add("Nsim", oFitSheet.Range["B11"]);
            oBook.Names.Add("SS", oFitSheet.Range["B12"]);
            oBook.Names.Add("WSS", oFitSheet.Range["B13"]);
            oBook.Names.Add("RR", oFitSheet.Range["B14"]);
            oBook.Names.Add("Akaike", oFitSheet.Range["B15"]);
            // FData sits one row under the PARAMETERS title at A17, so ShowFitResults starts
            // writing from row 19.
            oBook.Names.Add("FData", oFitSheet.Range["A18"]);

            // SIMULATION SHEET - settings
            SetText(oSimSheet.Range["info"].Offset[1, 1], "Index", 0, true);
            SetText(oSimSheet.Range["info"].Offset[1, 2], "Type", 0, true);
            SetText(oSimSheet.Range["info"].Offset[2, 1], "(-)", 0, true);
            SetText(oSimSheet.Range["info"].Offset[2, 2], "", 0, true);

            // SIMULATION SHEET - first names
            SetText(oSimSheet.Range["output"].Offset[1, 1], model.PlotSet.Xvar.FullName, 0, true);
            SetText(oSimSheet.Range["output"].Offset[2, 1], "(" + model.PlotSet.Xvar.Unit.Name + ")", 0, true);

            int n = 0;
            foreach (TVariable var in ObsVars)
            {
                SetText(oSimSheet.Range["output"].Offset[1, 2 + n], var.FullName, 0, true);
                SetText(oSimSheet.Range["output"].Offset[2, 2 + n], "(" + var.Unit.Name + ")", 0, true);
                n++;
            }

            // OBSERVATION SHEET - headers
            n = 0;
            foreach (TVariable var in model.Variables.Values)
            {
                if (var.Observations.Count > 0)
                {
                    SetText(oObsSheet.Range["obs"].Offset[-1, n * 4 + 1], var.FullName, 0, true);
                    SetText(oObsSheet.Range["obs"].Offset[0, n * 4 + 1], "Time", 0, true);
                    SetText(oObsSheet.Range["obs"].Offset[0, n * 4 + 2], "Value", 0, true);
                    SetText(oObsSheet.Range["obs"].Offset[0, n * 4 + 3], "Vpred", 0, true);
                    oObsSheet.Range["obs"].Offset[0, n * 4 + 4].ColumnWidth = 2;
                    n++;
                }
            }
        }

        /// <summary>
        /// Writes a header at row offset 'offset' under the tag's anchor, then one row per symbol
        /// below it, with the name in column offset 1 and the value in column offset 2. A non-zero
        /// offset lets several lists share one anchor.
        /// </summary>
        private void DumpSymbols(string tag, string header, List<TSymbol> symbols, int offset = 0)
        {
            SetText(oSymSheet.Range[tag].Offset[offset, 1], header, 0, true);
            int n = 1;
            foreach (TSymbol s in symbols)
            {
                // Only writable TParameter instances (including subclasses) and objects of exactly
                // type TConstant (excluding subclasses) are checked. When Value differs exactly
                // from Vdef, the value cell is coloured. No other cell's colour is changed.
                if ((s is TParameter && !s.ReadOnly) || (s.GetType() == typeof(TConstant)))
                {
                    if (s.Value != s.Vdef)
                    {
                        oSymSheet.Range[tag].Offset[n + offset, 2].Interior.Color = BGR(0xFFFF00);
                    }
                }

                oSymSheet.Range[tag].Offset[n + offset, 1].Value = s.FullName;
                oSymSheet.Range[tag].Offset[n + offset, 2].Value = s.Value;
                n++;
            }
        }

        /// <summary>
        /// Copies each variable's observations to its block on the Observations sheet and adds them
        /// to the chart as a marker series. The sheet receives Tobs, Value and Vpred, while the
        /// chart uses UnitTobs and UnitValue. Data starts one row below obs, in row 6.
        /// </summary>
        private void DumpObservations()
        {
            int v = 0;

            foreach (TVariable var in model.Variables.Values)
            {
                List<double> t = new List<double>();
                List<double> val = new List<double>();

                int k = 0;
                foreach (TObservation o in var.Observations)
                {
                    t.Add(o.UnitTobs);
                    val.Add(o.UnitValue);

                    oObsSheet.Range["obs"].Offset[k + 1, v * 4 + 1].Value = o.Tobs;
                    oObsSheet.Range["obs"].Offset[k + 1, v * 4 + 2].Value = o.Value;
                    oObsSheet.Range["obs"].Offset[k + 1, v * 4 + 3].Value = o.Vpred;

                    k++;
                }

                // v advances only for variables that had observations, keeping block positions
                // aligned with the headers BuildWorkbook wrote.
                if (k > 0)
                {
                    v++;

                    // find observation chart series

                    NetOffice.ExcelApi.Series obsSeries = null;

                    // Looks for an existing chart series named "FullName (Unit)". If none matches,
                    // no observation series is added for this variable.
                    foreach (NetOffice.ExcelApi.Series os in (NetOffice.ExcelApi.SeriesCollection)oChart.SeriesCollection())
                    {
                        if (os.Name == var.FullName + " (" + var.Unit.Name + ")")
                        {
                            obsSeries = os;
                            break;
                        }
                    }

                    if (obsSeries != null)
                    {
                        // The new series name uses square brackets, so it never matches the
                        // round-bracket lookup above. It is drawn as circle markers of size 7 with
                        // no line, with the marker fill copied from the matched series' line
                        // colour, on the same axis group so both share one scale.
                        NetOffice.ExcelApi.Series series = ((NetOffice.ExcelApi.SeriesCollection)oChart.SeriesCollection()).NewSeries();
                        series.Name = var.FullName + " [" + var.Unit.Name + "]";
                        series.XValues = t.ToArray();
                        series.Values = val.ToArray();
                        series.Format.Line.Visible = Office.Enums.MsoTriState.msoFalse;
                        series.MarkerStyle = NetOffice.ExcelApi.Enums.XlMarkerStyle.xlMarkerStyleCircle;
                        series.MarkerSize = 7;
                        series.MarkerBackgroundColor = obsSeries.Format.Line.ForeColor.RGB;
                        series.AxisGroup = obsSeries.AxisGroup;
                    }
                }
            }
        }

        /// <summary>
        /// Only buffers the message in DebugList; nothing is written to the sheet here. The
        /// simulation time recorded is the model's value at the moment of the call.
        /// </summary>
        private void Debug(int index, string msg)
        {
            object[] values = new object[3];
            values[0] = DateTime.Now.ToString("HH:mm:ss.fff");
            values[1] = model.Sys.Tsim.UnitValue;
            values[2] = msg;
            DebugList.Add(values);
        }

        /// <summary>
        /// Cancel is left unchanged, so closing proceeds. Setting the event releases one waiting
        /// ShowFitResults.
        /// </summary>
        private void WorkbookBeforeClose(ref bool Cancel)
        {
            waitHandle.Set();
        }

        /// <summary>
        /// The sheet name is set after creation; Excel rejects a name already used by another sheet
        /// in the book.
        /// </summary>
        private ExcelApi.Chart AddChart(ExcelApi.Workbook book, string name, object before, object after)
        {
            ExcelApi.Chart chart = (ExcelApi.Chart)book.Charts.Add(before, after);
            chart.Name = name;
            return chart;
        }

        private ExcelApi.Worksheet AddSheet(ExcelApi.Workbook book, string name, object before, object after)
        {
            ExcelApi.Worksheet sheet = (ExcelApi.Worksheet)book.Worksheets.Add(before, after);
            sheet.Name = name;
            return sheet;
        }

        /// <summary>
        /// Bold and font colour are always assigned, so a call resets any earlier styling of the
        /// cell (color 0 unless given). The font size changes only when size is non-zero.
        /// </summary>
        private void SetText(ExcelApi.Range r, object value, int size = 0, bool bold = false, int color = 0)
        {
            r.Value = value;
            r.Font.Bold = bold;
            r.Font.Color = color;
            if (size != 0) { r.Font.Size = size; }
            r.HorizontalAlignment = ExcelApi.Enums.XlHAlign.xlHAlignLeft;
        }


        /// <summary>
        /// The Worksheets collection holds no chart sheets, so the chart created first survives and
        /// keeps the book from being left without any sheet.
        /// </summary>
        private void RemoveAllWorksheets(ExcelApi.Workbook book)
        {
            foreach (ExcelApi.Worksheet sheet in book.Worksheets)
            {
                sheet.Delete();
            }
        }

        /// <summary>
        /// Selecting the whole row before freezing fixes every row above it. Selecting A1
        /// afterwards moves the selection back to the top.
        /// </summary>
        private void FreezePanes(ExcelApi.Worksheet sheet, int row)
        {
            sheet.Activate();
            sheet.Range[row.ToString() + ":" + row.ToString()].Select();
            sheet.Application.ActiveWindow.FreezePanes = true;
            sheet.Range["A1"].Select();
        }

        /// <summary>
        /// rows and cols give the distance to the last cell, not the size of the block. A 3-by-2
        /// array written from A1 needs rows 2 and cols 1, covering A1:B3, and the whole block is
        /// written in one assignment.
        /// </summary>
        private void TransferArray(ExcelApi.Worksheet sheet, ExcelApi.Range r, long rows, long cols, object[,] a)
        {
            ((ExcelApi._Worksheet)sheet).Range[r, r.Offset[rows, cols]].Value = a;
        }

        /// <summary>
        /// Converts a 0xRRGGBB literal to the byte order Excel expects by swapping bytes 0 and 2 of
        /// its little-endian form. For example, 0x123456 has bytes 56 34 12 00; after the swap they
        /// are 12 34 56 00, giving 0x563412.
        /// </summary>
        private int BGR(int RGB)
        {
            byte[] BGR = BitConverter.GetBytes(RGB);
            MathExt.Swap<byte>(ref BGR[0], ref BGR[2]);
            return BitConverter.ToInt32(BGR, 0);
        }
    }
}

/*
 * Runs a pharmacokinetic simulation and drives the chart that shows its results on the simulation
 * worksheet. Simulate syncs the patient history into the model, builds and runs a copy of it
 * through an output adapter, and then calls Chart, Index, Track, SetPage and SetAxis in that
 * order, because each of these reads fields that the one before it set: xMin/xMax, the column
 * indexes, indexMax and psize. The navigation methods (ChangeIndex, ChangePage, SetPage, SetSpan)
 * share index (the current output row), pnum and psize (the visible page) and factorX (the
 * time-unit factor), and they call each other to keep the cursor on the visible page. Column
 * indexes such as iConc are -1 when the model lacks that variable. When xMin is above zero, the
 * code treats the x axis as counted in days and converts hours by dividing or multiplying by 24.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

using Sysatro.Dialogs;
using Sysatro.Edsim;
using Sysatro.Edsim.DosLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.PolExp;
using Sysatro.Edsim.MwpLib;
using Sysatro.Edsim.PatLib;
using Sysatro.Edsim.TheLib;
using Sysatro.Edsim.XmlLib;
using Sysatro.Edsim.MatLib;

using Sysatro.Edsim.OutSsg;
using Brush = SpreadsheetGear.Drawing.Brush;
using Color = SpreadsheetGear.Color;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Formatting;
using SpreadsheetGear.Windows.Forms;
using SpreadsheetGear.Data;
using SpreadsheetGear.Drawing;

namespace Sysatro.Edsim.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        // ----- Action methods

        private void AnnotateChart(bool clear = false)
        {
            // With clear set, the method only removes text boxes and adds none; otherwise it adds
            // one new editable annotation.
            if (clear)
            {
                // Runs from the last shape downward so that deleting a shape does not shift the
                // indexes still to be visited; the loop stops above index 0, so the first shape
                // stays in place.
                for (var i = wsSimulation.Shapes.Count - 1; i > 0; i--)
                {
                    var shape = wsSimulation.Shapes[i];
                    if (shape.Type == ShapeType.TextBox)
                    {
                        shape.Delete();
                    }
                }

                return;
            }

            // Random.Next excludes its upper bound, so the left edge falls in 100–199 and the top
            // in 50–149, and successive boxes land at different spots.
            var rand = new Random();
            var textBox = wsSimulation.Shapes.AddTextBox(rand.Next(100, 200), rand.Next(50, 150), 100, 20);
            // The shape ID makes each text box name distinct.
            textBox.Name = "TextBox" + textBox.ID;
            textBox.Locked = false;
            textBox.TextFrame.LockText = false;
            textBox.TextFrame.Characters.Text = "MyText";
            // With no border and no fill, only the text shows over the chart.
            textBox.Line.Visible = false;
            textBox.Fill.Visible = false;
            textBox.BringToFront();
        }

        private void ShowExplorer()
        {
            // With no shape selected, the method selects the chart shape and opens the chart
            // explorer on it; otherwise it opens the shape explorer on the user's current
            // selection.
            if (wsSimulation.WindowInfo.ShapeSelection == null)
            {
                shpSim.Select(true);

                // Active workbook set contains a Chart shape selection
                var chartExplorer = new ChartExplorer(view.ActiveWorkbookSet, ChartExplorerCategoryFlags.All);
                chartExplorer.ShowDialog(form);
            }
            else
            {
                // User has a shape selection active on the worksheet.  Use the shape explorer
                var shapeExplorer = new ShapeExplorer(view.ActiveWorkbookSet, ShapeExplorerCategoryFlags.All);
                shapeExplorer.ShowDialog(form);
            }
        }
        
        private void SaveCurve()
        {
            string curveName, curveExp;
            // A null series means the user cancelled the series choice, so nothing is written.
            var series = SeriesForm.SelectSeries(chtSim, out curveName, out curveExp);
            if (series == null) return;

            var curvePath = "";
            var curveTemp = Application.StartupPath + @"\Curves";
            var curveExts = "Edsim ECX File (*.ecx)|*.ecx|Excel CSV File (*.csv)|*.csv";
            // Opens the save dialog in the Curves folder under the startup path; a false result
            // means the user cancelled.
            if (!FileBox.SaveFile(ref curvePath, curveTemp, "ecx", curveExts)) return;
            
            // The chosen file's extension, compared case-insensitively, picks the format; any
            // other extension saves nothing.
            switch (Path.GetExtension(curvePath).ToLower())
            {
                case ".ecx":
                    sgAdapter.StoreECX(curvePath, series, curveName, curveExp);
                    break;

                case ".csv":
                    sgAdapter.StoreCSV(curvePath, series, curveName, curveExp);
                    break;
            }
        }

        private void LoadCurve()
        {
            var curvePath = "";
            var curveTemp = Application.StartupPath + @"\Curves";
            var curveExts = "Edsim ECX File (*.ecx)|*.ecx|"
                + "Excel CSV File (*.csv)|*.csv|"
                + "MwPharm EXP File (*.exp)|*.exp";
            // Reads through sgAdapter, which Simulate assigns, so a curve is loaded into the
            // output of the last simulation run.
            if (!FileBox.OpenFile(ref curvePath, curveTemp, "edx", curveExts)) return;

            switch (Path.GetExtension(curvePath).ToLower())
            {
                case ".ecx":
                    sgAdapter.LoadECX(curvePath);
                    break;

                case ".csv":
                    sgAdapter.LoadCSV(curvePath);
                    break;

                case ".exp":
                    sgAdapter.LoadEXP(curvePath);
                    break;
            }
        }
        
        private void ChangeIndex(int delta)  // Adjust Simulation Index by delta
        {
            // Clamps the row to 0..indexMax; for example, index 10 with delta +5 and indexMax 12
            // gives 12.
            index = Math.Max(0, Math.Min(index + delta, indexMax));
            Track(false);

            var X = (double)output.Offset(index, 0).Value;
            // Pages only when moving in the direction of the edge that was crossed. ChangePage
            // ends by calling ChangeIndex(0), and with delta 0 neither branch fires, so the two
            // methods do not call each other endlessly.
            if (X > axisX.MaximumScale && delta > 0)
            {
                ChangePage(+1);
                return;
            }

            if (X < axisX.MinimumScale && delta < 0)
            {
                ChangePage(-1);
            }
        }
        
        private void ChangePage(int delta)  // Adjust Page Number by delta
        {
            // Page pnum covers xMin + pnum·psize up to xMin + (pnum+1)·psize.
            pnum += delta;

            if (pnum < 0)
            {
                pnum = 0;
            }
            else if (xMin + pnum * psize >= xMax)
            {
                pnum--;
            }

            axisX.MinimumScale = Math.Max(xMin, xMin + pnum * psize);
            axisX.MaximumScale = Math.Min(xMax, xMin + (pnum + 1) * psize);

            // Moving forward puts the cursor at the start of the new page, and moving back puts it
            // at the end; delta 0 keeps the current row.
            if (delta > 0)
            {
                index = FindIndex(axisX.MinimumScale);
            }
            else if (delta < 0)
            {
                index = FindIndex(axisX.MaximumScale);
            }

            ChangeIndex(0);
        }
        
        private void SetPage()
        {
            // Converts the chosen page length from hours into x-axis units by dividing by factorX;
            // with factorX 1, "1 week" gives 168. Text that matches no case leaves psize
            // unchanged.
            switch (txtSimPage.Text)
            {
                case "Full":
                    psize = xMax - xMin;
                    break;

                case "1 week":
                    psize = 168 / factorX;
                    break;

                case "4 days":
                    psize = 96 / factorX;
                    break;

                case "2 days":
                    psize = 48 / factorX;
                    break;

                case "1 day":
                    psize = 24 / factorX;
                    break;

                case "12 hours":
                    psize = 12 / factorX;
                    break;

                case "8 hours":
                    psize = 8 / factorX;
                    break;
            }

            // On a day-based axis, hour lengths become fractions of a day; for example, "12 hours"
            // with factorX 1 gives 12/24 = 0.5. "Full" is already in axis units, so it is
            // excluded.
            if (xMin > 0 && txtSimPage.Text != "Full")
            {
                psize /= 24;    // Page length as fraction of a day
            }

            // ChangePage(0) keeps the page number but recomputes the axis bounds for the new
            // psize; SetSpan then moves the cursor to the span field's time and re-pages if
            // needed.
            ChangePage(0);
            SetSpan();
        }

        private void SetSpan()  // Change Simulation to Timespan
        {
            // The span field holds elapsed time multiplied by factorX (see Track), so dividing by
            // factorX converts it back to axis units before adding xMin.
            index = FindIndex(xMin + (double)txtSimSpan.Value / factorX);

            // refocus plot window & adjust page
            var time = (double)output.Offset(index, 0).Value;
            if (time < axisX.MinimumScale || time > axisX.MaximumScale)
            {
                // Picks the page that holds the time, counted from xMin as in ChangePage.
                pnum = (int)((time - xMin) / psize);
                ChangePage(0);
            }

            Track(false);   // cursor + marker tracking
        }
        
        private void SetScaleX()
        {
            // The x unit and factorX are applied to the model copy inside Simulate, so changing
            // the scale requires a new run.
            Simulate();
        }
        
        private void SetScaleY()
        {
            // "LIN" maps to 0 and "LOG-n" to n decades shown below the maximum; text that matches
            // no case stays 0, which is linear.
            var scale = 0;
            switch (txtSimScaleY.Text)
            {
                case "LIN":
                    scale = 0;
                    break;

                case "LOG-1":
                    scale = 1;
                    break;

                case "LOG-2":
                    scale = 2;
                    break;

                case "LOG-3":
                    scale = 3;
                    break;

                case "LOG-4":
                    scale = 4;
                    break;

                case "LOG-5":
                    scale = 5;
                    break;
            }

            // Min. and Max. must be updated separately:
            axisY.MinimumScaleIsAuto = true;
            // Both bounds are set to auto first so the axis recomputes its maximum from the
            // current data before the minimum is derived from it.
            axisY.MaximumScaleIsAuto = true;
            if (scale == 0)
            {
                axisY.ScaleType = ScaleType.Linear;
            }
            else
            {
                axisY.ScaleType = ScaleType.Logarithmic;
                // For example, an auto maximum of 50 with LOG-2 gives a minimum of 50 / 10² = 0.5.
                axisY.MinimumScale = axisY.MaximumScale / Math.Pow(10, scale);
            }
            // Turning auto off fixes the bounds just computed.
            axisY.MinimumScaleIsAuto = false;
            axisY.MaximumScaleIsAuto = false;
            // A logarithmic axis has no zero, so the x axis is made to cross at the lowest shown
            // value to keep it at the bottom.
            axisY.CrossesAt = axisY.MinimumScale;
            
            // Recalculate cursor range:
            rngCursorY.Cells[0, 0].Value = axisY.MinimumScale;
            rngCursorY.Cells[1, 0].Value = axisY.MaximumScale;
        }

        private void SetAxis()
        {
            var show = false;
            // The secondary axis is shown if at least one secondary-axis variable is present and
            // its output column is visible; Observe assigns axis 1 to exactly these variables.
            show = show || !output.Offset(0, iEffect).EntireColumn.Hidden && iEffect != -1;
            show = show || !output.Offset(0, iAUC).EntireColumn.Hidden && iAUC != -1;
            show = show || !output.Offset(0, iAUCC).EntireColumn.Hidden && iAUCC != -1;
            show = show || !output.Offset(0, iCcr).EntireColumn.Hidden && iCcr != -1;
            show = show || !output.Offset(0, iCLcr).EntireColumn.Hidden && iCLcr != -1;
            show = show || !output.Offset(0, iCLcrN).EntireColumn.Hidden && iCLcrN != -1;
            show = show || !output.Offset(0, iBsa).EntireColumn.Hidden && iBsa != -1;
            show = show || !output.Offset(0, iLbmc).EntireColumn.Hidden && iLbmc != -1;
            show = show || !output.Offset(0, iBw).EntireColumn.Hidden && iBw != -1;
            show = show || !output.Offset(0, iTotal).EntireColumn.Hidden && iTotal != -1;
            
            chtSim.HasAxis[AxisType.Value, AxisGroup.Secondary] = show;
            // When the axis is shown, its bounds are set back to auto so they fit whichever series
            // are visible.
            if (show)
            {
                chtSim.Axes[AxisType.Value, AxisGroup.Secondary].MinimumScaleIsAuto = true;
                chtSim.Axes[AxisType.Value, AxisGroup.Secondary].MaximumScaleIsAuto = true;
            }
        }

        private void SetRef()  // Change reference time T0
        {
            // With no on-events there is no reference time, so the event number is set to 0.
            if (onEvents.Count == 0)
            {
                txtSimN0.Value = 0;
            }
            else
            {
                // The field holds a 1-based event number; it is clamped into the event list, so
                // for example 3 selects onEvents[2].
                var index0 = (int)(double)txtSimN0.Value - 1;
                index0 = Math.Min(onEvents.Count - 1, Math.Max(0, index0));
                // Converts the event's reference time into axis units, and into days on a
                // day-based axis, the same way SetPage does.
                var offset = onEvents[index0].Tnul / factorX;
                if (xMin > 0)
                {
                    offset /= 24;
                }

                txtMarkerX0.Value = xMin + offset;

                var refIndex = FindIndex(xMin + offset);
                // Keeps the AUCC value at the reference time. Track subtracts it, so the AUCC
                // field shows the amount accumulated since T0; for example, 150 at the cursor
                // minus 120 at the reference gives 30.
                AUCCref = iAUCC >= 0 ? (double)output.Offset(refIndex, iAUCC).Value : 0;
                Track(txtSimAUCC, index, iAUCC, AUCCref);
            }
        }
        
        private void ChangeRef(int delta)  // Adjust Reference Index by delta
        {
            var N = (int)(double)txtSimN0.Value;
            // Keeps the number within 1..event count. With no events the result is 0, and SetRef
            // then keeps it at 0.
            N = Math.Min(onEvents.Count, Math.Max(1, N + delta));
            txtSimN0.Value = N;
            SetRef();
        }

        private void Track(bool reset = false)  // Update cursor & marker + fields
        {
            if (reset)
            {
                index = 0;
            }

            // Writing the marker cells moves the chart's marker series, which plots
            // txtMarkerX/txtMarkerY; the time is taken relative to the start of the data.
            var tim = Track(txtMarkerX, index, iTime) - xMin;
            var conc = Track(txtMarkerY, index, iConc);

            if (xMin > 0)
            {
                tim *= 24;  // difference in days -> hrs
            }

            // On a day-based axis, with factorX 1, a marker at xMin + 1.5 days gives tim 36 hours,
            // which shows as "1.12:00" and adds 36 hours to the date taken from mwp.Patient.Hsd.
            var span = TimeSpan.FromHours(tim * factorX);
            txtSimDate.Value = mwp.Patient.Hsd.AddHours(tim * factorX);
            // The backslashes escape '.' and ':', which TimeSpan custom format strings require as
            // literals; the text goes to the cell two rows above the span field.
            txtSimSpan.Offset(-2, 0).Value = span.ToString("d\\.hh\\:mm");
            txtSimSpan.Offset(0, 0).Value = tim * factorX;
            txtSimSpan.Value = tim * factorX;
            txtSimConc.Value = conc;
            // Each remaining field shows its variable's value at the cursor row, or "n.a." when
            // the model lacks that variable.
            Track(txtSimCave, index, iCave);
            Track(txtSimEffect, index, iEffect);
            Track(txtSimAUC, index, iAUC);
            Track(txtSimAUCC, index, iAUCC, AUCCref);
            Track(txtSimCcr, index, iCcr);
            Track(txtSimCLcr, index, iCLcr);
            Track(txtSimCLcrN, index, iCLcrN);
            Track(txtSimBsa, index, iBsa);
            Track(txtSimLbmc, index, iLbmc);
            Track(txtSimBw, index, iBw);
            Track(txtSimTotal, index, iTotal);
        }

        private double Track(IRange range, int row, int col, double offset = 0)
        {
            var val = 0.0;
            // A negative column marks a missing variable; the field shows "n.a." and the method
            // returns 0. Otherwise the cell value is unboxed as a double, which throws if the cell
            // does not hold a double.
            if (col >= 0)
            {
                val = (double)output.Offset(row, col).Value - offset;
                range.Value = val;
            }
            else
            {
                range.Value = "n.a.";
            }
            return val;
        }


        // ----- Support methods

        private void PreSet()  // create parameter controls
        {
            // The parameter order matches theme.Chart.Series: entry i takes its colour and its
            // "txtSim" + name field from series i, so the theme needs at least this many series.
            // Only the first variable starts visible.
            var parms = new[] { "C01.C", "AUC.AVE", "E01.E", "AUC.AUC", "AUC.AUCC",
                "P.C", "P.CLcr", "P.CLcrN", "P.Bsa", "P.Lbmc", "P.Bw", "TOT.A" };

            for (var i = 0; i < parms.Length; i++)
            {
                var hide = i != 0;
                var clr = Theme.ColorFromRGB(theme.Chart.Series[i].Color);
                var cel = wsSimulation.Range["txtSim" + theme.Chart.Series[i].Name];
                PreSet(parms[i], hide, clr, cel);
            }
            // The confidence-interval and initial-curve rows always get their controls, because a
            // null name skips the variable check.
            PreSet(null, true, Theme.ColorFromRGB(theme.Chart.Series[0].Color), txtSimCI);
            PreSet(null, true, Theme.ColorFromRGB(theme.Chart.Series[0].Color), txtSimINI);
        }

        private void PreSet(string name, bool hidden, Color color, IRange field)
        {
            // Each field has its checkbox two columns to its left and its colour picker three to
            // its left. Old controls are removed first so that repeated calls do not stack
            // duplicates.
            SpecialCells.RemoveSpecialCell(field, field.Offset(0, -2));
            SpecialCells.RemoveSpecialCell(field, field.Offset(0, -3));

            // A variable missing from the model leaves its row without controls.
            if (name == null || model.Variables.ContainsKey(name))
            {
                SpecialCells.AddCheckBox(field.Offset(0, -2), !hidden, true);
                SpecialCells.AddColorPicker(field.Offset(0, -3), color.ToArgb(), true);
            }
        }
        
        private void Observe()
        {
            var variable = clone.Variables["C01.C"];
            variable.Color = Colors.Red.ToArgb();

            // The concentration and average variables go on the primary axis (0); all others go on
            // the secondary axis (1), which SetAxis relies on.
            Observe("C01.C", 0, txtSimConc);
            Observe("AUC.AVE", 0, txtSimCave);
            Observe("E01.E", 1, txtSimEffect);
            Observe("AUC.AUC", 1, txtSimAUC);
            Observe("AUC.AUCC", 1, txtSimAUCC);
            Observe("P.C", 1, txtSimCcr);
            Observe("P.CLcr", 1, txtSimCLcr);
            Observe("P.CLcrN", 1, txtSimCLcrN);
            Observe("P.Bsa", 1, txtSimBsa);
            Observe("P.Lbmc", 1, txtSimLbmc);
            Observe("P.Bw", 1, txtSimBw);
            Observe("TOT.A", 1, txtSimTotal);
        }

        private void Observe(string name, int axis, IRange field)
        {
            // Visibility and colour are read back from the controls that PreSet placed, and the
            // unit name is written one column right of the field, or "-" when the variable is
            // missing.
            if (clone.Variables.ContainsKey(name))
            {
                clone.Variables[name].Observed = true;
                clone.Variables[name].Hidden = !SpecialCells.GetCheckBox(field.Offset(0, -2));
                clone.Variables[name].Color = SpecialCells.GetColorPicker(field.Offset(0, -3));
                clone.Variables[name].Axis = axis;
                field.Offset(0, +1).Value = clone.Variables[name].Unit.Name;
            }
            else
            {
                field.Offset(0, +1).Value = "-";
            }
        }

        private void Special(IRange range)
        {
            // A changed control is recognised by what lies to its right: a named field two columns
            // right means a checkbox, and three columns right means a colour picker, matching the
            // layout PreSet uses.
            var name = range.Offset(0, +2).Name == null ? "" : range.Offset(0, +2).Name.Name;
            var field = range.Offset(0, +3).Name == null ? "" : range.Offset(0, +3).Name.Name;

            if (name != "")
            {
                var check = SpecialCells.GetCheckBox(range);
                switch (name)
                {
                    case "txtSimConc":
                        // Hiding or showing the variable's output column sets the Hidden flags
                        // that SetAxis reads.
                        output.Offset(0, iConc).EntireColumn.Hidden = !check; break;
                    case "txtSimCave":
                        output.Offset(0, iCave).EntireColumn.Hidden = !check; break;
                    case "txtSimEffect":
                        output.Offset(0, iEffect).EntireColumn.Hidden = !check; break;
                    case "txtSimAUC":
                        output.Offset(0, iAUC).EntireColumn.Hidden = !check; break;
                    case "txtSimAUCC":
                        output.Offset(0, iAUCC).EntireColumn.Hidden = !check; break;
                    case "txtSimCcr":
                        output.Offset(0, iCcr).EntireColumn.Hidden = !check; break;
                    case "txtSimCLcr":
                        output.Offset(0, iCLcr).EntireColumn.Hidden = !check; break;
                    case "txtSimCLcrN":
                        output.Offset(0, iCLcrN).EntireColumn.Hidden = !check; break;
                    case "txtSimBsa":
                        output.Offset(0, iBsa).EntireColumn.Hidden = !check; break;
                    case "txtSimLbmc":
                        output.Offset(0, iLbmc).EntireColumn.Hidden = !check; break;
                    case "txtSimBw":
                        output.Offset(0, iBw).EntireColumn.Hidden = !check; break;
                    case "txtSimTotal":
                        output.Offset(0, iTotal).EntireColumn.Hidden = !check; break;
                    case "txtSimCI":
                    case "txtSimINI":
                        // These two boxes change how Simulate runs (confidence mode) or whether it
                        // loads a stored curve, so toggling them reruns the simulation.
                        Simulate();
                        break;
                }
                // Visibility may have changed, so the secondary-axis state is recomputed.
                SetAxis();
            }
            else if (field != "")
            {
                var color = (SpreadsheetGear.Drawing.Color)ColorFromRGB(SpecialCells.GetColorPicker(range));
                switch (field)
                {
                    case "txtSimConc":
                        // Output column 0 holds time, so the variable in column c is plotted by
                        // series c − 1; for example, iConc 1 gives series 0. The concentration
                        // colour is also applied to the markers of series iConc + 7.
                        series[iConc - 1].Format.Line.ForeColor.RGB = color;
                        series[iConc + 7].MarkerForegroundColor = color;
                        series[iConc + 7].MarkerBackgroundColor = color;
                        break;
                    
                    case "txtSimCave":
                        series[iCave - 1].Format.Line.ForeColor.RGB = color;
                        break;

                    case "txtSimEffect":
                        series[iEffect - 1].Format.Line.ForeColor.RGB = color;
                        break;

                    case "txtSimAUC":
                        series[iAUC - 1].Format.Line.ForeColor.RGB = color;
                        break;

                    case "txtSimAUCC":
                        series[iAUCC - 1].Format.Line.ForeColor.RGB = color;
                        break;

                    case "txtSimCcr":
                        series[iCcr - 1].Format.Line.ForeColor.RGB = color;
                        break;

                    case "txtSimCLcr":
                        series[iCLcr - 1].Format.Line.ForeColor.RGB = color;
                        break;

                    case "txtSimCLcrN":
                        series[iCLcrN - 1].Format.Line.ForeColor.RGB = color;
                        break;

                    case "txtSimBsa":
                        series[iBsa - 1].Format.Line.ForeColor.RGB = color;
                        break;

                    case "txtSimLbmc":
                        series[iLbmc - 1].Format.Line.ForeColor.RGB = color;
                        break;

                    case "txtSimBw":
                        series[iBw - 1].Format.Line.ForeColor.RGB = color;
                        break;

                    case "txtSimTotal":
                        series[iTotal - 1].Format.Line.ForeColor.RGB = color;
                        break;

                    case "txtSimCI":
                        // The confidence bounds are recoloured only when their output columns
                        // exist.
                        if (iConcLo != -1) series[iConcLo - 1].Format.Line.ForeColor.RGB = color;
                        if (iConcUp != -1) series[iConcUp - 1].Format.Line.ForeColor.RGB = color;
                        break;

                    case "txtSimINI":
                        if (iConcIn != -1) series[iConcIn - 1].Format.Line.ForeColor.RGB = color;
                        break;
                }
            }
        }

        private Color ColorFromRGB(int rgb)
        {
            // Converts an ARGB integer into a SpreadsheetGear colour by going through
            // System.Drawing.
            var MSClr = System.Drawing.Color.FromArgb(rgb);
            var SSGClr = SpreadsheetGear.Drawing.Color.GetSpreadsheetGearColor(MSClr);

            return SSGClr;
        }
        
        private void Chart()  // create new chart object
        {
            // GetSeries matches by name prefix, so the lookups depend on series order; the lower
            // and upper bound series are drawn dotted when present.
            var concSeries = GetSeries("C01.C");
            var loSeries = GetSeries("C01.C_lo");
            var upSeries = GetSeries("C01.C_up");
            if (loSeries != null)
            {
                loSeries.Format.Line.DashStyle = LineDashStyle.SystemDot;
            }
            if (upSeries != null)
            {
                upSeries.Format.Line.DashStyle = LineDashStyle.SystemDot;
            }

            // series cursor
            var serieC = chtSim.SeriesCollection.Add();
            serieC.XValues = rngCursorX;
            serieC.Values = rngCursorY;
            serieC.Name = "Cursor";
            serieC.Format.Line.Weight = 1;
            serieC.Format.Line.ForeColor.RGB = Colors.Blue;

            // series 0 cursor
            serieC = chtSim.SeriesCollection.Add();
            serieC.XValues = rngCursorX0;
            serieC.Values = rngCursorY0;
            serieC.Name = "Cursor0";
            serieC.Format.Line.Weight = 1;
            serieC.Format.Line.ForeColor.RGB = Colors.Blue;
            serieC.Format.Line.DashStyle = LineDashStyle.SystemDash;
            
            // series marker
            var serieM = chtSim.SeriesCollection.Add();
            serieM.XValues = txtMarkerX;
            serieM.Values = txtMarkerY;
            serieM.Name = "Marker";
            serieM.Format.Line.Visible = false;
            serieM.MarkerForegroundColor = Colors.Blue;
            serieM.MarkerStyle = MarkerStyle.Circle;
            serieM.MarkerSize = 20;
            // The data extent is captured from the axis as the run just scaled it, and all later
            // page arithmetic uses these values, so Chart has to run before SetPage.
            xMin = axisX.MinimumScale;
            xMax = axisX.MaximumScale;
            
            // chart scaling & axis titles
            var parm = ((TVariable)clone.Variables["C01.C"]);
            var unit = parm.Unit.Name;

            // The y-axis title combines the drug name with the concentration unit; SetScaleY then
            // applies the chosen y scale to the new chart.
            axisY.AxisTitle.Text = mwp.Drug.Name + " " + "[" + unit + "]";
            SetScaleY();
        }
        
        private void Index()  // Create Zero Based Column Index
        {
            // Count gives the last row index, which ChangeIndex uses as its inclusive upper bound.
            indexMax = Count();
            iConc = Index("C01.C");
            iCave = Index("AUC.AVE");
            iEffect = Index("E01.E");
            iAUC = Index("AUC.AUC");
            iAUCC = Index("AUC.AUCC");
            iCcr = Index("P.C");
            iCLcr = Index("P.CLcr");
            iCLcrN = Index("P.CLcrN");
            iBsa = Index("P.Bsa");
            iLbmc = Index("P.Lbmc");
            iBw = Index("P.Bw");
            iTotal = Index("TOT.A");
            iConcLo = Index("C01.C_lo");
            iConcUp = Index("C01.C_up");
            iConcIn = -1;

            // The initial-curve column is only set when that box is checked; its index is counted
            // back from the end of series.
            if (SpecialCells.GetCheckBox(txtSimINI.Offset(0, -2)))
            {
                iConcIn = series.Count - 4;
            }
        }

        private int Index(string name)
        {
            for (var i = 0; i < series.Count; i++)
            {
                // The header row two rows above output holds the variable names, and the first
                // matching column among the first series.Count columns wins.
                if (output.Offset(-2, i).Text == name)
                {
                    return i;
                }
            }
            return -1;
        }

        private int Count()  // # nonempty rows
        {
            for (var i = 0; i < series.Count; i++)
            {
                // Returns the point count minus one from the first series with more than one
                // point; for example, 241 points give 240. It returns 0 when no series has that
                // many points.
                var count = series[i].Points.Count - 1;
                if (count > 0)
                {
                    return count;
                }
            }
            return 0;
        }

        private ISeries GetSeries(string name)
        {
            for (var i = 0; i < series.Count; i++)
            {
                // Returns the first series whose name starts with the given text, or null if none
                // does.
                if (series[i].Name.StartsWith(name))
                {
                    return series[i];
                }
            }
            return null;
        }

        private int FindIndex(double time)  // Output index for specific time
        {
            // Returns the last row whose time is at or before the given time; for example, with
            // times 0, 1, 2, 3 and time 1.5, row 2 exceeds it, so row 1 is returned. It returns 0
            // when no row below indexMax exceeds the time.
            for (var i = 0; i < indexMax; i++)
            {
                var offset = (double)output.Offset(i, 0).Value;
                if (offset > time)
                {
                    return i - 1;
                }
            }
            return 0;
        }

        private void ValidateInputs()
        {
            var absvs = model.Objects.Values.Where(obj => obj is TAbsorption);
            foreach (var v in absvs)
            {
                var absv = (TAbsorption)v;
                if (absv.Events.Count > 0)
                {
                    // For absorption objects that have events, a zero rate constant is reported;
                    // otherwise a zero bioavailability is. At most one warning is given per
                    // object, and the run continues either way.
                    if (absv.k.Value == 0)
                    {
                        pman.DoStatus("Warning: Absorption rate constant " + absv.k.FullName + " is zero.");
                    }
                    else if (absv.F.Value == 0)
                    {
                        pman.DoStatus("Warning: Bioavailability " + absv.F.FullName + " is zero.");
                    }
                }
            }
        }

        private void Simulate(string chart = "Simulation.chtSim")  // Call the EdSIM simulator
        {
            // These preparation steps run before DoBuild so that the build sees the patient data
            // they produce.
            SortHistory();
            His2Pat();
            Mwp2Eds(mwp.Patient.Hsd);

            pman.DoBuild(ref model, true);
            model.Simulator.SmartXend();

            // The XML round trip gives a separate copy, so the end time, units and observed flags
            // set below change the copy and not model.
            clone = TWorkModel.CreateFromXMLString(model.GetXML());
            clone.Build();
            clone.Simulator.SmartXend();

            // set simulation scalings
            var last = clone.Events.LastOrDefault();
            // Without a later dosing interval, the run is extended to at least 24 time units past
            // the last event, and to 3 half-lives past it when a PK monitor exists. For example, a
            // last event at 48 with a half-life of 10 gives an end of at least max(72, 78) = 78.
            var post = clone.Events.LastOrDefault(e => e.Tint > 0.0); // post-treatment dosing?
            if (last != null && post == null)
            {
                clone.Simulator.Settings.Xend = Math.Max(clone.Simulator.Settings.Xend, last.Texe + 24);
                var mon = clone.Objects.Values.FirstOrDefault(obj => obj.Name == "PK") as TPolyMon;
                if (mon != null)
                {
                    clone.Simulator.Settings.Xend = Math.Max(clone.Simulator.Settings.Xend, last.Texe + 3 * mon.Thalf[0].Value);
                }
            }

            // factorX is updated only for a named unit; in date mode it keeps its previous value.
            if (txtSimScaleX.Text != "date")
            {
                var unit = clone.Sys.Tend.Quantity.Units[txtSimScaleX.Text];

                clone.Sys.Tend.Unit = new TUnit(unit);
                clone.Sys.Tsim.Unit = new TUnit(unit);

                factorX = unit.Factor;
            }

            // The on/off variable is observed only if the HD object has events; HD.OnOff2 is set
            // to 2% of R01.Max.
            if (clone.Objects.ContainsKey("HD"))
            {
                clone.Variables["HD.OnOff"].Observed = clone.Objects["HD"].Events.Count > 0;
                if (clone.Objects.ContainsKey("R01"))
                {
                    clone.Symbols["HD.OnOff2"].UnitValue = clone.Symbols["R01.Max"].UnitValue * 0.02;
                }
            }

            Observe();
            ValidateInputs();
            // Text boxes from the earlier result are removed before the new output is written.
            AnnotateChart(true);

            // create output object (workbook)
            sgAdapter = new SsgOutput(clone, view, chart);
            if (txtSimScaleX.Text == "date")
            {
                sgAdapter.DateOffset = mwp.Patient.Hsd;
            }

            // Both event lists on model are cleared before Progress and Monitor are attached, so
            // that repeated runs do not add them again.
            model.Simulator.ClearEvents();
            model.Fitter.ClearEvents();

            model.Simulator.OutputEvent += Progress;
            model.Simulator.MonitorEvent += Monitor;
            try
            {
                var mcarlo = SpecialCells.GetCheckBox(txtSimCI.Offset(0, -2));
                var inital = SpecialCells.GetCheckBox(txtSimINI.Offset(0, -2));
                if (!mcarlo)
                {
                    sgAdapter.Run(SimMode.Standard);
                }
                else
                {
                    sgAdapter.Run(SimMode.Confidence);
                }
                // These post-run steps depend on the new output and on each other, so their order
                // must stay as written.
                Chart();
                Index();
                Track();
                SetPage();
                SetAxis();

                if (inital)
                {
                    // When the initial-curve box is checked, a stored curve file in the startup
                    // folder is overlaid, if that file exists.
                    var ecxPath = Application.StartupPath + @"\MwPharm++.ecx";
                    if (File.Exists(ecxPath))
                    {
                        sgAdapter.LoadECX(ecxPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during the run is shown in the status line and not rethrown; the
                // finally block still restores model.
                pman.DoStatus(ex.Message);
            }
            finally
            {
                model.Reset();
                // Resetting model and restoring its end time from the saved value undoes the
                // changes made for this run.
                model.Sys.Tend.Value = model.Sys.Tend.Vbak;
            }
        }

        private void Progress(long index, OutType outType, ref bool abort)  // Percentage simulation progress indication
        {
            // For example, Tsim 12 with Tend 48 gives 25; the cast truncates any fraction.
            var perc = (int)(model.Sys.Tsim.Value / model.Sys.Tend.Value * 100);
            pman.DoProgress(perc);
        }

        private void Monitor(double Tsim, ref bool abort)  // Allow simulation interruption
        {
            // The Escape key is polled on each monitor callback, and setting abort asks the
            // simulator to stop.
            if (Keyboard.IsKeyDown(Keys.Escape))
            {
                abort = true;
            }
        }
        
        private string DBItemID(string table, object field, object field2 = null)
        {
            // For example, "Drug" with field 5 gives "Drug <5>", and with field2 "x" gives "Drug
            // <5 [x]>". The table text becomes part of the format string, so braces in it would be
            // read as format items.
            if (field2 == null)
            {
                return String.Format(table + " <{0}>", field);
            }
            return String.Format(table + " <{0} [{1}]>", field, field2);
        }
    }
}

/*
 * Extends the shared chart styling with per-point fill colours and transparency for a diagram.
 * GetStyle does not read the chart's points: it takes colours from the interior of named cells and
 * one transparency from the named cell txtTrans on the workbook's active sheet. SetStyle paints
 * the points of the chart's last series by index from Points.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Sysatro.Edsim.TheLib
{
    public class DiagramStyle : GraphStyle
    {
        public List<PointStyle> Points;

        public DiagramStyle()
        {
            Points = new List<PointStyle>();
        }

        public void GetStyle(SpreadsheetGear.Shapes.IShape shape, Boolean points)
        {
            GetStyle(shape.Chart, points);
        }

        public void GetStyle(IChart chart, Boolean points)
        {
            GetStyle(chart);

            if (points)
            {
                ISeries series = chart.SeriesCollection[0];
                IWorksheet ws = chart.Sheet.Workbook.ActiveWorksheet;

                Points.Clear();

                for (int pt = 0; pt < series.Points.Count; pt++)
                {
                    PointStyle style = new PointStyle();
                    // The cell value must be a Double for the cast. It is clamped to 0..1, so 1.4
                    // becomes 1 and -0.2 becomes 0, and written back so the cell shows the value
                    // actually used. Every point gets the same transparency.
                    style.Transparancy = (Double)ws.Range["txtTrans"].Value;
                    style.Transparancy = Math.Min(1, Math.Max(0, style.Transparancy));
                    ws.Range["txtTrans"].Value = style.Transparancy;

                    // Points 0, 1 and 2 take their colour from diaPat, diaOpt and diaStd, and
                    // every later point shares diaPxx; the list ends with one entry per point of
                    // the first series.
                    switch (pt)
                    {
                        case 0: style.Color = Theme.HexColor(ws.Range["diaPat"].Interior.Color); break;
                        case 1: style.Color = Theme.HexColor(ws.Range["diaOpt"].Interior.Color); break;
                        case 2: style.Color = Theme.HexColor(ws.Range["diaStd"].Interior.Color); break;
                        default: style.Color = Theme.HexColor(ws.Range["diaPxx"].Interior.Color); break;
                    }
                    Points.Add(style);
                }
            }
        }

        public void SetStyle(SpreadsheetGear.Shapes.IShape shape, Boolean points = true)
        {
            SetStyle(shape.Chart, points);
        }

        public void SetStyle(IChart chart, Boolean points)
        {
            base.SetStyle(chart);

            if (points)
            {
                ISeries series = chart.SeriesCollection[chart.SeriesCollection.Count - 1];

                for (int pt = 0; pt < series.Points.Count; pt++)
                {
                    IPoint point = series.Points[pt];
                    // Points beyond the stored list keep their current format; each matched point
                    // also gets an opaque black outline.
                    PointStyle style = pt < Points.Count ? Points[pt] : null;

                    if (style != null)
                    {
                        point.Format.Fill.ForeColor.RGB = Theme.ColorFromRGB(style.Color);
                        point.Format.Line.ForeColor.RGB = Colors.Black;
                        point.Format.Fill.Transparency = style.Transparancy;
                        point.Format.Line.Transparency = 0;
                    }
                }
            }
        }
    }

    public class PointStyle
    {
        public string Color;
        public Double Transparancy;
    }
}

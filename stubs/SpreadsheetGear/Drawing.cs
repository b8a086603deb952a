// Stand-in for SpreadsheetGear, written for this project: colours and images for System.Drawing,
// printing, and the plain drawing of cells, shapes and charts that the view and printing share.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using SysColor = System.Drawing.Color;

namespace SpreadsheetGear.Printing
{
    public enum PrintWhat { ActiveSheet }
}

namespace SpreadsheetGear.Drawing
{
    /// <summary>A colour usable on both sides: SpreadsheetGear's and System.Drawing's.</summary>
    public struct Color
    {
        readonly int argb;
        Color(int argb) { this.argb = argb; }
        public static SpreadsheetGear.Color GetSpreadsheetGearColor(SysColor color) => SpreadsheetGear.Color.FromArgb(color.ToArgb());
        public static implicit operator SpreadsheetGear.Color(Color c) => SpreadsheetGear.Color.FromArgb(c.argb);
        public static implicit operator Color(SpreadsheetGear.Color c) => new Color(c.ToArgb());
        public static implicit operator SysColor(Color c) => SysColor.FromArgb(c.argb);
        public static implicit operator Color(SysColor c) => new Color(c.ToArgb());
    }

    public class Brush { }

    /// <summary>A chart drawn to a bitmap.</summary>
    public class Image
    {
        readonly IChart chart;
        public Image(IChart chart) { this.chart = chart; }

        public Bitmap GetBitmap()
        {
            var size = chart.Sheet is IChartSheet ? new Size(800, 560) : Painter.ShapeSize(chart);
            var bitmap = new Bitmap(Math.Max(size.Width, 50), Math.Max(size.Height, 50));
            using (var g = Graphics.FromImage(bitmap)) Painter.DrawChart(g, chart, new RectangleF(0, 0, bitmap.Width, bitmap.Height));
            return bitmap;
        }
    }
}

namespace SpreadsheetGear.Drawing.Printing
{
    /// <summary>Prints sheets as plain grids of their used range (a chart sheet as its chart), one page per sheet.</summary>
    public class WorkbookPrintDocument : PrintDocument
    {
        readonly List<IPrintable> sheets;
        int page;
        public WorkbookPrintDocument(IEnumerable<IPrintable> sheets) { this.sheets = sheets.ToList(); }

        protected override void OnBeginPrint(PrintEventArgs e) { page = 0; base.OnBeginPrint(e); }

        /// <summary>
        /// Each sheet gets exactly one page, and any part of the used range that does not fit the
        /// margin bounds is not printed. SpreadsheetGear, like Excel, spreads a sheet over as many
        /// pages as its page setup needs.
        /// </summary>
        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            var bounds = e.MarginBounds;
            if (page < sheets.Count)
            {
                if (sheets[page] is IChartSheet cs) Painter.DrawChart(e.Graphics, cs.Chart, bounds);
                else if (sheets[page] is IWorksheet ws)
                {
                    var used = ws.UsedRange;
                    var layout = new GridLayout(ws, used.Row, used.Column, bounds.Left, bounds.Top, bounds.Width, bounds.Height, 1f);
                    Painter.DrawCells(e.Graphics, ws, layout, false, null);
                    Painter.DrawShapes(e.Graphics, ws, layout);
                }
            }
            page++;
            e.HasMorePages = page < sheets.Count;
        }
    }
}

namespace SpreadsheetGear
{
    /// <summary>Visible rows and columns of a sheet from a first row and column, in device units.</summary>
    internal class GridLayout
    {
        internal readonly List<(int index, float pos, float size)> rows = new List<(int, float, float)>(), cols = new List<(int, float, float)>();
        internal readonly float scale, left, top;
        internal readonly int firstRow, firstCol;

        internal GridLayout(IWorksheet ws, int firstRow, int firstCol, float left, float top, float width, float height, float scale)
        {
            this.scale = scale; this.left = left; this.top = top; this.firstRow = firstRow; this.firstCol = firstCol;
            float y = top;
            for (int r = firstRow; y < top + height && r <= IWorksheet.MaxRow; r++)
            {
                float h = (float)ws.RowPoints(r) * scale;
                if (h > 0) rows.Add((r, y, h));
                y += h;
            }
            float x = left;
            for (int c = firstCol; x < left + width && c <= IWorksheet.MaxCol; c++)
            {
                float w = (float)ws.ColumnPoints(c) * scale;
                if (w > 0) cols.Add((c, x, w));
                x += w;
            }
        }

        internal RectangleF? Cell(int r, int c)
        {
            var row = rows.FirstOrDefault(x => x.index == r);
            var col = cols.FirstOrDefault(x => x.index == c);
            if (row.size == 0 || col.size == 0) return null;
            return new RectangleF(col.pos, row.pos, col.size, row.size);
        }

        internal RectangleF Span(Area a)
        {
            var rs = rows.Where(x => x.index >= a.R1 && x.index <= a.R2).ToList();
            var cs = cols.Where(x => x.index >= a.C1 && x.index <= a.C2).ToList();
            if (rs.Count == 0 || cs.Count == 0) return RectangleF.Empty;
            return RectangleF.FromLTRB(cs[0].pos, rs[0].pos, cs.Last().pos + cs.Last().size, rs.Last().pos + rs.Last().size);
        }

        internal (int r, int c)? Hit(PointF p)
        {
            var row = rows.FirstOrDefault(x => p.Y >= x.pos && p.Y < x.pos + x.size);
            var col = cols.FirstOrDefault(x => p.X >= x.pos && p.X < x.pos + x.size);
            if (row.size == 0 || col.size == 0) return null;
            return (row.index, col.index);
        }

        /// <summary>A shape's rectangle in device units.</summary>
        internal RectangleF ShapeRect(IWorksheet ws, IShape s) => new RectangleF(
            left + (float)(s.left - ws.WindowInfo.ColumnToPoints(firstCol)) * scale, top + (float)(s.top - ws.WindowInfo.RowToPoints(firstRow)) * scale,
            (float)s.width * scale, (float)s.height * scale);
    }

    internal static class Painter
    {
        static SysColor C(int argb) => SysColor.FromArgb(argb);

        internal static Font FontOf(FontData f, float zoom)
        {
            var style = (f.Bold == true ? FontStyle.Bold : 0) | (f.Italic == true ? FontStyle.Italic : 0) | (f.Strike == true ? FontStyle.Strikeout : 0)
                        | (f.Underline == UnderlineStyle.Single ? FontStyle.Underline : 0);
            float size = (float)Math.Max(1, (f.Size ?? 11) * zoom);
            try { return new Font(f.Name ?? "Calibri", size, style, GraphicsUnit.Point); }
            catch (ArgumentException) { return new Font(FontFamily.GenericSansSerif, size, style, GraphicsUnit.Point); }
        }

        internal static Size ShapeSize(IChart chart)
        {
            var shape = ((IWorksheet)chart.Sheet).Shapes.list.FirstOrDefault(s => s.chart == chart);
            return shape == null ? new Size(480, 320) : new Size((int)(shape.width * 4 / 3), (int)(shape.height * 4 / 3));
        }

        /// <summary>
        /// Cell text always runs horizontally, because the range's Orientation is never read here.
        /// SpreadsheetGear rotates text by that value.
        /// </summary>
        internal static void DrawCells(Graphics g, IWorksheet ws, GridLayout layout, bool gridlines, Func<int, int, bool> dropDown)
        {
            var grid = new Pen(SysColor.FromArgb(218, 220, 221));
            float zoom = layout.scale * 3 / 4;
            var covered = new HashSet<long>();
            foreach (var m in ws.merges)
                for (int r = m.R1; r <= m.R2; r++)
                    for (int c = m.C1; c <= m.C2; c++) if (r != m.R1 || c != m.C1) covered.Add(IWorksheet.Key(r, c));
            foreach (var row in layout.rows)
                foreach (var col in layout.cols)
                {
                    int r = row.index, c = col.index;
                    if (covered.Contains(IWorksheet.Key(r, c))) continue;
                    var rect = ws.MergeAt(r, c) is Area m ? layout.Span(m) : new RectangleF(col.pos, row.pos, col.size, row.size);
                    if (ws.HasFill(r, c)) using (var b = new SolidBrush(C(ws.FillAt(r, c)))) g.FillRectangle(b, rect);
                    if (gridlines) g.DrawRectangle(grid, rect.X, rect.Y, rect.Width, rect.Height);
                    var cell = ws.Cell(r, c, false);
                    if (cell?.Comment != null) g.FillPolygon(Brushes.Red, new[] { new PointF(rect.Right - 5, rect.Top), new PointF(rect.Right, rect.Top), new PointF(rect.Right, rect.Top + 5) });
                    if (dropDown != null && dropDown(r, c)) DrawArrow(g, rect);
                    string text = cell == null ? "" : ws.TextAt(r, c);
                    if (text == "") continue;
                    var f = ws.FontAt(r, c);
                    using (var font = FontOf(f, zoom))
                    using (var brush = new SolidBrush(C(f.Color ?? unchecked((int)0xFF000000))))
                    using (var format = new StringFormat { Trimming = StringTrimming.None })
                    {
                        var h = cell.HAlign ?? HAlign.General;
                        format.Alignment = h == HAlign.Center ? StringAlignment.Center : h == HAlign.Right || h == HAlign.General && ws.ValueAt(r, c) is double ? StringAlignment.Far : StringAlignment.Near;
                        var v = cell.VAlign ?? VAlign.Bottom;
                        format.LineAlignment = v == VAlign.Top ? StringAlignment.Near : v == VAlign.Center ? StringAlignment.Center : StringAlignment.Far;
                        if (!cell.Wrap) format.FormatFlags |= StringFormatFlags.NoWrap;
                        // a General number that does not fit its column shows fewer digits
                        if (ws.ValueAt(r, c) is double d && NumberFormats.TypeOf(ws.FormatAt(r, c)) == NumberFormatType.General)
                            for (int digits = 9; digits > 1 && g.MeasureString(text, font).Width > rect.Width - 2; digits--)
                                text = d.ToString("G" + digits, ws.Workbook.WorkbookSet.Culture);
                        g.DrawString(text, font, brush, RectangleF.Inflate(rect, -2, -1), format);
                    }
                }
        }

        internal static void DrawArrow(Graphics g, RectangleF rect)
        {
            var box = new RectangleF(rect.Right - 14, rect.Top + 1, 13, rect.Height - 2);
            g.FillRectangle(SystemBrushes.Control, box);
            g.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
            float cx = box.X + box.Width / 2, cy = box.Y + box.Height / 2;
            g.FillPolygon(Brushes.Black, new[] { new PointF(cx - 3, cy - 1), new PointF(cx + 3, cy - 1), new PointF(cx, cy + 2) });
        }

        internal static void DrawShapes(Graphics g, IWorksheet ws, GridLayout layout)
        {
            foreach (var s in ws.Shapes.list.Where(x => x.visible))
            {
                var r = layout.ShapeRect(ws, s);
                if (r.Width <= 0 || r.Height <= 0) continue;
                if (s.chart != null) { DrawChart(g, s.chart, r); continue; }
                if (s.image != null) { g.DrawImage(s.image, r); continue; }
                if (s.Fill.Visible) using (var b = new SolidBrush(C(s.Fill.ForeColor.RGB.ToArgb()))) g.FillRectangle(b, r);
                if (s.Line.Visible) using (var p = new Pen(C(s.Line.ForeColor.RGB.ToArgb()))) g.DrawRectangle(p, r.X, r.Y, r.Width, r.Height);
                using (var font = FontOf(s.font, layout.scale * 3 / 4))
                using (var brush = new SolidBrush(C(s.font.Color ?? unchecked((int)0xFF000000))))
                {
                    if (s.IsListBox)
                    {
                        float y = r.Top + 1, h = font.GetHeight(g);
                        for (int i = 0; i < s.items.Count && y + h <= r.Bottom; i++, y += h)
                        {
                            if (i == s.listIndex) g.FillRectangle(SystemBrushes.Highlight, r.Left + 1, y, r.Width - 2, h);
                            g.DrawString(s.items[i], font, i == s.listIndex ? SystemBrushes.HighlightText : brush, r.Left + 2, y);
                        }
                        continue;
                    }
                    var center = s.type == ShapeType.TextBox ? StringAlignment.Near : StringAlignment.Center;
                    using (var format = new StringFormat { Alignment = center, LineAlignment = center })
                        g.DrawString(s.text, font, brush, r, format);
                }
            }
        }

        /// <summary>An XY chart: lines and markers per series, a category axis, primary and secondary value axes, gridlines, titles and legend.</summary>
        internal static void DrawChart(Graphics g, IChart chart, RectangleF r)
        {
            var state = g.Save();
            g.SetClip(r);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (var b = new SolidBrush(C(chart.ChartArea.Format.Fill.ForeColor.RGB.ToArgb()))) g.FillRectangle(b, r);
            using (var font = new Font(FontFamily.GenericSansSerif, 8f))
            {
                var series = chart.SeriesCollection.list.ToList();
                var x = chart.Axes[AxisType.Category, AxisGroup.Primary];
                var y1 = chart.Axes[AxisType.Value, AxisGroup.Primary];
                var y2 = chart.Axes[AxisType.Value, AxisGroup.Secondary];
                bool hasY2 = chart.HasAxis[AxisType.Value, AxisGroup.Secondary];
                float legend = chart.HasLegend && series.Count > 0 ? Math.Min(r.Width / 3, series.Max(s => g.MeasureString(s.Name ?? "", font).Width) + 30) : 0;
                var plot = RectangleF.FromLTRB(r.Left + (y1.HasTitle ? 70 : 55), r.Top + 12, r.Right - legend - (hasY2 ? 55 : 15), r.Bottom - (x.HasTitle ? 45 : 30));
                if (plot.Width < 10 || plot.Height < 10) { g.Restore(state); return; }
                using (var b = new SolidBrush(C(chart.PlotArea.Format.Fill.ForeColor.RGB.ToArgb()))) g.FillRectangle(b, plot);

                var sx = x.Scale();
                float X(double v) => plot.Left + (float)(Fraction(v, sx, x.scaleType) * plot.Width);
                Func<double, float> Y(IAxis axis)
                {
                    var s = axis.Scale();
                    return v => plot.Bottom - (float)(Fraction(v, s, axis.scaleType) * plot.Height);
                }

                using (var gridPen = new Pen(C(x.MajorGridlines.Format.Line.ForeColor.RGB.ToArgb())))
                using (var axisPen = new Pen(C(x.Format.Line.ForeColor.RGB.ToArgb())))
                {
                    foreach (double t in Ticks(sx, x.scaleType))
                    {
                        float px = X(t);
                        if (x.HasMajorGridlines) g.DrawLine(gridPen, px, plot.Top, px, plot.Bottom);
                        string label = Label(t);
                        var size = g.MeasureString(label, font);
                        g.DrawString(label, font, Brushes.Black, px - size.Width / 2, plot.Bottom + 3);
                    }
                    var sy = y1.Scale();
                    var fy = Y(y1);
                    foreach (double t in Ticks(sy, y1.scaleType))
                    {
                        float py = fy(t);
                        if (y1.HasMajorGridlines) g.DrawLine(gridPen, plot.Left, py, plot.Right, py);
                        string label = Label(t);
                        var size = g.MeasureString(label, font);
                        g.DrawString(label, font, Brushes.Black, plot.Left - size.Width - 3, py - size.Height / 2);
                    }
                    g.DrawLine(axisPen, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
                    g.DrawLine(axisPen, plot.Left, plot.Top, plot.Left, plot.Bottom);
                    if (hasY2)
                    {
                        var s2 = y2.Scale();
                        var f2 = Y(y2);
                        g.DrawLine(axisPen, plot.Right, plot.Top, plot.Right, plot.Bottom);
                        foreach (double t in Ticks(s2, y2.scaleType)) g.DrawString(Label(t), font, Brushes.Black, plot.Right + 3, f2(t) - 6);
                    }
                    if (chart.PlotArea.Format.Line.Visible) using (var p = new Pen(C(chart.PlotArea.Format.Line.ForeColor.RGB.ToArgb()))) g.DrawRectangle(p, plot.X, plot.Y, plot.Width, plot.Height);
                }
                if (x.HasTitle && x.AxisTitle.Text != "")
                {
                    var size = g.MeasureString(x.AxisTitle.Text, font);
                    g.DrawString(x.AxisTitle.Text, font, Brushes.Black, plot.Left + (plot.Width - size.Width) / 2, plot.Bottom + 20);
                }
                if (y1.HasTitle && y1.AxisTitle.Text != "")
                {
                    var s = g.Save();
                    g.TranslateTransform(r.Left + 4, plot.Top + plot.Height / 2 + g.MeasureString(y1.AxisTitle.Text, font).Width / 2);
                    g.RotateTransform(-90);
                    g.DrawString(y1.AxisTitle.Text, font, Brushes.Black, 0, 0);
                    g.Restore(s);
                }

                g.SetClip(plot);
                foreach (var s in series)
                {
                    var fy = Y(s.AxisGroup == AxisGroup.Secondary && hasY2 ? y2 : y1);
                    bool logX = x.scaleType == ScaleType.Logarithmic, logY = (s.AxisGroup == AxisGroup.Secondary && hasY2 ? y2 : y1).scaleType == ScaleType.Logarithmic;
                    var points = s.Pairs().Where(p => (!logX || p.x > 0) && (!logY || p.y > 0)).Select(p => new PointF(X(p.x), fy(p.y))).ToArray();
                    var color = C(s.Format.Line.ForeColor.RGB.ToArgb());
                    if (s.Format.Line.Visible && points.Length > 1)
                        using (var pen = new Pen(color, (float)Math.Max(1, s.Format.Line.Weight * 4 / 3)) { DashStyle = Dash(s.Format.Line.DashStyle) })
                            g.DrawLines(pen, points);
                    if (s.MarkerStyle == MarkerStyle.Circle || s.MarkerStyle == MarkerStyle.Square || s.MarkerStyle == MarkerStyle.Dash)
                    {
                        var back = s.MarkerBackgroundColor.ToArgb() == 0 ? color : C(s.MarkerBackgroundColor.ToArgb());
                        var fore = s.MarkerForegroundColor.ToArgb() == 0 ? back : C(s.MarkerForegroundColor.ToArgb());
                        float m = Math.Max(2, s.MarkerSize);
                        using (var fill = new SolidBrush(back))
                        using (var edge = new Pen(fore))
                            foreach (var p in points)
                            {
                                var box = new RectangleF(p.X - m / 2, p.Y - m / 2, m, m);
                                if (s.MarkerStyle == MarkerStyle.Circle) { g.FillEllipse(fill, box); g.DrawEllipse(edge, box); }
                                else if (s.MarkerStyle == MarkerStyle.Square) { g.FillRectangle(fill, box); g.DrawRectangle(edge, box.X, box.Y, box.Width, box.Height); }
                                else g.DrawLine(edge, box.Left, p.Y, box.Right, p.Y);
                            }
                    }
                }
                g.SetClip(r);
                if (legend > 0)
                {
                    float ly = plot.Top;
                    foreach (var s in series)
                    {
                        using (var pen = new Pen(C(s.Format.Line.ForeColor.RGB.ToArgb()), 2) { DashStyle = Dash(s.Format.Line.DashStyle) })
                            g.DrawLine(pen, r.Right - legend + 4, ly + 7, r.Right - legend + 20, ly + 7);
                        g.DrawString(s.Name ?? "", font, Brushes.Black, r.Right - legend + 24, ly);
                        ly += 15;
                    }
                }
            }
            g.Restore(state);
        }

        static double Fraction(double v, (double min, double max, double major) s, ScaleType type) => type == ScaleType.Logarithmic
            ? (Math.Log10(v) - Math.Log10(s.min)) / (Math.Log10(s.max) - Math.Log10(s.min))
            : (v - s.min) / (s.max - s.min);

        static IEnumerable<double> Ticks((double min, double max, double major) s, ScaleType type)
        {
            if (type == ScaleType.Logarithmic)
            {
                for (double t = s.min; t <= s.max * 1.0001; t *= 10) yield return t;
                yield break;
            }
            double start = Math.Ceiling(s.min / s.major - 1e-9) * s.major;
            for (int i = 0; start + i * s.major <= s.max + s.major * 1e-9 && i < 200; i++) yield return start + i * s.major;
        }

        static string Label(double v) => Math.Abs(v) < 1e-12 ? "0" : v.ToString(Math.Abs(v) >= 1e6 || Math.Abs(v) < 1e-3 ? "0.##E+0" : "G6");

        static DashStyle Dash(LineDashStyle d) => d == LineDashStyle.Dash ? DashStyle.Dash : d == LineDashStyle.DashLongDash ? DashStyle.DashDot
            : d == LineDashStyle.SystemDash ? DashStyle.Dash : d == LineDashStyle.SystemDot ? DashStyle.Dot : DashStyle.Solid;
    }
}

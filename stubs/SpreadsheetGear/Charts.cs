// Stand-in for SpreadsheetGear, written for this project: charts of the in-memory model (series
// from ranges or literal arrays, two value axes, linear or log scale, formats kept for drawing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear.Charts
{
    public enum AxisType { Category, Value }
    public enum AxisGroup { Primary, Secondary }
    public enum ScaleType { Linear, Logarithmic }
    // None first: the code compares a series' style with (MarkerStyle)0 to find the curves without markers.
    public enum MarkerStyle { None, Automatic, Circle, Dash, Square }
    /// <summary>
    /// Only one chart type is defined in this stub; SpreadsheetGear's ChartType has many more.
    /// </summary>
    public enum ChartType { XYScatterLinesNoMarkers }
    public enum LegendPosition { Right }
    public enum AxisCrosses { Automatic, Minimum }

    internal delegate Area AreaFix(Area area, out bool alive);

    public class IChart
    {
        readonly object owner;
        internal string kind = "scatterChart";
        internal bool plotVisibleOnly = true;

        internal IChart(object owner)
        {
            this.owner = owner;
            Axes = new IAxes(this);
            HasAxis = new IHasAxis(this);
            SeriesCollection = new ISeriesCollection(this);
        }

        public IAxes Axes { get; }
        public IHasAxis HasAxis { get; }
        public ISeriesCollection SeriesCollection { get; }
        public bool HasLegend { get; set; } = true;
        public bool HasTitle { get; set; }
        public ILegend Legend { get; } = new ILegend();
        public IChartArea ChartArea { get; } = new IChartArea();
        public IPlotArea PlotArea { get; } = new IPlotArea();
        public ChartType ChartType { get; set; }
        public bool PlotVisibleOnly { get => plotVisibleOnly; set => plotVisibleOnly = value; }
        public IPageSetup PageSetup { get; } = new IPageSetup();
        public ISheet Sheet => owner as ISheet ?? ((IShape)owner).ws;
    }

    public class IAxes
    {
        readonly IChart chart;
        readonly Dictionary<(AxisType, AxisGroup), IAxis> axes = new Dictionary<(AxisType, AxisGroup), IAxis>();
        internal IAxes(IChart chart) { this.chart = chart; }
        public IAxis this[AxisType type, AxisGroup group] => axes.TryGetValue((type, group), out var a) ? a : axes[(type, group)] = new IAxis(chart, type, group);
        public IAxis this[AxisType type] => this[type, AxisGroup.Primary];
    }

    /// <summary>Whether an axis is shown: primary axes unless turned off; secondary axes when turned on or when a series uses them.</summary>
    public class IHasAxis
    {
        readonly IChart chart;
        readonly Dictionary<(AxisType, AxisGroup), bool> set = new Dictionary<(AxisType, AxisGroup), bool>();
        internal IHasAxis(IChart chart) { this.chart = chart; }
        public bool this[AxisType type, AxisGroup group]
        {
            get => set.TryGetValue((type, group), out bool on) ? on
                : group == AxisGroup.Primary || type == AxisType.Value && chart.SeriesCollection.list.Any(s => s.AxisGroup == AxisGroup.Secondary);
            set => set[(type, group)] = value;
        }
    }

    public class IAxis
    {
        readonly IChart chart;
        internal readonly AxisType type;
        readonly AxisGroup group;
        double? min, max;
        internal ScaleType scaleType;

        internal IAxis(IChart chart, AxisType type, AxisGroup group)
        {
            this.chart = chart; this.type = type; this.group = group;
            HasMajorGridlines = type == AxisType.Value && group == AxisGroup.Primary;
        }

        public double MinimumScale { get => Scale().min; set => min = value; }
        public double MaximumScale { get => Scale().max; set => max = value; }
        public bool MinimumScaleIsAuto { get => min == null; set => min = value ? null : (double?)MinimumScale; }
        public bool MaximumScaleIsAuto { get => max == null; set => max = value ? null : (double?)MaximumScale; }
        public ScaleType ScaleType { get => scaleType; set => scaleType = value; }
        /// <summary>
        /// In this stub MinorUnit is read-only and derived from the scale; in SpreadsheetGear it
        /// can also be set.
        /// </summary>
        public double MinorUnit => scaleType == ScaleType.Logarithmic ? 10 : Scale().major / 5;
        public bool HasTitle { get; set; }
        public IAxisTitle AxisTitle { get; } = new IAxisTitle();
        public bool HasMajorGridlines { get; set; }
        public bool HasMinorGridlines { get; set; }
        public AxisCrosses Crosses { get; set; }
        public double CrossesAt { get; set; }
        public IChartFormat Format { get; } = new IChartFormat(() => unchecked((int)0xFF868686));
        public IGridlines MajorGridlines { get; } = new IGridlines();
        public ITickLabels TickLabels { get; } = new ITickLabels();

        /// <summary>The scale in use: the set limits, or limits and unit chosen from the data of the series on this axis.</summary>
        internal (double min, double max, double major) Scale()
        {
            var data = chart.SeriesCollection.list.Where(s => type == AxisType.Category || s.AxisGroup == group)
                .SelectMany(s => s.Pairs().Select(p => type == AxisType.Category ? p.x : p.y))
                .Where(v => scaleType == ScaleType.Linear || v > 0).ToList();
            double lo = data.Count > 0 ? data.Min() : scaleType == ScaleType.Logarithmic ? 1 : 0;
            double hi = data.Count > 0 ? data.Max() : scaleType == ScaleType.Logarithmic ? 10 : 1;
            if (scaleType == ScaleType.Logarithmic)
            {
                lo = min > 0 ? min.Value : Math.Pow(10, Math.Floor(Math.Log10(lo)));
                hi = max > lo ? max.Value : Math.Pow(10, Math.Ceiling(Math.Log10(hi)));
                if (hi <= lo) hi = lo * 10;
                return (lo, hi, 10);
            }
            if (min != null) lo = min.Value;
            if (max != null) hi = max.Value;
            if (min == null && lo > 0 && (hi - lo) / hi > 1.0 / 6) lo = 0;
            if (max == null && hi < 0 && (hi - lo) / -lo > 1.0 / 6) hi = 0;
            if (hi <= lo) hi = lo + (lo == 0 ? 1 : Math.Abs(lo) / 10);
            double step = Math.Pow(10, Math.Floor(Math.Log10((hi - lo) / 5)));
            double major = new[] { 1, 2, 5, 10 }.Select(f => f * step).First(u => (hi - lo) / u <= 10);
            if (min == null) lo = Math.Floor(lo / major) * major;
            if (max == null) hi = Math.Ceiling(hi / major) * major;
            return (lo, hi, major);
        }
    }

    public class IAxisTitle { public string Text { get; set; } = ""; }
    public class ITickLabels { internal readonly FontData font = new FontData(); public IFont Font => new IFont(() => font, a => a(font)); }
    public class IGridlines { public IChartFormat Format { get; } = new IChartFormat(() => unchecked((int)0xFFD9D9D9)); }
    public class ILegend { public IChartFormat Format { get; } = new IChartFormat(() => unchecked((int)0xFF000000)); public LegendPosition Position { get; set; } }
    public class IChartArea { public IChartFormat Format { get; } = new IChartFormat(() => unchecked((int)0xFF868686), () => unchecked((int)0xFFFFFFFF)); }
    public class IPlotArea { public IChartFormat Format { get; } = new IChartFormat(() => unchecked((int)0xFF868686), () => unchecked((int)0xFFFFFFFF)); }

    public class ISeriesCollection : IEnumerable
    {
        readonly IChart chart;
        internal readonly List<ISeries> list = new List<ISeries>();
        internal ISeriesCollection(IChart chart) { this.chart = chart; }
        public ISeries this[int index] => list[index];
        public int Count => list.Count;
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();

        public ISeries Add()
        {
            var s = new ISeries(chart) { Name = "Series" + (list.Count + 1) };
            list.Add(s);
            return s;
        }
    }

    public class ISeries
    {
        static readonly int[] Palette = { 0x4472C4, 0xED7D31, 0xA5A5A5, 0xFFC000, 0x5B9BD5, 0x70AD47, 0x264478, 0x9E480E, 0x636363, 0x997300 };
        readonly IChart chart;
        internal readonly SeriesData values, xvalues;
        internal readonly Dictionary<int, IChartFormat> pointFormats = new Dictionary<int, IChartFormat>();

        internal ISeries(IChart chart)
        {
            this.chart = chart;
            values = new SeriesData(chart);
            xvalues = new SeriesData(chart);
            int automatic = Palette[chart.SeriesCollection.list.Count % Palette.Length] | unchecked((int)0xFF000000);   // by its place when added
            Format = new IChartFormat(() => automatic);
        }

        /// <summary>Set to an IRange or a literal such as "={1,2,3}"; read back as "=Sheet!$A$2:$A$99" or the literal.</summary>
        public object Values { get => values; set => values.Set(value); }
        public object XValues { get => xvalues; set => xvalues.Set(value); }
        public string Name { get; set; }
        public AxisGroup AxisGroup { get; set; }
        public MarkerStyle MarkerStyle { get; set; }
        public IChartFormat Format { get; }
        public IPoints Points => new IPoints(this);
        public int MarkerSize { get; set; } = 5;
        public Color MarkerForegroundColor { get; set; }
        public Color MarkerBackgroundColor { get; set; }
        public int Explosion { get; set; }
        public void Delete() => chart.SeriesCollection.list.Remove(this);

        /// <summary>The (x, y) points to draw: numeric pairs; with PlotVisibleOnly, none from hidden rows or columns.</summary>
        internal IEnumerable<(double x, double y)> Pairs()
        {
            var ys = values.Numbers(chart.plotVisibleOnly);
            var xs = xvalues.Empty ? ys.Select((v, i) => (double?)(i + 1)).ToList() : xvalues.Numbers(chart.plotVisibleOnly);
            for (int i = 0; i < Math.Min(xs.Count, ys.Count); i++)
                if (xs[i] is double x && ys[i] is double y && !double.IsNaN(x) && !double.IsNaN(y)) yield return (x, y);
        }
    }

    /// <summary>The data of a series: a range of cells or a literal array.</summary>
    internal class SeriesData
    {
        readonly IChart chart;
        internal IRange range;
        double[] literal;
        internal SeriesData(IChart chart) { this.chart = chart; }
        internal bool Empty => range == null && literal == null;

        internal void Set(object value)
        {
            range = null;
            literal = null;
            if (value is IRange r) range = r;
            else if (value is string s)
            {
                s = s.Trim().TrimStart('=').Trim();
                if (s.StartsWith("{"))
                    literal = s.Trim('{', '}').Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(t => double.Parse(t.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
                else range = chart.Sheet.Workbook.sheets.OfType<IWorksheet>().FirstOrDefault()?.Resolve(s);
            }
            else if (value is IEnumerable e) literal = e.Cast<object>().Select(o => Convert.ToDouble(o, CultureInfo.InvariantCulture)).ToArray();
        }

        internal List<double?> Numbers(bool visibleOnly)
        {
            if (literal != null) return literal.Select(v => (double?)v).ToList();
            var list = new List<double?>();
            if (range == null) return list;
            var ws = range.ws;
            foreach (IRange cell in range)
            {
                if (visibleOnly && (ws.hiddenRows.Contains(cell.Row) || ws.hiddenColumns.Contains(cell.Column))) { list.Add(double.NaN); continue; }
                list.Add(ws.ValueAt(cell.Row, cell.Column) as double?);
            }
            return list;
        }

        internal int Count => literal?.Length ?? (range == null ? 0 : range.RowCount * range.ColumnCount);

        internal void Read(XmlNode node, XmlNamespaceManager ns, IWorksheet sheet)
        {
            if (node == null) return;
            string f = node.SelectSingleNode("c:numRef/c:f|c:strRef/c:f", ns)?.InnerText;
            if (f != null) { range = sheet?.Resolve(f); return; }
            var points = node.SelectNodes("c:numLit/c:pt/c:v", ns).OfType<XmlNode>().Select(n => double.Parse(n.InnerText, CultureInfo.InvariantCulture)).ToArray();
            if (points.Length > 0) literal = points;
        }

        internal void Shift(IWorksheet ws, AreaFix fix)
        {
            if (range == null || range.ws != ws) return;
            var a = fix(range.areas[0], out bool alive);
            range = alive ? new IRange(ws, a) : null;
        }

        public override string ToString()
        {
            if (range != null)
            {
                string name = range.ws.Name;
                if (name.Any(ch => !char.IsLetterOrDigit(ch) && ch != '_')) name = "'" + name.Replace("'", "''") + "'";
                return "=" + name + "!" + range.Address;
            }
            return "={" + string.Join(",", (literal ?? new double[0]).Select(v => v.ToString("R", CultureInfo.InvariantCulture))) + "}";
        }
    }

    public class IPoints
    {
        readonly ISeries series;
        internal IPoints(ISeries series) { this.series = series; }
        public int Count => series.values.Count;
        public IPoint this[int index] => new IPoint(series.pointFormats.TryGetValue(index, out var f) ? f : series.pointFormats[index] = new IChartFormat(() => series.Format.Fill.ForeColor.RGB.ToArgb()));
    }

    public class IPoint
    {
        internal IPoint(IChartFormat format) { Format = format; }
        public IChartFormat Format { get; }
    }

    public class IChartFormat
    {
        internal IChartFormat(Func<int> automatic, Func<int> automaticFill = null) { Line = new ILineFormat(automatic); Fill = new IFillFormat(automaticFill ?? automatic); }
        public ILineFormat Line { get; }
        public IFillFormat Fill { get; }
    }

    public class ILineFormat
    {
        internal ILineFormat(Func<int> automatic) { ForeColor = new IColorFormat(automatic); }
        public IColorFormat ForeColor { get; }
        public bool Visible { get; set; } = true;
        public double Weight { get; set; } = 2.25;
        public LineDashStyle DashStyle { get; set; }
        public double Transparency { get; set; }
    }

    public class IFillFormat
    {
        internal IFillFormat(Func<int> automatic) { ForeColor = new IColorFormat(automatic); }
        public IColorFormat ForeColor { get; }
        public double Transparency { get; set; }
        public bool Visible { get; set; } = true;
    }

    /// <summary>A colour that follows an automatic colour until one is set.</summary>
    public class IColorFormat
    {
        readonly Func<int> automatic;
        int? argb;
        internal IColorFormat(Func<int> automatic) { this.automatic = automatic; }
        public Color RGB { get => Color.FromArgb(argb ?? automatic()); set => argb = value.ToArgb(); }
    }
}

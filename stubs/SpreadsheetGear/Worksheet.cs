// Stand-in for SpreadsheetGear, written for this project: a worksheet of the in-memory model
// (cells, rows and columns, merges, names of sheet scope, shapes, row/column insert and delete).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SpreadsheetGear
{
    public class IWorksheet : ISheet
    {
        internal const int MaxRow = 1048575, MaxCol = 16383;
        internal const double DefaultRowHeight = 15, DefaultColumnWidth = 8.43;

        internal readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        internal readonly Dictionary<int, double> rowHeights = new Dictionary<int, double>(), columnWidths = new Dictionary<int, double>();
        internal readonly HashSet<int> hiddenRows = new HashSet<int>(), hiddenColumns = new HashSet<int>();
        internal readonly List<Area> merges = new List<Area>();
        internal readonly Dictionary<string, IName> names = new Dictionary<string, IName>(StringComparer.OrdinalIgnoreCase);
        internal Area[] selection = { new Area(0, 0, 0, 0) };
        internal int activeRow, activeColumn;

        internal IWorksheet(IWorkbook book, string name) : base(book, name)
        {
            Shapes = new Shapes.IShapes(this);
            WindowInfo = new IWorksheetWindowInfo(this);
        }

        public IRange Range => new IRange(this, new Area(0, 0, MaxRow, MaxCol));
        public IRange Cells => Range;
        public Shapes.IShapes Shapes { get; }
        public IWorksheetWindowInfo WindowInfo { get; }
        public IPageSetup PageSetup { get; } = new IPageSetup();
        public bool DisplayAutomaticPageBreaks { get; set; }

        public IRange UsedRange
        {
            get
            {
                if (cells.Count == 0) return new IRange(this, new Area(0, 0, 0, 0));
                int r1 = int.MaxValue, c1 = int.MaxValue, r2 = 0, c2 = 0;
                foreach (long k in cells.Keys)
                {
                    int r = Row(k), c = Col(k);
                    r1 = Math.Min(r1, r); r2 = Math.Max(r2, r); c1 = Math.Min(c1, c); c2 = Math.Max(c2, c);
                }
                return new IRange(this, new Area(r1, c1, r2, c2));
            }
        }

        internal static long Key(int r, int c) => (long)r << 14 | (uint)c;
        internal static int Row(long key) => (int)(key >> 14);
        internal static int Col(long key) => (int)(key & 0x3FFF);

        internal Cell Cell(int r, int c, bool create)
        {
            if (r < 0 || c < 0 || r > MaxRow || c > MaxCol) throw new ArgumentOutOfRangeException(nameof(r), "The cell lies outside the worksheet.");
            if (cells.TryGetValue(Key(r, c), out var cell) || !create) return cell;
            return cells[Key(r, c)] = new Cell();
        }

        internal object ValueAt(int r, int c)
        {
            var cell = Cell(r, c, false);
            if (cell == null) return null;
            if (cell.Formula != null && Workbook.dirty) Calc.Run(Workbook);
            return cell.Value;
        }

        internal string TextAt(int r, int c)
        {
            object v = ValueAt(r, c);
            return v == null ? "" : NumberFormats.Text(v, FormatAt(r, c), Workbook.WorkbookSet.Culture);
        }

        internal IStyle StyleAt(Cell cell) => cell?.Style ?? Workbook.Styles.Normal;
        internal string FormatAt(int r, int c) { var cell = Cell(r, c, false); return cell?.Format ?? StyleAt(cell).format; }
        internal FontData FontAt(int r, int c) { var cell = Cell(r, c, false); var f = StyleAt(cell).font; return cell?.Font?.Over(f) ?? f; }
        internal int FillAt(int r, int c) { var cell = Cell(r, c, false); return cell?.Fill ?? StyleAt(cell).fill ?? Colors.White.ToArgb(); }
        internal bool HasFill(int r, int c) { var cell = Cell(r, c, false); return (cell?.Fill ?? StyleAt(cell).fill) != null; }
        internal bool LockedAt(int r, int c) { var cell = Cell(r, c, false); return cell?.Locked ?? StyleAt(cell).locked; }

        internal double RowPoints(int r) => hiddenRows.Contains(r) ? 0 : rowHeights.TryGetValue(r, out var h) ? h : DefaultRowHeight;
        internal double ColumnPoints(int c) => hiddenColumns.Contains(c) ? 0 : (columnWidths.TryGetValue(c, out var w) ? w : DefaultColumnWidth) * 5.25 + 3.75;

        internal Area? MergeAt(int r, int c)
        {
            foreach (var m in merges) if (m.Contains(r, c)) return m;
            return null;
        }

        internal IName FindName(string name) => names.TryGetValue(name, out var n) ? n : Workbook.FindName(name);

        internal void Repaint() => Workbook.WorkbookSet.view?.Changed(false);

        /// <summary>An A1 address (optionally <c>Sheet!</c>, several areas joined by commas) or a defined name; null when neither.</summary>
        internal IRange Resolve(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            text = text.Trim().TrimStart('=');
            var name = FindName(text);
            if (name != null) return name.Range;
            IWorksheet sheet = this;
            var list = new List<Area>();
            foreach (string part in text.Split(','))
            {
                string p = part.Trim();
                int bang = p.LastIndexOf('!');
                if (bang >= 0)
                {
                    sheet = Workbook.Worksheets[p.Substring(0, bang).Trim('\'')];
                    p = p.Substring(bang + 1);
                    if (sheet == null) return null;
                    var n = sheet.names.TryGetValue(p, out var sn) ? sn : null;
                    if (n != null) { list.AddRange(n.areas); continue; }
                }
                if (!Area.TryParse(p, out var a)) return null;
                list.Add(a);
            }
            return new IRange(sheet, list.ToArray());
        }

        /// <summary>Inserts (n &gt; 0) or deletes (n &lt; 0) whole rows or columns at 'at', moving what lies beyond.</summary>
        internal void Shift(bool rows, int at, int n)
        {
            int last = at - n - 1;
            var moved = new Dictionary<long, Cell>();
            foreach (var kv in cells)
            {
                int r = Row(kv.Key), c = Col(kv.Key), p = rows ? r : c;
                if (n < 0 && p >= at && p <= last) continue;
                if (p >= at) p += n;
                if (p < 0 || p > (rows ? MaxRow : MaxCol)) continue;
                moved[rows ? Key(p, c) : Key(r, p)] = kv.Value;
            }
            cells.Clear();
            foreach (var kv in moved)
            {
                cells[kv.Key] = kv.Value;
                if (kv.Value.Formula != null) kv.Value.Formula = ShiftFormula(kv.Value.Formula, rows, at, n);
            }

            ShiftSet(rows ? hiddenRows : hiddenColumns, at, n);
            ShiftMap(rows ? rowHeights : columnWidths, at, n);

            Area Fix(Area a, out bool alive)
            {
                int a1 = rows ? a.R1 : a.C1, a2 = rows ? a.R2 : a.C2;
                bool whole = rows ? a.WholeColumns : (a.C1 == 0 && a.C2 == MaxCol);
                alive = whole || Area.Move(ref a1, ref a2, at, n);
                if (whole) return a;
                return rows ? new Area(a1, a.C1, a2, a.C2) : new Area(a.R1, a1, a.R2, a2);
            }

            for (int i = merges.Count - 1; i >= 0; i--)
            {
                var m = Fix(merges[i], out bool alive);
                if (alive) merges[i] = m; else merges.RemoveAt(i);
            }
            foreach (var dict in new[] { names, Workbook.names })
                foreach (var key in dict.Keys.ToList())
                {
                    var name = dict[key];
                    if (name.sheet != this) continue;
                    var areas = name.areas.Select(a => Fix(a, out bool alive) is var f && alive ? (Area?)f : null).Where(a => a != null).Select(a => a.Value).ToArray();
                    if (areas.Length == 0) dict.Remove(key); else name.areas = areas;
                }
            foreach (var sheet in Workbook.sheets)
                foreach (var chart in sheet is IChartSheet cs ? new[] { cs.Chart } : ((IWorksheet)sheet).Shapes.list.Where(s => s.Chart != null).Select(s => s.Chart))
                    foreach (Charts.ISeries s in chart.SeriesCollection)
                    {
                        s.values.Shift(this, Fix);
                        s.xvalues.Shift(this, Fix);
                    }

            // shapes keep their place relative to the rows or columns they stand on
            double edge = rows ? WindowInfo.RowToPoints(at) : WindowInfo.ColumnToPoints(at);
            double size = Math.Abs(n) * (rows ? DefaultRowHeight : DefaultColumnWidth * 5.25 + 3.75);
            foreach (var shape in Shapes.list)
            {
                double pos = rows ? shape.top : shape.left;
                if (pos >= edge) pos = n > 0 ? pos + size : Math.Max(edge, pos - size);
                if (rows) shape.top = pos; else shape.left = pos;
            }
            Workbook.dirty = true;
            Repaint();
        }

        static void ShiftSet(HashSet<int> set, int at, int n)
        {
            var list = set.ToList();
            set.Clear();
            foreach (int p in list)
                if (p < at) set.Add(p);
                else if (n > 0 || p >= at - n) set.Add(p + n);
        }

        static void ShiftMap(Dictionary<int, double> map, int at, int n)
        {
            var list = map.ToList();
            map.Clear();
            foreach (var kv in list)
                if (kv.Key < at) map[kv.Key] = kv.Value;
                else if (n > 0 || kv.Key >= at - n) map[kv.Key + n] = kv.Value;
        }

        /// <summary>
        /// Matches only unqualified references, so a reference written as Sheet!A1, and references
        /// to this sheet from formulas on other sheets, are left as they were; SpreadsheetGear,
        /// like Excel, adjusts those too.
        /// </summary>
        static readonly Regex Reference = new Regex(@"(?<![A-Za-z0-9_.!'""])(\$?)([A-Z]{1,3})(\$?)(\d+)(?![\d(A-Za-z_!])");

        /// <summary>Moves the plain A1 references of a formula on this sheet across the inserted or deleted rows or columns.</summary>
        static string ShiftFormula(string formula, bool rows, int at, int n)
        {
            return Reference.Replace(formula, m =>
            {
                int row = int.Parse(m.Groups[4].Value) - 1;
                int col = 0;
                foreach (char ch in m.Groups[2].Value) col = col * 26 + ch - 'A' + 1;
                col--;
                int p = rows ? row : col;
                // A reference into deleted rows or columns is clamped to the first one after the
                // gap, whereas SpreadsheetGear, like Excel, turns it into #REF!. For example,
                // deleting rows 3 to 5 (at 2, n -3) makes A4 read A3 and A7 read A4.
                if (p >= at) p = n > 0 ? p + n : Math.Max(at, p + n);
                if (rows) row = p; else col = p;
                return m.Groups[1].Value + Area.ColName(col) + m.Groups[3].Value + (row + 1);
            });
        }
    }
}

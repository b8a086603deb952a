// Stand-in for SpreadsheetGear, written for this project: ranges of cells and what hangs on them
// (values, formulas, formats, fonts, fills, locks, validation, comments, names).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SpreadsheetGear
{
    /// <summary>One or more rectangular areas of a worksheet. Indexes are 0-based and relative to the top-left cell.</summary>
    public class IRange : IEnumerable
    {
        internal readonly IWorksheet ws;
        internal readonly Area[] areas;
        bool byColumns;

        internal IRange(IWorksheet ws, params Area[] areas) { this.ws = ws; this.areas = areas; }

        Area A => areas[0];
        IRange At(int r1, int c1, int r2, int c2) => new IRange(ws, new Area(A.R1 + r1, A.C1 + c1, A.R1 + r2, A.C1 + c2));
        Cell TopLeft(bool create) => ws.Cell(A.R1, A.C1, create);

        // addressing
        public IRange this[int row, int column] => At(row, column, row, column);
        public IRange this[int row1, int column1, int row2, int column2] => At(row1, column1, row2, column2);
        public IRange this[string address] => ws.Resolve(address);
        public IRange Offset(int rows, int columns) => new IRange(ws, areas.Select(a => new Area(a.R1 + rows, a.C1 + columns, a.R2 + rows, a.C2 + columns)).ToArray());
        public IRange Cells => this;
        public IRange Range => this;
        public IRange Columns => new IRange(ws, areas) { byColumns = true };
        public IRange EntireRow => new IRange(ws, areas.Select(a => new Area(a.R1, 0, a.R2, IWorksheet.MaxCol)).ToArray());
        public IRange EntireColumn => new IRange(ws, areas.Select(a => new Area(0, a.C1, IWorksheet.MaxRow, a.C2)).ToArray());
        public IAreas Areas => new IAreas(this);
        public int AreaCount => areas.Length;
        public int Row => A.R1;
        public int Column => A.C1;
        public int RowCount => A.Rows;
        public int ColumnCount => A.Cols;
        public IWorksheet Worksheet => ws;
        public IWorkbookSet WorkbookSet => ws.Workbook.WorkbookSet;
        public string Address => string.Join(",", areas.Select(a => a.ToA1()));

        public string GetAddress(bool rowAbsolute, bool columnAbsolute, ReferenceStyle style, bool external, IRange relativeTo)
        {
            string prefix = external ? "'" + ws.Name + "'!" : "";
            if (style == ReferenceStyle.A1) return prefix + string.Join(",", areas.Select(a => a.ToA1(rowAbsolute, columnAbsolute)));
            int br = relativeTo?.Row ?? 0, bc = relativeTo?.Column ?? 0;
            string part(char k, int p, int b, bool abs) => abs ? k.ToString() + (p + 1) : p == b ? k.ToString() : k + "[" + (p - b) + "]";
            string one(int r, int c) => part('R', r, br, rowAbsolute) + part('C', c, bc, columnAbsolute);
            return prefix + string.Join(",", areas.Select(a => a.Size == 1 ? one(a.R1, a.C1) : one(a.R1, a.C1) + ":" + one(a.R2, a.C2)));
        }

        public IRange Intersect(IRange other)
        {
            if (other == null || other.ws != ws) return null;
            var list = new List<Area>();
            foreach (var a in areas)
                foreach (var b in other.areas)
                    if (a.Intersect(b) is Area x) list.Add(x);
            return list.Count == 0 ? null : new IRange(ws, list.ToArray());
        }

        /// <summary>Like Ctrl+Down: the last filled cell of the block below, or the next filled cell after a gap.</summary>
        public IRange EndDown
        {
            get
            {
                int r = A.R1, c = A.C1;
                int lastRow = ws.cells.Keys.Where(k => IWorksheet.Col(k) == c).Select(IWorksheet.Row).DefaultIfEmpty(0).Max();
                bool filled(int row) => !Empty(ws.ValueAt(row, c));
                if (filled(r) && r < IWorksheet.MaxRow && filled(r + 1))
                    while (r < IWorksheet.MaxRow && filled(r + 1)) r++;
                else
                {
                    r++;
                    while (r <= lastRow && !filled(r)) r++;
                    if (r > lastRow) r = IWorksheet.MaxRow;
                }
                return new IRange(ws, new Area(r, c, r, c));
            }
        }

        public IRange MergeArea => ws.MergeAt(A.R1, A.C1) is Area m ? new IRange(ws, m) : this[0, 0];
        public bool MergeCells => ws.MergeAt(A.R1, A.C1) != null;

        // data
        public object Value
        {
            get
            {
                if (A.Size == 1) return ws.ValueAt(A.R1, A.C1);
                var a = new object[A.Rows, A.Cols];
                for (int r = 0; r < A.Rows; r++)
                    for (int c = 0; c < A.Cols; c++) a[r, c] = ws.ValueAt(A.R1 + r, A.C1 + c);
                return a;
            }
            set
            {
                if (value is object[,] array)
                {
                    for (int r = 0; r < array.GetLength(0); r++)
                        for (int c = 0; c < array.GetLength(1); c++) Write(ws.Cell(A.R1 + r, A.C1 + c, true), array[r, c]);
                }
                else foreach (var cell in Each(true)) Write(cell, value);
                ws.Workbook.dirty = true;
                ws.Repaint();
            }
        }

        static void Write(Cell cell, object value)
        {
            cell.Formula = null;
            cell.Value = Normalize(value);
        }

        internal static object Normalize(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b;
                case double d: return d;
                case DateTime t: return t.ToOADate();
                case TimeSpan span: return span.TotalDays;
                case char ch: return ch.ToString();
                case Enum e: return e.ToString();
                case IConvertible c: return c.ToDouble(CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        internal static bool Empty(object v) => v == null || v is string s && s == "";

        public string Text => ws.TextAt(A.R1, A.C1);

        public string NumberFormat
        {
            get => ws.FormatAt(A.R1, A.C1);
            set { foreach (var cell in Each(true)) cell.Format = value; ws.Repaint(); }
        }

        public NumberFormatType NumberFormatType => NumberFormats.TypeOf(NumberFormat);

        public string Formula
        {
            get { var cell = TopLeft(false); return cell?.Formula != null ? "=" + cell.Formula : NumberFormats.Text(cell?.Value, "General", CultureInfo.InvariantCulture); }
            set
            {
                foreach (var cell in Each(true))
                {
                    if (value != null && value.Length > 1 && value[0] == '=') { cell.Formula = value.Substring(1); cell.Value = null; }
                    else Write(cell, NumberFormats.ParseEntry(value, ws.Workbook.WorkbookSet.Culture));
                }
                ws.Workbook.dirty = true;
                ws.Repaint();
            }
        }

        public void Clear()
        {
            foreach (var k in Keys().ToList()) ws.cells.Remove(k);
            ws.Workbook.dirty = true;
            ws.Repaint();
        }

        public void ClearContents()
        {
            foreach (var cell in Each(false)) { cell.Value = null; cell.Formula = null; }
            ws.Workbook.dirty = true;
            ws.Repaint();
        }

        /// <summary>Copies values, formulas, formats and validation of the first area to the destination's top-left.</summary>
        public void Copy(IRange destination)
        {
            int dr = destination.Row - A.R1, dc = destination.Column - A.C1;
            var source = new IRange(ws, A).Keys().Select(k => (r: IWorksheet.Row(k), c: IWorksheet.Col(k), cell: ws.cells[k].Copy())).ToList();
            destination.ws.cells.Keys.Where(k => new Area(A.R1 + dr, A.C1 + dc, A.R2 + dr, A.C2 + dc).Contains(IWorksheet.Row(k), IWorksheet.Col(k)))
                .ToList().ForEach(k => destination.ws.cells.Remove(k));
            foreach (var s in source) destination.ws.cells[IWorksheet.Key(s.r + dr, s.c + dc)] = s.cell;
            destination.ws.Workbook.dirty = true;
            destination.ws.Repaint();
        }

        public void Insert() => Shift(+1);
        public void Delete() => Shift(-1);

        void Shift(int sign)
        {
            bool columns = A.WholeColumns;
            ws.Shift(!columns, columns ? A.C1 : A.R1, sign * (columns ? A.Cols : A.Rows));
        }

        public bool Hidden
        {
            get => A.WholeColumns ? ws.hiddenColumns.Contains(A.C1) : ws.hiddenRows.Contains(A.R1);
            set
            {
                var set = A.WholeColumns ? ws.hiddenColumns : ws.hiddenRows;
                int from = A.WholeColumns ? A.C1 : A.R1, to = A.WholeColumns ? A.C2 : A.R2;
                for (int p = from; p <= to; p++) if (value) set.Add(p); else set.Remove(p);
                ws.Repaint();
            }
        }

        public void Select()
        {
            ws.selection = areas;
            if (!areas.Any(a => a.Contains(ws.activeRow, ws.activeColumn))) { ws.activeRow = A.R1; ws.activeColumn = A.C1; }
            ws.Repaint();
            ws.Workbook.WorkbookSet.view?.SelectionMoved(ws);
        }

        public void Activate()
        {
            if (!ws.selection.Any(a => a.Contains(A.R1, A.C1))) ws.selection = new[] { new Area(A.R1, A.C1, A.R1, A.C1) };
            ws.activeRow = A.R1;
            ws.activeColumn = A.C1;
            ws.Repaint();
            ws.Workbook.WorkbookSet.view?.SelectionMoved(ws);
        }

        // state
        public bool Locked
        {
            get => ws.LockedAt(A.R1, A.C1);
            set { foreach (var cell in Each(true)) cell.Locked = value; }
        }

        public IStyle Style
        {
            get => ws.StyleAt(TopLeft(false));
            set
            {
                foreach (var cell in Each(true))
                {
                    cell.Style = value;
                    cell.Font = null; cell.Fill = null; cell.Locked = null;
                    if (value.includeNumber) cell.Format = null;
                }
                ws.Repaint();
            }
        }

        public IInterior Interior => new IInterior(() => ws.FillAt(A.R1, A.C1), c => { foreach (var cell in Each(true)) cell.Fill = c; ws.Repaint(); });

        public IFont Font => new IFont(() => ws.FontAt(A.R1, A.C1), set =>
        {
            foreach (var cell in Each(true)) set(cell.Font ?? (cell.Font = new FontData()));
            ws.Repaint();
        });

        public bool HasValidation => TopLeft(false)?.Validation != null;
        public IValidation Validation => new IValidation(this);

        public IComment AddComment(string text)
        {
            var comment = new IComment(text);
            TopLeft(true).Comment = comment;
            return comment;
        }

        public IComment Comment => TopLeft(false)?.Comment;
        public void ClearComments() { foreach (var cell in Each(false)) cell.Comment = null; }

        public IName Name => ws.names.Values.Concat(ws.Workbook.names.Values).FirstOrDefault(n => n.sheet == ws && n.areas.SequenceEqual(areas));

        // layout
        public double RowHeight
        {
            get => ws.rowHeights.TryGetValue(A.R1, out var h) ? h : IWorksheet.DefaultRowHeight;
            // Only the first 100000 rows of the range get the height. SpreadsheetGear sets every
            // row of the range.
            set { for (int r = A.R1; r <= A.R2 && r - A.R1 < 100000; r++) ws.rowHeights[r] = value; ws.Repaint(); }
        }

        public double ColumnWidth
        {
            get => ws.columnWidths.TryGetValue(A.C1, out var w) ? w : IWorksheet.DefaultColumnWidth;
            set { for (int c = A.C1; c <= A.C2; c++) ws.columnWidths[c] = value; ws.Repaint(); }
        }

        public bool WrapText
        {
            get => TopLeft(false)?.Wrap ?? false;
            set { foreach (var cell in Each(true)) cell.Wrap = value; }
        }

        public HAlign HorizontalAlignment
        {
            get => TopLeft(false)?.HAlign ?? HAlign.General;
            set { foreach (var cell in Each(true)) cell.HAlign = value; ws.Repaint(); }
        }

        public VAlign VerticalAlignment
        {
            get => TopLeft(false)?.VAlign ?? VAlign.Bottom;
            set { foreach (var cell in Each(true)) cell.VAlign = value; ws.Repaint(); }
        }

        /// <summary>
        /// The value is only stored, and drawing never reads it. SpreadsheetGear rotates the cell
        /// text by it.
        /// </summary>
        public int Orientation { get; set; }

        /// <summary>
        /// The width comes from the character count of the longest text, not from measured font
        /// widths as in SpreadsheetGear. For example, 10 characters give 10 * 1.1 + 1 = 12.
        /// </summary>
        public void AutoFit()
        {
            for (int c = A.C1; c <= A.C2; c++)
            {
                int longest = ws.cells.Keys.Where(k => IWorksheet.Col(k) == c).Select(k => ws.TextAt(IWorksheet.Row(k), c).Length).DefaultIfEmpty(0).Max();
                if (longest > 0) ws.columnWidths[c] = Math.Max(2, longest * 1.1 + 1);
            }
            ws.Repaint();
        }

        // cells of all areas; over very large areas only the stored ones
        IEnumerable<long> Keys() => areas.SelectMany(a => a.Size > 100000
            ? ws.cells.Keys.Where(k => a.Contains(IWorksheet.Row(k), IWorksheet.Col(k)))
            : Enumerable.Range(a.R1, a.Rows).SelectMany(r => Enumerable.Range(a.C1, a.Cols).Select(c => IWorksheet.Key(r, c)))
                .Where(ws.cells.ContainsKey));

        internal IEnumerable<Cell> Each(bool create)
        {
            foreach (var a in areas)
            {
                // Over areas of more than 100000 cells only stored cells are visited, even when
                // create is true. A write there therefore leaves empty cells untouched, while
                // SpreadsheetGear writes every cell of the range.
                if (a.Size > 100000)
                {
                    foreach (var k in ws.cells.Keys.Where(k => a.Contains(IWorksheet.Row(k), IWorksheet.Col(k))).ToList()) yield return ws.cells[k];
                    continue;
                }
                for (int r = a.R1; r <= a.R2; r++)
                    for (int c = a.C1; c <= a.C2; c++)
                    {
                        var cell = ws.Cell(r, c, create);
                        if (cell != null) yield return cell;
                    }
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var a in areas)
                if (byColumns) for (int c = a.C1; c <= a.C2; c++) yield return new IRange(ws, new Area(a.R1, c, a.R2, c));
                else
                    for (int r = a.R1; r <= a.R2; r++)
                        for (int c = a.C1; c <= a.C2; c++) yield return new IRange(ws, new Area(r, c, r, c));
        }

        public override bool Equals(object o) => o is IRange r && r.ws == ws && r.areas.SequenceEqual(areas);
        public override int GetHashCode() => ws.GetHashCode() ^ A.GetHashCode();
        public override string ToString() => Address;
    }

    public class IAreas : IEnumerable
    {
        readonly IRange range;
        internal IAreas(IRange range) { this.range = range; }
        public IRange this[int index] => new IRange(range.ws, range.areas[index]);
        public int Count => range.areas.Length;
        public IEnumerator GetEnumerator() => range.areas.Select(a => new IRange(range.ws, a)).GetEnumerator();
    }

    /// <summary>A font seen through a range (read from the top-left cell, written to all), a style, a shape or a chart part.</summary>
    public class IFont
    {
        readonly Func<FontData> read;
        readonly Action<Action<FontData>> write;
        internal IFont(Func<FontData> read, Action<Action<FontData>> write) { this.read = read; this.write = write; }

        public string Name { get => read().Name ?? "Calibri"; set => write(f => f.Name = value); }
        public double Size { get => read().Size ?? 11; set => write(f => f.Size = value); }
        public bool Bold { get => read().Bold ?? false; set => write(f => f.Bold = value); }
        public bool Italic { get => read().Italic ?? false; set => write(f => f.Italic = value); }
        public bool Strikethrough { get => read().Strike ?? false; set => write(f => f.Strike = value); }
        public UnderlineStyle Underline { get => read().Underline ?? UnderlineStyle.None; set => write(f => f.Underline = value); }
        public Color Color { get => Color.FromArgb(read().Color ?? unchecked((int)0xFF000000)); set => write(f => f.Color = value.ToArgb()); }
    }

    public class IInterior
    {
        readonly Func<int> read;
        readonly Action<int> write;
        internal IInterior(Func<int> read, Action<int> write) { this.read = read; this.write = write; }
        public Color Color { get => Color.FromArgb(read()); set => write(value.ToArgb()); }
    }

    public class IComment
    {
        internal IComment(string text)
        {
            Shape = new Shapes.IShape(null, Shapes.ShapeType.Comment) { width = 108, height = 60 };
            Shape.TextFrame.Characters.Text = text;
        }
        public Shapes.IShape Shape { get; }
    }

    internal class Validation
    {
        internal ValidationType Type;
        internal ValidationAlertStyle AlertStyle;
        internal ValidationOperator Operator;
        internal string Formula1, Formula2, InputMessage, InputTitle, ErrorMessage, ErrorTitle;
        internal bool ShowError = true, IgnoreBlank = true;

        /// <summary>The items of a list rule: an inline list, an address or name, or <c>OFFSET(base,rows,cols,height,width)</c>.</summary>
        internal List<string> Items(IWorksheet ws)
        {
            string sep = ws.Workbook.WorkbookSet.Culture.TextInfo.ListSeparator;
            string f = Formula1 ?? "";
            if (!f.StartsWith("=")) return f.Split(sep.ToCharArray()).Select(s => s.Trim()).ToList();
            f = f.Substring(1).Trim();
            IRange range;
            if (f.StartsWith("OFFSET(", StringComparison.OrdinalIgnoreCase) && f.EndsWith(")"))
            {
                var args = f.Substring(7, f.Length - 8).Split(new[] { sep, ",", ";" }, StringSplitOptions.None).Select(s => s.Trim()).ToArray();
                var b = ws.Resolve(args[0]);
                if (b == null || args.Length < 3) return new List<string>();
                int rows = args.Length > 3 ? int.Parse(args[3]) : b.RowCount, cols = args.Length > 4 ? int.Parse(args[4]) : b.ColumnCount;
                range = b.Offset(int.Parse(args[1]), int.Parse(args[2]))[0, 0, Math.Max(rows, 1) - 1, Math.Max(cols, 1) - 1];
            }
            else range = ws.Resolve(f);
            return range == null ? new List<string>() : range.Cast<IRange>().Select(c => c.Text).Where(t => t != "").ToList();
        }

        internal bool Accepts(IWorksheet ws, object value, string text)
        {
            if (IRange.Empty(value)) return IgnoreBlank;
            if (Type == ValidationType.List) return Items(ws).Any(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase));
            if (!(value is double d)) return false;
            double a = Number(Formula1, ws), b = Number(Formula2, ws);
            switch (Operator)
            {
                case ValidationOperator.Greater: return d > a;
                case ValidationOperator.GreaterEqual: return d >= a;
                case ValidationOperator.Less: return d < a;
                case ValidationOperator.LessEqual: return d <= a;
                // Every other operator, including Equal, NotEqual and NotBetween, is checked as
                // Between here. Excel and SpreadsheetGear give each of those its own test.
                default: return d >= a && d <= b;
            }
        }

        static double Number(string f, IWorksheet ws)
        {
            f = (f ?? "").TrimStart('=');
            if (double.TryParse(f, NumberStyles.Float, ws.Workbook.WorkbookSet.Culture, out var d) || double.TryParse(f, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            return ws.Resolve(f)?.Value is double v ? v : 0;
        }
    }

    /// <summary>The validation rule of a range: read from the top-left cell, written to every cell.</summary>
    public class IValidation
    {
        readonly IRange range;
        internal IValidation(IRange range) { this.range = range; }
        Validation V => range.ws.Cell(range.Row, range.Column, false)?.Validation;
        void Set(Action<Validation> a) { foreach (var v in range.Each(false).Select(c => c.Validation).Where(v => v != null).Distinct().ToList()) a(v); }

        public void Add(ValidationType type, ValidationAlertStyle alertStyle, ValidationOperator op, string formula1, string formula2)
        {
            var v = new Validation { Type = type, AlertStyle = alertStyle, Operator = op, Formula1 = formula1, Formula2 = formula2 };
            foreach (var cell in range.Each(true)) cell.Validation = v;
        }

        public void Delete() { foreach (var cell in range.Each(false)) cell.Validation = null; }

        public ValidationType Type => V?.Type ?? ValidationType.Decimal;
        public ValidationOperator Operator => V?.Operator ?? ValidationOperator.Between;
        public string Formula1 => V?.Formula1;
        public string Formula2 => V?.Formula2;
        public bool Value => V == null || V.Accepts(range.ws, range.ws.ValueAt(range.Row, range.Column), range.Text);
        public bool ShowError { get => V?.ShowError ?? true; set => Set(v => v.ShowError = value); }
        public bool IgnoreBlank { get => V?.IgnoreBlank ?? true; set => Set(v => v.IgnoreBlank = value); }
        public string InputMessage { get => V?.InputMessage; set => Set(v => v.InputMessage = value); }
        public string InputTitle { get => V?.InputTitle; set => Set(v => v.InputTitle = value); }
        public string ErrorMessage { get => V?.ErrorMessage; set => Set(v => v.ErrorMessage = value); }
        public string ErrorTitle { get => V?.ErrorTitle; set => Set(v => v.ErrorTitle = value); }
    }
}

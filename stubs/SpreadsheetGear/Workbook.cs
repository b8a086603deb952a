// Stand-in for SpreadsheetGear, written for this project: the in-memory workbook model
// (workbook sets, workbooks, sheets, styles, names, window info). Only what the program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SpreadsheetGear
{
    public enum SheetVisibility { Visible, Hidden, VeryHidden }
    public enum HAlign { General, Left, Center, Right }
    public enum VAlign { Top, Center, Bottom }
    public enum UnderlineStyle { None, Single }
    public enum ValidationType { Decimal, List }
    public enum ValidationOperator { Between, Greater, GreaterEqual, Less, LessEqual }
    public enum ValidationAlertStyle { Stop }
    public enum NumberFormatType { General, Number, Date, Time }
    public enum ReferenceStyle { A1, R1C1 }
    public enum PasteType { Formulas, Values }
    public enum PasteOperation { None }
    public enum PageOrientation { Portrait }
    public enum PaperSize { A4 }
    public enum FileFormat { Excel8, OpenXMLWorkbookMacroEnabled }

    public struct Color
    {
        readonly int argb;
        Color(int argb) { this.argb = argb; }
        public static Color FromArgb(int r, int g, int b) => new Color(unchecked((int)0xFF000000) | (r & 255) << 16 | (g & 255) << 8 | (b & 255));
        internal static Color FromArgb(int argb) => new Color(argb);
        public int ToArgb() => argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public override bool Equals(object o) => o is Color c && c.argb == argb;
        public override int GetHashCode() => argb;
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(0, 0, 0);
        public static Color Blue => Color.FromArgb(0, 0, 255);
        public static Color LightBlue => Color.FromArgb(173, 216, 230);
        public static Color LightGreen => Color.FromArgb(144, 238, 144);
        public static Color Red => Color.FromArgb(255, 0, 0);
        public static Color White => Color.FromArgb(255, 255, 255);
        public static Color Yellow => Color.FromArgb(255, 255, 0);
    }

    public static class Factory
    {
        public static IWorkbook GetWorkbook(string file)
        {
            var set = new IWorkbookSet();
            using (var s = File.OpenRead(file)) return set.Workbooks.Open(s);
        }
    }

    public class IWorkbookSet
    {
        internal readonly List<CustomFunctions.Function> functions = new List<CustomFunctions.Function>();
        internal Commands.CommandManager commandManager;
        internal Windows.Forms.WorkbookView view;

        internal IWorkbookSet() { Workbooks = new IWorkbooks(this); }
        public CultureInfo Culture { get; } = CultureInfo.CurrentCulture;
        public IWorkbooks Workbooks { get; }

        public void Add(CustomFunctions.Function f)
        {
            functions.RemoveAll(x => x.Name == f.Name);
            functions.Add(f);
            foreach (IWorkbook b in Workbooks) b.dirty = true;
        }
    }

    public class IWorkbooks : IEnumerable
    {
        readonly IWorkbookSet set;
        internal readonly List<IWorkbook> list = new List<IWorkbook>();
        internal IWorkbooks(IWorkbookSet set) { this.set = set; }

        public IWorkbook OpenFromMemory(byte[] data) => Open(new MemoryStream(data));
        public void Close() { list.Clear(); set.view?.Changed(true); }
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        internal IWorkbook Open(Stream s)
        {
            var b = Xlsx.Read(set, s);
            list.Add(b);
            set.view?.Changed(true);
            return b;
        }

        internal IWorkbook AddEmpty()
        {
            var b = new IWorkbook(set);
            b.sheets.Add(new IWorksheet(b, "Sheet1"));
            list.Add(b);
            return b;
        }
    }

    public class IWorkbook
    {
        internal readonly List<ISheet> sheets = new List<ISheet>();
        internal readonly Dictionary<string, IName> names = new Dictionary<string, IName>(StringComparer.OrdinalIgnoreCase);
        internal bool dirty;
        internal ISheet active;

        internal IWorkbook(IWorkbookSet set)
        {
            WorkbookSet = set;
            Worksheets = new IWorksheets(this);
            Sheets = new ISheets(this);
            Styles = new IStyles();
        }

        public IWorkbookSet WorkbookSet { get; }
        public IWorksheets Worksheets { get; }
        public ISheets Sheets { get; }
        public IStyles Styles { get; }
        public IWorkbookWindowInfo WindowInfo { get; } = new IWorkbookWindowInfo();
        public ISheet ActiveSheet => active ?? sheets.FirstOrDefault(s => s.Visible == SheetVisibility.Visible) ?? sheets.FirstOrDefault();
        public IWorksheet ActiveWorksheet => ActiveSheet as IWorksheet;

        /// <summary>
        /// The format argument is ignored in this stub, so every save goes through Xlsx.Write
        /// whatever FileFormat is passed; SpreadsheetGear writes the file in the format given.
        /// </summary>
        public void SaveAs(string file, FileFormat format) => Xlsx.Write(this, file);

        internal IName FindName(string name) => names.TryGetValue(name, out var n) ? n : null;
    }

    public class ISheets : IEnumerable
    {
        readonly IWorkbook book;
        internal ISheets(IWorkbook book) { this.book = book; }
        public ISheet this[int index] => book.sheets[index];
        public ISheet this[string name] => book.sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        public int Count => book.sheets.Count;
        public IEnumerator GetEnumerator() => book.sheets.GetEnumerator();
    }

    public class IWorksheets : IEnumerable
    {
        readonly IWorkbook book;
        internal IWorksheets(IWorkbook book) { this.book = book; }
        List<IWorksheet> List => book.sheets.OfType<IWorksheet>().ToList();
        public IWorksheet this[int index] => List[index];
        public IWorksheet this[string name] => List.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        public int Count => List.Count;
        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    public class IStyles : IEnumerable
    {
        internal readonly List<IStyle> list = new List<IStyle> { new IStyle("Normal") };
        public IStyle this[string name] => list.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        public IStyle this[int index] => list[index];
        public int Count => list.Count;
        public IEnumerator GetEnumerator() => list.GetEnumerator();
        internal IStyle Normal => list[0];
    }

    /// <summary>A named style: cells that use it and have no font or fill of their own take its font and fill;
    /// a style that includes no number format leaves a cell's own format when it is applied.</summary>
    public class IStyle
    {
        internal readonly FontData font = new FontData { Name = "Calibri", Size = 11, Bold = false, Italic = false, Strike = false, Underline = UnderlineStyle.None, Color = unchecked((int)0xFF000000) };
        internal int? fill;
        internal string format = "General";
        internal bool includeNumber = true;
        internal bool locked = true;

        internal IStyle(string name)
        {
            Name = name;
            Font = new IFont(() => font, set => set(font));
            Interior = new IInterior(() => fill ?? Colors.White.ToArgb(), c => fill = c);
        }

        public string Name { get; }
        public IFont Font { get; }
        public IInterior Interior { get; }
    }

    public interface IPrintable { }

    public abstract class ISheet : IPrintable
    {
        internal string password;
        internal ISheet(IWorkbook book, string name) { Workbook = book; Name = name; }

        public string Name { get; internal set; }
        public IWorkbook Workbook { get; }
        public int Index => Workbook.sheets.IndexOf(this);
        public SheetVisibility Visible { get; set; }
        public bool ProtectContents { get; set; }

        public void Protect(string password) { this.password = password; ProtectContents = true; }
        public void Unprotect(string password) { ProtectContents = false; }

        /// <summary>Makes the sheet active; a view showing the workbook raises its tab events as for a tab
        /// click, unless its updates are suspended (BeginUpdate), when the sheet changes quietly.</summary>
        public void Select()
        {
            var view = Workbook.WorkbookSet.view;
            if (view != null && view.ActiveWorkbook == Workbook && !view.Updating) view.SelectSheet(this);
            else Workbook.active = this;
        }
    }

    public class IChartSheet : ISheet
    {
        internal IChartSheet(IWorkbook book, string name) : base(book, name) { Chart = new Charts.IChart(this); }
        public Charts.IChart Chart { get; }
    }

    public class IName
    {
        internal IWorksheet sheet;
        internal Area[] areas;
        internal IName(string name, IWorksheet sheet, Area[] areas) { Name = name; this.sheet = sheet; this.areas = areas; }
        public string Name { get; }
        internal IRange Range => new IRange(sheet, areas);
    }

    public class IWorkbookWindowInfo
    {
        public bool DisplayVerticalScrollBar { get; set; } = true;
        public bool DisplayHorizontalScrollBar { get; set; } = true;
    }

    public class IWorksheetWindowInfo
    {
        readonly IWorksheet ws;
        int scrollRow, scrollColumn;
        internal IWorksheetWindowInfo(IWorksheet ws) { this.ws = ws; }

        public int Zoom { get; set; } = 100;
        public int ScrollRow { get => scrollRow; set { scrollRow = Math.Max(0, value); ws.Repaint(); } }
        public int ScrollColumn { get => scrollColumn; set { scrollColumn = Math.Max(0, value); ws.Repaint(); } }
        public bool DisplayHeadings { get; set; } = true;
        public bool DisplayGridlines { get; set; } = true;
        public int SplitRows { get; private set; }
        public bool FreezePanes
        {
            get => SplitRows > 0;
            set => SplitRows = value ? Math.Max(0, ws.activeRow - scrollRow) : 0;
        }
        public IPane ActivePane => new IPane(this);
        public Shapes.IShapeRange ShapeSelection { get; internal set; }

        public double ColumnToPoints(int column)
        {
            double x = 0;
            for (int c = 0; c < column; c++) x += ws.ColumnPoints(c);
            return x;
        }

        public double RowToPoints(int row)
        {
            double y = 0;
            for (int r = 0; r < row; r++) y += ws.RowPoints(r);
            return y;
        }
    }

    public class IPane
    {
        readonly IWorksheetWindowInfo info;
        internal IPane(IWorksheetWindowInfo info) { this.info = info; }
        public int ScrollRow => info.ScrollRow;
    }

    public class IPageSetup
    {
        public PageOrientation Orientation { get; set; }
        public PaperSize PaperSize { get; set; }
        public double TopMargin { get; set; } = 54;
        public double BottomMargin { get; set; } = 54;
    }

    internal class FontData
    {
        internal string Name;
        internal double? Size;
        internal bool? Bold, Italic, Strike;
        internal UnderlineStyle? Underline;
        internal int? Color;

        internal FontData Over(FontData under) => new FontData
        {
            Name = Name ?? under.Name, Size = Size ?? under.Size, Bold = Bold ?? under.Bold, Italic = Italic ?? under.Italic,
            Strike = Strike ?? under.Strike, Underline = Underline ?? under.Underline, Color = Color ?? under.Color
        };
        internal FontData Clone() => (FontData)MemberwiseClone();
    }

    /// <summary>One stored cell: value or formula (with its last result), format and state.</summary>
    internal class Cell
    {
        internal object Value;
        internal string Formula;
        internal string Format;
        internal IStyle Style;
        internal FontData Font;
        internal int? Fill;
        internal bool? Locked;
        internal HAlign? HAlign;
        internal VAlign? VAlign;
        internal bool Wrap;
        internal IComment Comment;
        internal Validation Validation;

        internal Cell Copy()
        {
            var c = (Cell)MemberwiseClone();
            c.Font = Font?.Clone();
            c.Comment = null;
            return c;
        }
    }

    internal struct Area
    {
        internal readonly int R1, C1, R2, C2;
        internal Area(int r1, int c1, int r2, int c2) { R1 = Math.Min(r1, r2); C1 = Math.Min(c1, c2); R2 = Math.Max(r1, r2); C2 = Math.Max(c1, c2); }
        internal int Rows => R2 - R1 + 1;
        internal int Cols => C2 - C1 + 1;
        internal long Size => (long)Rows * Cols;
        internal bool Contains(int r, int c) => r >= R1 && r <= R2 && c >= C1 && c <= C2;
        internal bool WholeColumns => R1 == 0 && R2 == IWorksheet.MaxRow;
        internal Area? Intersect(Area o)
        {
            int r1 = Math.Max(R1, o.R1), c1 = Math.Max(C1, o.C1), r2 = Math.Min(R2, o.R2), c2 = Math.Min(C2, o.C2);
            return r1 <= r2 && c1 <= c2 ? new Area(r1, c1, r2, c2) : (Area?)null;
        }

        internal static string ColName(int c)
        {
            string s = "";
            for (c++; c > 0; c = (c - 1) / 26) s = (char)('A' + (c - 1) % 26) + s;
            return s;
        }

        internal string ToA1(bool rowAbs = true, bool colAbs = true)
        {
            string r = rowAbs ? "$" : "", c = colAbs ? "$" : "";
            string one(int row, int col) => c + ColName(col) + r + (row + 1);
            return Rows == 1 && Cols == 1 ? one(R1, C1) : one(R1, C1) + ":" + one(R2, C2);
        }

        static readonly Regex A1 = new Regex(@"^\$?([A-Za-z]{1,3})?\$?(\d+)?$");

        internal static bool TryParse(string text, out Area area)
        {
            area = default(Area);
            var parts = text.Trim().Split(':');
            if (parts.Length > 2) return false;
            var m1 = A1.Match(parts[0]);
            var m2 = A1.Match(parts[parts.Length - 1]);
            if (!m1.Success || !m2.Success || m1.Value == "" || m2.Value == "") return false;
            int col(Match m, int whole) => m.Groups[1].Success ? ColumnIndex(m.Groups[1].Value) : whole;
            int row(Match m, int whole) => m.Groups[2].Success ? int.Parse(m.Groups[2].Value) - 1 : whole;
            bool hasCol = m1.Groups[1].Success, hasRow = m1.Groups[2].Success;
            if (parts.Length == 1 && !(hasCol && hasRow)) return false;
            area = new Area(row(m1, 0), col(m1, 0), row(m2, IWorksheet.MaxRow), col(m2, IWorksheet.MaxCol));
            return true;
        }

        static int ColumnIndex(string letters)
        {
            int c = 0;
            foreach (char ch in letters.ToUpperInvariant()) c = c * 26 + (ch - 'A' + 1);
            return c - 1;
        }

        /// <summary>A span [a,b] after inserting (n &gt; 0) or deleting (n &lt; 0) rows or columns at 'at'; false when it is deleted whole.</summary>
        internal static bool Move(ref int a, ref int b, int at, int n)
        {
            if (n > 0)
            {
                if (a >= at) a += n;
                if (b >= at) b += n;
                return true;
            }
            int last = at - n - 1;
            int na = a < at ? a : a > last ? a + n : at;
            int nb = b < at ? b : b > last ? b + n : at - 1;
            a = na; b = nb;
            return nb >= na;
        }

        public override bool Equals(object o) => o is Area a && a.R1 == R1 && a.C1 == C1 && a.R2 == R2 && a.C2 == C2;
        public override int GetHashCode() => R1 * 31 + C1 * 17 + R2 * 7 + C2;
    }
}

// Stand-in for SpreadsheetGear, written for this project: shapes on a worksheet (text boxes and
// buttons, list boxes by the workbooks' "lst" naming, pictures, charts, comment boxes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SpreadsheetGear.Charts;

namespace SpreadsheetGear.Shapes
{
    public enum ShapeType { AutoShape, TextBox, Chart, Picture, Comment }
    public enum LineDashStyle { Solid, Dash, DashLongDash, SystemDash, SystemDot }

    public class IShapeRange
    {
        internal readonly IShape shape;
        internal IShapeRange(IShape shape) { this.shape = shape; }
    }

    public class IShapes : IEnumerable
    {
        readonly IWorksheet ws;
        internal readonly List<IShape> list = new List<IShape>();
        internal IShapes(IWorksheet ws) { this.ws = ws; }

        public IShape this[string name] => list.FirstOrDefault(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase));
        public IShape this[int index] => list[index];
        public int Count => list.Count;
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();

        public IShape AddTextBox(double left, double top, double width, double height) => Add(new IShape(ws, ShapeType.TextBox), left, top, width, height);

        public IShape AddPicture(string file, double left, double top, double width, double height)
        {
            var shape = new IShape(ws, ShapeType.Picture) { image = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(file))) };
            return Add(shape, left, top, width, height);
        }

        IShape Add(IShape shape, double left, double top, double width, double height)
        {
            shape.left = left; shape.top = top; shape.width = width; shape.height = height;
            list.Add(shape);
            ws.Repaint();
            return shape;
        }
    }

    public class IShape
    {
        static int lastId;
        internal readonly IWorksheet ws;
        internal ShapeType type;
        internal string name, text = "";
        internal double left, top, width, height;
        internal bool visible = true, lockAspectRatio;
        internal readonly FontData font = new FontData { Name = "Calibri", Size = 11, Color = unchecked((int)0xFF000000) };
        internal IChart chart;
        internal System.Drawing.Image image;
        internal readonly List<string> items = new List<string>();
        internal int listIndex = -1;

        internal IShape(IWorksheet ws, ShapeType type)
        {
            this.ws = ws;
            this.type = type;
            ID = ++lastId;
            name = type + " " + ID;
            TextFrame = new ITextFrame(this);
            ControlFormat = new IControlFormat(this);
            Fill = new IFillFormat(() => Colors.White.ToArgb());
            Line = new ILineFormat(() => Colors.Black.ToArgb());
        }

        public string Name { get => name; set => name = value; }
        public bool Visible { get => visible; set { visible = value; ws?.Repaint(); } }
        public ITextFrame TextFrame { get; }
        public IControlFormat ControlFormat { get; }
        public IChart Chart => chart;
        public int ID { get; }
        public ShapeType Type => type;
        public bool LockAspectRatio => lockAspectRatio;
        public double Width { get => width; set => width = value; }
        public double Height { get => height; set => height = value; }
        public bool Locked { get; set; } = true;
        public IFillFormat Fill { get; }
        public ILineFormat Line { get; }
        internal bool IsListBox => name.StartsWith("lst", StringComparison.OrdinalIgnoreCase);

        /// <summary>The cell under the shape's top-left corner.</summary>
        public IRange TopLeftCell
        {
            get
            {
                int r = 0, c = 0;
                for (double y = ws.RowPoints(0); y <= top && r < IWorksheet.MaxRow; y += ws.RowPoints(++r)) { }
                for (double x = ws.ColumnPoints(0); x <= left && c < IWorksheet.MaxCol; x += ws.ColumnPoints(++c)) { }
                return ws.Cells[r, c];
            }
        }

        public void Delete() { ws?.Shapes.list.Remove(this); ws?.Repaint(); }
        /// <summary>
        /// The replace argument is ignored in this stub, so the selection always becomes this one
        /// shape; SpreadsheetGear instead adds the shape to the current selection when replace is
        /// false.
        /// </summary>
        public void Select(bool replace) => ws.WindowInfo.ShapeSelection = new IShapeRange(this);

        public void BringToFront()
        {
            ws.Shapes.list.Remove(this);
            ws.Shapes.list.Add(this);
            ws.Repaint();
        }
    }

    public class ITextFrame
    {
        internal ITextFrame(IShape shape) { Characters = new ICharacters(shape); }
        public ICharacters Characters { get; }
        public bool LockText { get; set; } = true;
    }

    public class ICharacters
    {
        readonly IShape shape;
        internal ICharacters(IShape shape) { this.shape = shape; }
        public string Text { get => shape.text; set { shape.text = value ?? ""; shape.ws?.Repaint(); } }
        public IFont Font => new IFont(() => shape.font, set => { set(shape.font); shape.ws?.Repaint(); });
    }

    /// <summary>The items and selection of a list box.</summary>
    public class IControlFormat
    {
        readonly IShape shape;
        internal IControlFormat(IShape shape) { this.shape = shape; }
        public void AddItem(string item) { shape.items.Add(item); shape.ws?.Repaint(); }
        public void RemoveAllItems() { shape.items.Clear(); shape.listIndex = -1; shape.ws?.Repaint(); }
        public int ListCount => shape.items.Count;
        public int ListIndex { get => shape.listIndex; set { shape.listIndex = value < 0 || value >= shape.items.Count ? -1 : value; shape.ws?.Repaint(); } }
        public string[] List => shape.items.ToArray();
    }
}

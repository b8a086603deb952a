// Stand-in for MindFusion (MindFusion.Diagramming.WinForms.ShapeToolBar), written for this project:
// one button per shape id, drawn from the shape's outline; a button dragged onto a DiagramView
// (AllowDrop) creates a node of DefaultNodeSize there.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MindFusion.Diagramming.WinForms
{
    public class ShapeToolBar : ToolBar
    {
        string[] shapes = new string[0];
        Size imageSize = new Size(32, 32);
        int downButton = -1;
        Point downPoint;

        public ShapeToolBar()
        {
            ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = imageSize };
        }

        public bool AllowDrag { get; set; }
        public SizeF DefaultNodeSize { get; set; } = new SizeF(25f, 25f);

        public Size ButtonImageSize
        {
            get => imageSize;
            set { imageSize = value; Rebuild(); }
        }

        public string[] Shapes
        {
            get => shapes;
            set { shapes = value ?? new string[0]; Rebuild(); }
        }

        void Rebuild()
        {
            Buttons.Clear();
            ImageList.Images.Clear();
            ImageList.ImageSize = imageSize;
            for (int i = 0; i < shapes.Length; i++)
            {
                Shape shape = Shape.FromId(shapes[i]);
                ImageList.Images.Add(Icon(shape));
                Buttons.Add(new ToolBarButton { ImageIndex = i, Tag = shapes[i], ToolTipText = shape.DisplayName ?? shapes[i] });
            }
        }

        Bitmap Icon(Shape shape)
        {
            var bmp = new Bitmap(imageSize.Width, imageSize.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            using (var path = shape.OutlinePath(new RectangleF(2, 2, imageSize.Width - 5, imageSize.Height - 5)))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.FillPath(Brushes.White, path);
                g.DrawPath(Pens.Black, path);
            }
            return bmp;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            downButton = -1;
            downPoint = e.Location;
            for (int i = 0; i < Buttons.Count; i++)
                if (Buttons[i].Rectangle.Contains(e.Location)) downButton = i;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!AllowDrag || downButton < 0 || e.Button != MouseButtons.Left) return;
            if (Math.Abs(e.X - downPoint.X) <= 3 && Math.Abs(e.Y - downPoint.Y) <= 3) return;
            var data = new ShapeDragData { ShapeId = (string)Buttons[downButton].Tag, Size = DefaultNodeSize };
            downButton = -1;
            DoDragDrop(data, DragDropEffects.Copy);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            downButton = -1;
        }
    }
}

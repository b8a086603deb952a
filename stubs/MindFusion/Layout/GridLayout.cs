// Stand-in for MindFusion (MindFusion.Diagramming.Layout.GridLayout), written for this project:
// places the nodes, in diagram order, centred in the cells of a square grid from (0, 0); nodes
// that are locked or ignore layout stay (attached label nodes follow their main node).
using System;
using System.Linq;

namespace MindFusion.Diagramming.Layout
{
    public class GridLayout
    {
        public float GridSize { get; set; } = 50f;

        public void Arrange(Diagram diagram)
        {
            var nodes = diagram.Nodes.Where(n => !n.IgnoreLayout && !n.Locked).ToList();
            if (nodes.Count == 0) return;
            int columns = (int)Math.Ceiling(Math.Sqrt(nodes.Count));
            float x0 = 0, y0 = 0;
            for (int i = 0; i < nodes.Count; i++)
            {
                DiagramNode n = nodes[i];
                float x = x0 + (i % columns) * GridSize + (GridSize - n.Bounds.Width) / 2;
                float y = y0 + (i / columns) * GridSize + (GridSize - n.Bounds.Height) / 2;
                n.Move(x, y);
            }
        }
    }
}

/*
 * Collects all style settings for one named theme and serialises them to XML. GetStyles fills
 * Chart, Diagram or Range from a worksheet according to StyleType, and SetStyles pushes the same
 * section back, so a theme captured in one workbook can be applied in another. The data flag is
 * handed to the chart or diagram to include series or point colours. The static helpers convert
 * between colours and the hex strings stored everywhere else.
 */
using SpreadsheetGear;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Sysatro.Edsim.TheLib
{
    public class Theme
    {
        [XmlAttribute]
        public string Name;
        public ChartStyle Chart;
        public DiagramStyle Diagram;
        /// <summary>
        /// Serialises as a Range element with one Style child for each entry.
        /// </summary>
        [XmlArray("Range")]
        [XmlArrayItem("Style")]
        public List<RangeStyle> Range;

        public Theme()
        {
            Chart = new ChartStyle();
            Diagram = new DiagramStyle();
            Range = new List<RangeStyle>();
        }

        public void GetStyles(IWorksheet ws, string name, StyleType type, Boolean data)
        {
            if (type == StyleType.Chart)
            {
                Chart.GetStyle(ws.Shapes[name], data);
            }
            if (type == StyleType.Diagram)
            {
                Diagram.GetStyle(ws.Shapes[name], data);
            }
            else if (type == StyleType.Range)
            {
                // Only workbook styles whose names begin with the mwp prefix are captured, and
                // they replace any earlier list.
                Range.Clear();
                for (int i = 0; i < ws.Workbook.Styles.Count; i++)
                {
                    IStyle style = ws.Workbook.Styles[i];
                    if (style.Name.StartsWith("mwp"))
                    {
                        RangeStyle range = new RangeStyle();
                        range.GetStyle(style);
                        Range.Add(range);
                    }
                }
            }
        }
        public void SetStyles(IWorksheet ws, string name, StyleType type, Boolean data = false)
        {
            if (type == StyleType.Chart)
            {
                Chart.SetStyle(ws.Shapes[name], data);
            }
            if (type == StyleType.Diagram)
            {
                Diagram.SetStyle(ws.Shapes[name], data);
            }
            else if (type == StyleType.Range)
            {
                for (int i = 0; i < ws.Workbook.Styles.Count; i++)
                {
                    IStyle style = ws.Workbook.Styles[i];
                    string prefix = "mwp";
                    // The prefix is added back to the stored name, so an entry named Title applies
                    // to the style mwpTitle; styles with no matching entry are left alone.
                    RangeStyle range = Range.FirstOrDefault(item => (prefix + item.Name) == style.Name);

                    if (range != null)
                    {
                        range.SetStyle(style);
                    }
                }
            }
        }

        public static Color ColorFromRGB(int rgb)
        {
            System.Drawing.Color col = System.Drawing.Color.FromArgb(rgb);
            return SpreadsheetGear.Drawing.Color.GetSpreadsheetGearColor(col);
        }

        public static Color ColorFromRGB(string rgb)
        {
            // The hex string is parsed as a 32-bit ARGB value: FFFF0000 gives -65536, which is
            // opaque red, matching what HexColor produces.
            return ColorFromRGB(Int32.Parse(rgb, NumberStyles.HexNumber));
        }

        public static string HexColor(int color)
        {
            return color.ToString("X");
        }

        public static string HexColor(Color color)
        {
            return HexColor(color.ToArgb());
        }
    }

    public enum StyleType
    {
        Range,
        Chart,
        Diagram
    }
}

/*
 * Extends the shared chart styling with per-series line colours: GetStyle records the base chart
 * colours and, when asked, one name and colour entry per series, and SetStyle writes them back to
 * series matched by name. The shape overloads only unwrap the shape's chart, and SeriesStyle is
 * the XML-serialisable record kept in Series.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Sysatro.Edsim.TheLib
{
    public class ChartStyle : GraphStyle
    {
        public List<SeriesStyle> Series;

        public ChartStyle()
        {
            Series = new List<SeriesStyle>();
        }

        public void GetStyle(SpreadsheetGear.Shapes.IShape shape, Boolean series)
        {
            GetStyle(shape.Chart, series);
        }

        public void GetStyle(IChart chart, Boolean series)
        {
            GetStyle(chart);

            if (series)
            {
                // Cleared first so that repeated captures replace the list instead of appending to
                // it; colours are stored as ARGB hex, so opaque red becomes FFFF0000.
                Series.Clear();
                for (int sh = 0; sh < chart.SeriesCollection.Count; sh++)
                {
                    ISeries serie = chart.SeriesCollection[sh];
                    SeriesStyle style = new SeriesStyle
                    {
                        Name = serie.Name,
                        Color = serie.Format.Line.ForeColor.RGB.ToArgb().ToString("X")
                    };
                    Series.Add(style);
                }
            }
        }

        public void SetStyle(SpreadsheetGear.Shapes.IShape shape, Boolean series)
        {
            SetStyle(shape.Chart, series);
        }

        public void SetStyle(IChart chart, Boolean series)
        {
            SetStyle(chart);

            if (series)
            {
                for (int sh = 0; sh < chart.SeriesCollection.Count; sh++)
                {
                    ISeries serie = chart.SeriesCollection[sh];
                    // Matching is by series name, so the chart's series order need not agree with
                    // the list; with duplicate names the first entry wins, and a series with no
                    // entry keeps its colour.
                    SeriesStyle style = Series.FirstOrDefault(item => item.Name == serie.Name);

                    if (style != null)
                    {
                        serie.Format.Line.ForeColor.RGB = Theme.ColorFromRGB(style.Color);
                    }
                }
            }
        }
    }

    public class SeriesStyle
    {
        [XmlAttribute]
        public string Name;
        public string Color;
    }
}

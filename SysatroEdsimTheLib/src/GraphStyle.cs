/*
 * Captures and reapplies the colours that every chart style shares: the axes, the chart area, the
 * plot area and the major gridlines of both primary axes, all stored as ARGB hex strings through
 * Theme. ChartStyle and DiagramStyle call GetStyle and SetStyle first and then add their series or
 * point colours. A null grid colour stands for no gridlines in that direction, both when capturing
 * and when applying.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using System.Xml.Serialization;

namespace Sysatro.Edsim.TheLib
{
    public class GraphStyle
    {
        public string AxisColor;
        public string ChartAreaColor;
        public string PlotAreaColor;
        public string GridXColor;
        public string GridYColor;

        public void GetStyle(IChart chart)
        {
            // Both primary axes are switched on before any Axes lookup, so reading a style also
            // changes the chart it reads from.
            chart.HasAxis[AxisType.Category, AxisGroup.Primary] = true;
            chart.HasAxis[AxisType.Value, AxisGroup.Primary] = true;

            // Only the category axis line is sampled, and SetStyle uses this one colour for every
            // axis, its tick labels and the plot area border.
            AxisColor = Theme.HexColor(chart.Axes[AxisType.Category].Format.Line.ForeColor.RGB);
            ChartAreaColor = Theme.HexColor(chart.ChartArea.Format.Fill.ForeColor.RGB);
            PlotAreaColor = Theme.HexColor(chart.PlotArea.Format.Fill.ForeColor.RGB);

            GridXColor = null;
            GridYColor = null;

            if (chart.Axes[AxisType.Category].HasMajorGridlines)
            {
                GridXColor = Theme.HexColor(chart.Axes[AxisType.Category].MajorGridlines.Format.Line.ForeColor.RGB);
            }
            if (chart.Axes[AxisType.Value].HasMajorGridlines)
            {
                GridYColor = Theme.HexColor(chart.Axes[AxisType.Value].MajorGridlines.Format.Line.ForeColor.RGB);
            }
        }

        public void SetStyle(IChart chart)
        {
            // ColorFromRGB parses the string, so AxisColor, ChartAreaColor and PlotAreaColor must
            // all hold hex strings before this runs; the grid colours are the only ones checked
            // for null.
            Color axiscolor = Theme.ColorFromRGB(AxisColor);

            if (chart.HasAxis[AxisType.Category, AxisGroup.Primary])
            {
                chart.Axes[AxisType.Category, AxisGroup.Primary].Format.Line.ForeColor.RGB = axiscolor;
                chart.Axes[AxisType.Category, AxisGroup.Primary].TickLabels.Font.Color = axiscolor;
            }

            if (chart.HasAxis[AxisType.Value, AxisGroup.Primary])
            {
                chart.Axes[AxisType.Value, AxisGroup.Primary].Format.Line.ForeColor.RGB = axiscolor;
                chart.Axes[AxisType.Value, AxisGroup.Primary].TickLabels.Font.Color = axiscolor;
            }

            // Secondary axes are coloured when they are present, but they get no gridline settings
            // of their own.
            if (chart.HasAxis[AxisType.Category, AxisGroup.Secondary])
            {
                chart.Axes[AxisType.Category, AxisGroup.Secondary].Format.Line.ForeColor.RGB = axiscolor;
                chart.Axes[AxisType.Category, AxisGroup.Secondary].TickLabels.Font.Color = axiscolor;
            }

            if (chart.HasAxis[AxisType.Value, AxisGroup.Secondary])
            {
                chart.Axes[AxisType.Value, AxisGroup.Secondary].Format.Line.ForeColor.RGB = axiscolor;
                chart.Axes[AxisType.Value, AxisGroup.Secondary].TickLabels.Font.Color = axiscolor;
            }

            if (chart.HasAxis[AxisType.Category, AxisGroup.Primary])
            {
                // Turning the gridlines off when the stored colour is null reproduces a captured
                // chart that had none on this axis.
                chart.Axes[AxisType.Category, AxisGroup.Primary].HasMajorGridlines = GridXColor != null;
                if (GridXColor != null) {
                    chart.Axes[AxisType.Category, AxisGroup.Primary].MajorGridlines.Format.Line.ForeColor.RGB = Theme.ColorFromRGB(GridXColor);
                }
            }

            if (chart.HasAxis[AxisType.Value, AxisGroup.Primary])
            {
                chart.Axes[AxisType.Value, AxisGroup.Primary].HasMajorGridlines = GridYColor != null;
                if (GridYColor != null) {
                    chart.Axes[AxisType.Value, AxisGroup.Primary].MajorGridlines.Format.Line.ForeColor.RGB = Theme.ColorFromRGB(GridYColor);
                }
            }

            chart.ChartArea.Format.Fill.ForeColor.RGB = Theme.ColorFromRGB(ChartAreaColor);
            // The chart area border is always hidden, while the plot area border takes the axis
            // colour.
            chart.ChartArea.Format.Line.Visible = false;

            chart.PlotArea.Format.Fill.ForeColor.RGB = Theme.ColorFromRGB(PlotAreaColor);
            chart.PlotArea.Format.Line.ForeColor.RGB = axiscolor;
        }
    }
}

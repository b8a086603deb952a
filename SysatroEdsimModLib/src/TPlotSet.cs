using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.ModLib
{
    /// <summary>
    /// Axis variables and log/grid flags for one plot.
    /// </summary>
    public class TPlotSet
    {
        public TVariable Xvar { get; set; }

        public TVariable Yvar { get; set; }

        public bool Xlog { get; set; }

        public bool Ylog { get; set; }

        public bool Xgrid { get; set; }

        public bool Ygrid { get; set; }

        /// <summary>
        /// Font sizes of the axis titles.
        /// </summary>
        public double Xfont { get; set; } = 10;

        public double Yfont { get; set; } = 10;

        /// <summary>
        /// Confidence band: its range in percent, and the brightness and line weight it is drawn with.
        /// </summary>
        public double CIRange { get; set; } = 95;

        public double CIBrightness { get; set; } = 0.8;

        public double CIWeight { get; set; } = 1.5;

    }
}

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

    }
}

/*
 * Groups the sliders and output values of a report. Each output reads its symbol's value converted
 * to the user unit, so Symbol must be set before Value is read.
 */
using System.Collections.Generic;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.ModLib
{
    public class TReportSet
    {
        public List<TSlider> Sliders { get; private set; }

        public List<TOutval> Outputs { get; private set; }

        public TReportSet()
        {
            Sliders = new List<TSlider>();
            Outputs = new List<TOutval>();
        }
    }

    public class TOutval
    {
        public TSymbol Symbol { get; set; }

        public double Value { get { return Symbol.UnitValue; } }
    }
}

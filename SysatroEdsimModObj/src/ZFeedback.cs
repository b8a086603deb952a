using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Slows the growth of a tumour by its own size: Fg = 1 - Fmax * R^j / (R50^j + R^j), written
    /// into the target ZGrowth as ZCytostatic writes Ig.
    /// </summary>
    [Description("Tumor growth feedback effect model.")]
    [Source(typeof(ZTumor))]
    [Target(typeof(ZGrowth))]
    public class ZFeedback : BEffect
    {
        [Description("Tumor size in source compartment.")]
        public TVariable Rx = new TVariable("R", ExtLocation.Source, true);

        [Description("Growth feedback in target object.")]
        public TVariable Fg = new TVariable("Fg", ExtLocation.Target, true);

        [Description("Maximum feedback.")]
        public TParameter Fmax = new TParameter(TQuantity.Fraction.DefUnit, 1.0, false);

        [Description("Tumor size giving half the maximum feedback.")]
        public TParameter R50 = new TParameter(TQuantity.None.DefUnit, 50.0, false);

        [Description("Hill-coefficient.")]
        public TParameter j = new TParameter(TQuantity.None.DefUnit, 1.0, false);

        public override void CalcNorm()
        {
            double r = Math.Pow(Math.Max(Rx.Value, 0), j.Value);
            Fg.Value = 1 - Fmax.Value * r / (Math.Pow(R50.Value, j.Value) + r);
        }
    }
}

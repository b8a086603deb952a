/*
 * Gives a covariate factor that decays exponentially with simulated time after start time Tnul,
 * then calls the base covariate calculation.
 */
using Sysatro.Edsim.ModLib;
using System;

namespace Sysatro.Edsim.ModObj {
    [Description("Time dependent exponential decrease.")]
    public class XResistance : XCovariate {
        [Description("Rate.")]
        public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 0.1);

        [Description("Start time.")]
        public TConstant Tnul = new TConstant(TQuantity.Time.DefUnit, 0d);

        public XResistance() : base() { }

        public override void CalcNorm() {
            // Clamping at zero holds the factor at 1 until Tsim reaches Tnul. With k = 0.1 and 10
            // time units elapsed, the factor is exp(-1), about 0.37.
            double t = Math.Max(0d, Sys.Tsim.Value - Tnul.Value);
            CoFactor.Value = Math.Exp(-k.Value * t); 
            base.CalcNorm();
        }
    }
}

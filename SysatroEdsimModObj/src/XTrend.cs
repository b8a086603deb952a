/*
 * Gives a covariate factor that moves from Fnul toward Fnul·(1 + Fmax) as time passes after event
 * time Tnul. It follows either a sigmoidal curve with half-effect at T50 or an exponential
 * approach with half-time T50. Final hides Expo outside sigmoidal mode and sets the exponential
 * rate, so in exponential mode it must precede CalcNorm.
 */
using Sysatro.Edsim.ModLib;
using System;

namespace Sysatro.Edsim.ModObj {
    [Description("Tool class defining a trend covariate.")]
    public class XTrend : XCovariate {
        [Description("Effect mode.")]
        public TOptConstant Mode = new TOptConstant();

        [Description("Event baseline.")]
        public TParameter Fnul = new TParameter(TQuantity.Fraction.DefUnit, 1d);

        [Description("Event maximum.")]
        public TParameter Fmax = new TParameter(TQuantity.Fraction.DefUnit, 1d);

        [Description("Time at which post event effect is half-maximal (h)")]
        public TParameter T50 = new TParameter(TQuantity.Time.DefUnit, 1d);

        [Description("Scaling exponent (sigmoidal power mode).")]
        public TParameter Expo = new TParameter(TQuantity.None.DefUnit, 1d);

        [Description("Factor.")]
        public new TVariable Factor = new TVariable(TQuantity.None.DefUnit, 1d, true);

        [Description("Maximal number events time.")]
        public TConstant Nmax = new TConstant(TQuantity.None.DefUnit, 1d);

        [Description("Post event time.")]
        public new TVariable Tpet = new TVariable(TQuantity.Time.DefUnit, 0d, true);

        [Description("Event time.")]
        public new TSymbol Tnul = new TSymbol("Factor");

        /// <summary>
        /// Set in Final to ln2/T50. With T50 = 2 it is about 0.347, so the exponential term is
        /// half-reached at Tpet = 2.
        /// </summary>
        private double k50;

        public XTrend() : base() {
            Substance = new TSubstance("NA", 1);
            FixedSubstance = true;
            Mode.AddOption(0, "Sigmoidal");
            Mode.AddOption(1, "Exponential");
            Fmax.LogDist = false;
            // Fmax can go down to -1, which lets the factor fall toward zero instead of rising.
            Fmax.MinValue = -1;
        }

        public override void Final() {
            Expo.ReadOnly = Expo.Hidden = (Mode.Value != 0);
            k50 = Math.Log(2.0) / T50.Value;
        }

        public override void CalcNorm() {
            // Before Tnul, Tpet is clamped to 0. For positive Expo this gives the baseline Fnul in
            // both modes.
            Tpet.Value = Math.Max(0d, Sys.Tsim.Value - Tnul.Value);
            // At Tpet = T50 both modes reach half effect: the sigmoidal fraction is 0.5, and 1 -
            // exp(-ln2) is also 0.5. Factor is then Fnul·(1 + 0.5·Fmax).
            if (Mode.Value == 0)
                Factor.Value = Fnul.Value*(1.0 + Fmax.Value *
                            (Math.Pow(Tpet.Value, Expo.Value) /
                            (Math.Pow(Tpet.Value,Expo.Value) + Math.Pow(T50.Value, Expo.Value))));
            else
                Factor.Value = Fnul.Value*(1.0 + Fmax.Value *
                            (1.0 - Math.Exp(-k50 * Tpet.Value)));

            CoFactor.Value = Factor.Value;
            base.CalcNorm();
        }
    }
}

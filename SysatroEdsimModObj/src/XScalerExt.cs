/*
 * Extends the scaler covariate so that its exponent Expo is computed from the scaler value instead
 * of being set directly. The exponent falls from k0 by a Hill-type term, and the base scaler
 * calculation is then called.
 */
using Sysatro.Edsim.ModLib;
using System;

namespace Sysatro.Edsim.ModObj {
    [Description("Tool class defining an extended scaler covariate.")]
    public class XScalerExt : XScaler {
        [Description("Exponent at Scaler.Value=0.")]
        public TParameter k0 = new TParameter(TQuantity.None.DefUnit, 1d);

        [Description("Maximum decrease of exponent.")]
        public TParameter kmax = new TParameter(TQuantity.None.DefUnit, 1d);

        [Description("Scaler value at which 50% kmax decrease is reached.")]
        public TParameter k50 = new TParameter(TQuantity.None.DefUnit, 1d);

        [Description("Hill-coefficient.")]
        public TParameter j = new TParameter(TQuantity.None.DefUnit, 1d);

        public XScalerExt() : base() {
            // Expo is read-only because CalcNorm overwrites it on every call.
            Expo.ReadOnly = true;
        }

        public override void Connect() {
            base.Connect();
            // k50 takes the scaler's unit after base.Connect, so the half-decrease point is in the
            // same unit as the value it is compared with.
            if (Scaler != null && Scaler.Unit != null)
                k50.Unit = new TUnit(Scaler.Unit);
        }

        public override void CalcNorm() {
            // With k0 = 1, kmax = 1, k50 = 1, j = 1 and Scaler = 1, Expo is 1 - 1/(1 + 1) = 0.5.
            // For positive j and Scaler = 0, the fraction is zero and Expo equals k0.
            Expo.Value = k0.Value - kmax.Value *
                Math.Pow(Scaler.Value, j.Value) /
                (Math.Pow(k50.Value, j.Value) + Math.Pow(Scaler.Value, j.Value));
            base.CalcNorm();
        }
    }
}

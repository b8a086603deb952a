/*
 * Computes a covariate factor as a power of a scaler variable (symbol Bw by default) in three
 * regions. Below Knot1 it is a plain power. Between the knots the power is damped by a squared-log
 * term. Above Knot2 it is a constant. Connect evaluates the factor once to seed CoFactor's initial
 * value, then gives both knots the scaler's fixed unit.
 */
using Sysatro.Edsim.ModLib;
using System;

namespace Sysatro.Edsim.ModObj {
    [Description("Tool class defining a spline transformed covariate using 2 knots.")]
    public class XSpline : XCovariate {
        [Description("Scaler variable (default Bw).")]
        public new TSymbol Scaler = new TSymbol("Bw");

        [Description("Allometric exponent.")]
        public TParameter Expo = new TParameter(TQuantity.None.DefUnit, 1d);

        [Description("First knot.")]
        public TConstant Knot1 = new TConstant(TQuantity.None.DefUnit, 50d);

        [Description("Second knot.")]
        public TConstant Knot2 = new TConstant(TQuantity.None.DefUnit, 100d);

        [Description("Exponential sign.")]
        public TOptConstant Esig = new TOptConstant();

        public XSpline() : base() {
            Esig.AddOption(0, "Positive");
            Esig.AddOption(1, "Negative");
            // Expo is limited to -10 to +10, and Esig supplies the sign separately.
            Expo.MinValue = -10;
            Expo.MaxValue = +10;
            Expo.LogDist = false;
        }

        public override void Connect() {
            // CoFactor is reset to Vini, recomputed from the current scaler, and stored back as
            // Vini, so the initial factor reflects the connected scaler's value.
            CoFactor.Value = CoFactor.Vini;
            CalcNorm();
            CoFactor.Vini = CoFactor.Value;
            if (Scaler != null && Scaler.Unit != null) {
                CopySubstance(Scaler.Object, this);
                Knot1.Unit = new TUnit(Scaler.Unit);
                Knot2.Unit = new TUnit(Scaler.Unit);
                Knot1.Unit.IsFixed = true;
                Knot2.Unit.IsFixed = true;
            }
        }

        public override void CalcNorm() {
            double expo = 0d;

            // Option 0 keeps Expo as given. Any other Esig value negates it.
            if (Esig.Value == 0)
                expo = Expo.Value;
            else
                expo = -Expo.Value;

            // The three branches join continuously. At Scaler = Knot1 the log term is zero, so the
            // middle branch equals Scaler^expo. At Scaler = Knot2 the middle branch reduces to
            // sqrt(Knot1·Knot2)^expo. With the default knots 50 and 100 and expo 1, every value
            // above 100 gives about 70.7.
            if (Scaler.Value <= Knot1.Value)
                CoFactor.Value = Math.Pow(Scaler.Value, expo);

            else if (Scaler.Value <= Knot2.Value)
                CoFactor.Value = Math.Pow(Scaler.Value, expo) *
                        Math.Exp(-0.5 * expo * Math.Pow(Math.Log(Scaler.Value / Knot1.Value), 2) /
                                  Math.Log(Knot2.Value / Knot1.Value));

            else
                CoFactor.Value = Math.Pow(
                                 Math.Sqrt(Knot1.Value * Knot2.Value), expo);

            base.CalcNorm();
        }
    }
}

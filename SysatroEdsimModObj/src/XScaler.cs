/*
 * Allometric covariate that sets CoFactor to the ratio of the Scaler variable, body weight by
 * default, to its population value, raised to the power Expo.
 */
using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Tool class defining a scaler covariate.")]
    public class XScaler : XCovariate
    {
        [Description("Scaler variable (default Bw).")]
        public TVariable Scaler = new TVariable("Bw"); // Use default input variable

        [Description("Allometric exponent.")]
        public TParameter Expo = new TParameter(TQuantity.None.DefUnit, 1, false);

        public override void Connect()
        {
            // Recomputes the factor from the initial value and saves the result as the new initial
            // CoFactor.
            CoFactor.Value = CoFactor.Vini;
            CalcNorm();
            CoFactor.Vini = CoFactor.Value;
        }

        public override void CalcNorm()
        {
            // A non-positive population value gives the neutral 1; otherwise, e.g. weight 35 over
            // a population value of 70 with Expo 0.75 gives 0.5^0.75, about 0.59.
            if (Scaler.PopValue > 0)
                CoFactor.Value = Math.Pow(Scaler.Value / Scaler.PopValue, Expo.Value);
            else
                CoFactor.Value = 1;

            base.CalcNorm();
        }
    }
}

/*
 * Maturation covariate whose CoFactor rises exponentially with postnatal age, from 1 - Fb at birth
 * toward 1, with Th setting the half-life of the rise.
 */
using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Tool class defining a post natal age driven maturation covariate using an Exponential model.")]
    public class XMatExpPna : XCovariate
    {
        [Description("Postnatal (chronological) age.")]
        public TVariable Pna = new TVariable("Age");

        [Description("Fractional decrease at birth compared to mature values.")]
        public TParameter Fb = new TParameter(TQuantity.Fraction.DefUnit, 0.25, false);

        [Description("Half-life of increase in volume.")]
        public TParameter Th = new TParameter(TQuantity.Age.DefUnit, 0.055, false);

        public override void Connect()
        {
            // Evaluates the factor starting from the initial value and stores the result as the
            // new initial value, so the connected CoFactor matches the current age.
            CoFactor.Value = CoFactor.Vini;
            CalcNorm();
            CoFactor.Vini = CoFactor.Value;
        }

        public override void CalcNorm()
        {
            // At Pna 0 the factor is 1 - Fb, e.g. 0.75 with the default Fb of 0.25, and it
            // approaches 1 as Pna grows when Th is positive.
            CoFactor.Value = 1 - Fb.Value * Math.Exp(-Pna.Value * TObject.ln2 / Th.Value);
            base.CalcNorm();
        }
    }
}

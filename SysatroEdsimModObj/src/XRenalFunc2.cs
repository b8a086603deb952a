/*
 * Computes a renal-function covariate from postmenstrual age and observed creatinine. CalcNorm
 * derives a reference creatinine from Pma, compares Ccr against it, and writes the resulting
 * factor to both CoFactor and RF before calling the base covariate calculation.
 */
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PatLib;

namespace Sysatro.Edsim.ModObj {
    [Description("Tool class defining a renal function covariate (alternative).")]
    public class XRenalFunc2 : XCovariate {
        [Description("Postmenstrual age.")]
        public TVariable Pma = new TVariable("Pma");

        [Description("Observed creatinine levels.")]
        public TIntVariable Ccr = new TIntVariable("Ccr");

        [Description("Relative renal function.")]
        public TTabVariable RF = new TTabVariable("RF");

        [Description("Reference creatinine level.")]
        public TVariable Cref = new TVariable(TQuantity.Conc.DefUnit, Patient.Standard.Ccr1, true);

        public XRenalFunc2() : base() {
            Cref.Unit = new TUnit(TQuantity.Conc.Units["µmol/L"]);
            Substance = new TSubstance("Creatinine", 113.12);
            FixedSubstance = true;
        }

        public override void CalcNorm() {
            // Pma must be positive, because Math.Log10 gives NaN for negative values and negative
            // infinity at zero.
            double lnval = -1.22839 + 0.6719 * Math.Log10(Pma.Value) +
                6.271017 * Math.Exp(-3.1094 * Pma.Value);
            Cref.Value = 10.0 * Math.Exp(lnval);
            // Both levels are divided by 10 before subtracting. When Ccr equals Cref the factor is
            // exp(0) = 1, and each 10 units above Cref multiplies it by exp(-0.649).
            double val = Math.Exp(-0.649 * (Ccr.Value / 10.0 - Cref.Value / 10.0));
            CoFactor.Value = val;
            RF.Value = val;
            base.CalcNorm();
        }
    }
}

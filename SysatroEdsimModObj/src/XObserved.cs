/*
 * Covariate tool whose CoFactor comes straight from an observed Factor. It either uses Factor as
 * it is or adds 1 to it, depending on Mode. Connect picks the matching procedure into a delegate,
 * which CalcNorm calls before the base calculation. Example: Factor 0.2 gives 0.2 in standard mode
 * and 1.2 in the alternative mode.
 */
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PatLib;
using Sysatro.Edsim.NumLib;
namespace Sysatro.Edsim.ModObj
{
    [Description("Tool class defining an observed covariate.")]
    public class XObserved : XCovariate
    {
        [Description("Factor.")]
        public TIntVariable Factor = new TIntVariable(TQuantity.None.DefUnit, 1);

        [Description("Operational mode.")]
        public TOptConstant Mode = new TOptConstant();

        #region local members
        /// <summary>
        /// Holds the procedure chosen at Connect, so CalcNorm does not have to test the mode on
        /// every step.
        /// </summary>
        ObjectProcHandler CalcNormProc;
        #endregion
        
        public XObserved()
        {
            // configure
            Mode.AddOption(0, "Standard"); // default 
            Mode.AddOption(1, "NonMem");
            // modify factor
            Factor.LogDist = false;
            // The mirrored range and linear distribution allow negative factors, which the
            // additive mode needs for factors below 1.
            Factor.MinValue = -Factor.MaxValue;
            // The standard procedure is set here so CalcNorm works even before Connect runs.
            CalcNormProc = CalcNormStandard;
        }

        public override void Connect()
        {
            switch (Mode.Option)
            {   // select norm procedure
                case "Standard":
                // Any option label other than the alternative one falls back to the standard
                // procedure.
                default:
                    CalcNormProc = CalcNormStandard; break;
                case "NonMem":
                    CalcNormProc = CalcNormNonMem; break;
            }
            // link
            CoFactor.Value = CoFactor.Vini;
            // compute
            CalcNorm();
            // store
            CoFactor.Vini = CoFactor.Value;
        }

        public override void CalcNorm()
        {
            CalcNormProc();
            base.CalcNorm();
        }

        private void CalcNormStandard()
        {
            CoFactor.Value = Factor.Value;
        }

        private void CalcNormNonMem()
        {
            CoFactor.Value = 1 + Factor.Value;
        }
    }
}

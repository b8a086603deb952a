/*
 * Abstract base for covariate tools that expose a multiplicative CoFactor, flagged as a covariate
 * on construction, and a chaining parameter ExFactor.
 */
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.PatLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Covariate base class.")]
    [Target(typeof(XCovariate))]
    [Direction(EDirection.None)]
    [NoInstance()]
    [Source(typeof(BPatient), typeof(XCovariate))]
    [MaxInOut(0, 0)]
    public abstract class XCovariate : BTool, ICovariate
    {
        [Description("Covariate factor.")]
        public TVariable CoFactor = new TVariable(TQuantity.None.DefUnit, 1, true);
        [Description("Covariate chaining factor.")]
        public TParameter ExFactor = new TParameter(TQuantity.None.DefUnit, 1, false);

        public XCovariate() : base()
        {
            CoFactor.Covar = true;
        }

        public override void Final()
        {
            // ExFactor is reset to the neutral 1 here, which discards any value set before Final.
            ExFactor.Value = 1;
        }

        public override void CalcNorm()
        {
            // Subclasses set CoFactor first and then call this, so ExFactor is applied once per
            // call, e.g. 0.8 with ExFactor 0.5 gives 0.4.
            CoFactor.Value *= ExFactor.Value;
        }
    }
}

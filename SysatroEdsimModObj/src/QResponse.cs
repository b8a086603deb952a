using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Generic response E in a volume V; in the fixed mode (3) E stays at its start value E0.
    /// </summary>
    [Description("Generic response compartment object (defines E, V).")]
    [MaxInOut(0, 0)]
    [Target(typeof(QOutput), typeof(BTransfer), typeof(BOutput), typeof(BTool), typeof(BEffect))]
    public class QResponse : BCompartment
    {
        [Description("Response.")]
        public TDifVariable E = new TDifVariable(TQuantity.None.DefUnit, 0, false);

        [Description("Initial response.")]
        public TParameter E0 = new TParameter(TQuantity.None.DefUnit, 0);

        [Description("Volume of distribution.")]
        public TParameter V = new TParameter(new TUnit(TQuantity.Volume.DefUnit), 1);

        [Description("Operational mode.")]
        public TOptConstant Mode = new TOptConstant();

        public QResponse()
        {
            Mode.AddOption(0, "Free response");
            Mode.AddOption(3, "Fixed response");
            E.Observed = true;
        }

        public override void PreSim()
        {
            // Each run starts from E0, whatever value E reached in an earlier run.
            E.Value = E0.Value;
        }

        public override void CalcNorm()
        {
            // In fixed mode E is pinned back to E0 at every step; in mode 0 E is left as computed.
            if (Mode.Value == 3)
                E.Value = E0.Value;
        }
    }
}

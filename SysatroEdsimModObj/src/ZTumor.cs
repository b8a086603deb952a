/*
 * Defines a tumour compartment whose size R is a differential variable that is reset to R0 in
 * PreSim; the attributes list ZGrowth as its source type and elimination, feedback, tool and
 * effect objects as its targets.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Tumour whose size R grows by ZGrowth inputs and shrinks by ZElimination outputs.
    /// </summary>
    [Description("Tumor compartment object (defines R).")]
    [MaxInOut(0, 0)]
    [Source(typeof(ZGrowth))]
    [Target(typeof(ZElimination), typeof(ZFeedback), typeof(BTool), typeof(BEffect))]
    public class ZTumor : BCompartment
    {
        [Description("Tumor size.")]
        public TDifVariable R = new TDifVariable(TQuantity.None.DefUnit, 0, false);

        [Description("Initial tumor size.")]
        public TParameter R0 = new TParameter(TQuantity.None.DefUnit, 1);

        public ZTumor()
        {
            R.Observed = true;
        }

        public override void PreSim()
        {
            // Setting R here means each run starts from R0, not from the size left at the end of
            // the previous run.
            R.Value = R0.Value;
        }
    }
}

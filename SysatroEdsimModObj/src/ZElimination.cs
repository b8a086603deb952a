using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Tumor elimination output class (1st-order).
    /// </summary>
    [Description("Tumor elimination output class (1st-order).")]
    [Source(typeof(ZTumor))]
    [Target(typeof(IMonitor))]
    public class ZElimination : BOutput
    {
        /// <summary>
        /// Tumor size in source compartment.
        /// </summary> 
        [Description("Tumor size in source compartment.")]
        public TDifVariable Rx = new TDifVariable("R", ExtLocation.Source, true);

        /// <summary>
        /// Fractional elimination rate constant.
        /// </summary> 
        [Description("Fractional elimination rate constant.")]
        public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 0.1);

        /// <summary>
        /// Calculate the differential for this object.
        /// </summary>
        public override void CalcDiff()
        {
            // This is first-order shrinkage of the source tumour size. For example, k = 0.1 and
            // size 5 gives a change of -0.5 per unit time.
            Rx.Delta += -k.Value * Rx.Value;
        }
    }
}

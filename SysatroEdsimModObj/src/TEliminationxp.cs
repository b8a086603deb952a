using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Physiologic elimination output class (1st-order).
    /// </summary>
    [Description("Physiologic elimination output class (1st-order).")]
    [Source(typeof(IAmountVolume), typeof(TAbsorptionXP))]
    [Target(typeof(IMonitor))]
    [Direction(EDirection.Causal)]
    [MaxInOut(2)]
    public class TEliminationXP : TOutput
    {
        /// <summary>
        /// Clearance.
        /// </summary> 
        [Description("Clearance.")]
        public TParameter CL = new TParameter(new TUnit(TQuantity.Flow.DefUnit), 0.1);

        /// <summary>
        /// Fractional elimination rate constant.
        /// </summary> 
        [Description("Fractional elimination rate constant.")]
        public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 0.1, true);

        /// <summary>
        /// Hepatic blood flow.
        /// </summary> 
        [Description("Hepatic blood flow.")]
        public TParameter Qh = new TParameter(new TUnit(TQuantity.Flow.DefUnit), 80);

        /// <summary>
        /// Cumulative amount absorbed.
        /// </summary> 
        [Description("Cumulative amount absorbed.")]
        public TDifVariable A = new TDifVariable(TQuantity.Amount.DefUnit, 0);

        /// <summary>
        /// Hepatic concentration.
        /// </summary> 
        [Description("Hepatic concentration.")]
        public TVariable C = new TVariable(TQuantity.Conc.DefUnit, 0, true);

        /// <summary>
        /// Source concentration.
        /// </summary> 
        [Description("Source concentration.")]
        public TVariable Cx = new TVariable("C", ExtLocation.Source, true);

        /// <summary>
        /// Source input rate.
        /// </summary> 
        [Description("Source input rate.")]
        public TVariable Rx = new TVariable("R", ExtLocation.Source, true);

        /// <summary>
        /// Initialize a TEliminationXP object.
        /// </summary>
        public override void Final()
        {
            // Derived values are filled once before the run starts, so C, R and k are valid at
            // time zero.
            CalcNorm();
        }

        /// <summary>
        /// Calculate for each iteration.
        /// </summary>
        public override void CalcNorm()
        {
            // This is a steady-state liver balance. Inflow from absorption plus hepatic flow times
            // source concentration is divided by total outflow. For example, Rx = 0, Qh = 80, Cx =
            // 1 and CL = 20 gives C = 0.8.
            C.Value = (Rx.Value + Qh.Value * Cx.Value) / (Qh.Value + CL.Value);
            R.Value = CL.Value * C.Value;
            // k is reported only and falls back to zero for an empty source volume, to avoid
            // dividing by zero.
            if (Vx.Value != 0)
                k.Value = CL.Value / Vx.Value;
            else
                k.Value = 0;
        }

        /// <summary>
        /// Calculate the differential for this object.
        /// </summary>
        public override void CalcDiff()
        {
            // The source gains or loses by the hepatic concentration difference times flow.
            // Elimination itself is credited to Ae as R.
            Ax.Delta += Qh.Value * (C.Value - Cx.Value);
            Ae.Delta += R.Value;
        }
    }
}

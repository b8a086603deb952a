using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Elimination output class with auxilliary compartment (1st-order).
    /// </summary>
    [Description("Elimination output class with auxilliary compartment (1st-order).")]
    [Source(typeof(IAmountVolume), typeof(IInput))]
    [MaxInOut(2)]
    public class TEliminationX : TElimination, IAmount
    {
        /// <summary>
        /// Amount in auxilliary compartment.
        /// </summary> 
        [Description("Amount in auxilliary compartment.")]
        public TDifVariable A = new TDifVariable(TQuantity.Amount.DefUnit, 0);

        /// <summary>
        /// Construct a TEliminationX object.
        /// </summary>
        public TEliminationX()
        {
            // This is set in the constructor and again in Final, so base initialisation cannot
            // leave it cleared.
            Interactant = true;
            Ax.ExtInt = false;
        }

        /// <summary>
        /// Perform post-creation system dependent initializations. This method is called by the simulator
        /// after the model file has been processed and the total model demographics is known.
        /// </summary>
        public override void Final()
        {
            base.Final();
            // This is reapplied after base.Final, because the base may reset it.
            Interactant = true;
        }

        /// <summary>
        /// Calculate for each iteration.
        /// </summary>
        public override void CalcNorm()
        {
            base.CalcNorm();
            // The auxiliary amount A is eliminated with the same k as the source, so R covers both
            // compartments.
            R.Value += k.Value * A.Value;
        }

        /// <summary>
        /// Calculate the differential for this object.
        /// </summary>
        public override void CalcDiff()
        {
            // Both the auxiliary compartment and the source lose drug at rate k. Ae gains the
            // combined rate R, which keeps mass balanced.
            A.Delta += -k.Value * A.Value;
            Ax.Delta += -k.Value * Ax.Value;
            Ae.Delta += R.Value;
        }

        /// <summary>
        /// Calculate the rate of this object.
        /// </summary>
        /// <returns>Rate</returns>
        /// <param name="obj">Target object or null</param>
        public override double Rate(TObject obj)
        {
            // The rate seen by other objects is the source loss only. It is negative because it is
            // an outflow.
            return -k.Value * Ax.Value;
        }
    }
}

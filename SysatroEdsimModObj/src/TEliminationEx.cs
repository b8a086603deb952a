using System.Collections.Generic;
using System.Linq;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Extended elimination output class (1st-order).
    /// </summary>
    [Description("Extended elimination output class (1st-order).")]

    public class TEliminationEx : TElimination
    {
        /// <summary>
        /// Mass balance mode.
        /// </summary> 
        [Description("Mass balance mode.")]
        public TOptConstant Mass = new TOptConstant();

        /// <summary>
        /// This is only filled in Final when Mass is 1. In any other mode it stays null and is
        /// never read.
        /// </summary>
        private List<IRate> rates;

        /// <summary>
        /// Construct a TEliminationEx object.
        /// </summary>
        public TEliminationEx()
        {
            Mass.AddOption(0, "Normal");
            Mass.AddOption(1, "Total");
        }

        /// <summary>
        /// Perform post-creation system dependent initializations. This method is called by the simulator
        /// after the model file has been processed and the total model demographics is known.
        /// </summary>
        public override void Final()
        {
            // In Total mode, every other rate-producing object that is linked from the same source
            // amount and does not merely read it is collected once, after all links are known.
            if (Mass.Value == 1)
            {
                rates = (from lnk in Model.Links
                         where lnk.source == Ax.Object && lnk.target != this &&
                               lnk.target is IRate && lnk.target.Direction != EDirection.Causal
                         select lnk.target as IRate).ToList();
            }

            // The base Final runs after the list is built.
            base.Final();
        }

        /// <summary>
        /// Calculate for each iteration.
        /// </summary>
        public override void CalcNorm()
        {
            // The base first-order rate is computed first, then reduced by the other outflows.
            base.CalcNorm();

            if (Mass.Value == 1)
            {
                foreach (IRate rate in rates)
                {
                    // Each rate is subtracted, so that R reflects the net loss from the source in
                    // Total mode. The rates are taken in the sign convention IRate returns.
                    R.Value -= rate.Rate(null);
                }
            }
        }
    }
}

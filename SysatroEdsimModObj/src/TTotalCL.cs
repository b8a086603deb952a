using System;
using System.Collections.Generic;
using System.Linq;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Tool class for calcuating the total clearance fom the connected source compartment.
    /// </summary>
    [DescriptionAttribute("Tool class for calcuating the total clearance fom the connected source compartment.")]
    [TargetAttribute(typeof(IMonitor))]
    public class TTotalCL : BTool, IMonitor
    {
        #region Data
        /// <summary>
        /// Rate objects fed by the source compartment, rebuilt on each Connect.
        /// </summary>
        private readonly List<IRate> rates;

        /// <summary>
        /// Amount in Source compartment.
        /// </summary>
        [DescriptionAttribute("Amount in Source compartment.")]
        public TDifVariable Ax = new TDifVariable("A");

        /// <summary>
        /// Volume of source compartment.
        /// </summary>
        [DescriptionAttribute("Volume of source compartment.")]
        public TSymbol Vx = new TSymbol("V");

        /// <summary>
        /// Transport rate.
        /// </summary>
        [DescriptionAttribute("Transport rate.")]
        public TVariable R = new TVariable(TQuantity.Rate.DefUnit, 0);

        /// <summary>
        /// Fractional elimination rate constant.
        /// </summary>
        [DescriptionAttribute("Fractional elimination rate constant.")]
        public TVariable k = new TVariable(TQuantity.FRate.DefUnit, 0);

        /// <summary>
        /// Clearance.
        /// </summary>
        [DescriptionAttribute("Clearance.")]
        public TVariable CL = new TVariable(new TUnit(TQuantity.Flow.DefUnit), 0);
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public TTotalCL()
        {
            rates = new List<IRate>();
            // Excluded from population handling.
            NoPop = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Connect all variables.
        /// </summary>
        public override void Connect()
        {
            // The tool takes the substance of the source compartment.
            CopySubstance(Ax.Object, this);

            // Only directed rate links leaving the source add to elimination.
            var lnks = Ax.Object.Model.Links.Where(lnk 
                => lnk.source == Ax.Object && lnk.target.Direction != EDirection.None
                && lnk.target is IRate).ToList();
            // Cleared so a repeated Connect does not count a rate twice.
            rates.Clear();
            foreach (var lnk in lnks)
                rates.Add(lnk.target as IRate);
        }

        /// <summary>
        /// Normal calcuation of symbols.
        /// </summary>
        public override void CalcNorm()
        {
            R.Value = rates.Sum(r => r.Rate(Ax.Object));
            // An empty source gives division by zero; no guard is applied.
            k.Value = R.Value / Ax.Value;
            // For example R 10 per hour, A 100, V 50 gives k 0.1 per hour and CL 5.
            CL.Value = k.Value * Vx.Value;
        }

        #endregion

    }
}

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PatLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Species class.
    /// </summary>
    [Description("Species class.")]
    [Target(typeof(ICovariate))]
    [MaxInOut(0, 0)]
    public class TSpecies : BPatient, ICovariate
    {
        /// <summary>
        /// Age.
        /// </summary> 
        [Description("Age.")]
        public TVariable Age;

        /// <summary>
        /// Weight.
        /// </summary> 
        [Description("Weight.")]
        public TIntVariable Bw;

        /// <summary>
        /// Gender.
        /// </summary> 
        [Description("Gender.")]
        public TOptConstant Sex;

        /// <summary>
        /// Calculate for each iteration.
        /// </summary>
        public override void CalcNorm()
        {
            // Simulated time is converted at 8760 per year, which assumes Tsim is in hours. For
            // example, 4380 h adds 0.5 year to the starting age.
            Age.Value = Age.Vini + Sys.Tsim.Value / 8760.0;
        }

        /// <summary>
        /// Construct a TSpecies object.
        /// </summary>
        public TSpecies()
        {
            Age = new TVariable(TQuantity.Age.DefUnit, 1);
            Bw = new TIntVariable(TQuantity.Weight.DefUnit, 10);
            // The default sex is taken from the standard patient definition.
            Sex = new TOptConstant(TQuantity.None.DefUnit, (double)Patient.Standard.Sex);
        }
    }
}

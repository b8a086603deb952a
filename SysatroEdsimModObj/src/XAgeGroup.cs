using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Tool class defining covariates for different age groups.
    /// </summary>
    [DescriptionAttribute("Tool class defining covariates for different age groups.")]
    public class XAgeGroup : XCovariate 
    {
        #region Data
        /// <summary>
        /// Patient (postnatal) age.
        /// </summary>
        [DescriptionAttribute("Patient (postnatal) age.")]
        public TVariable Age = new TVariable("Age");

        /// <summary>
        /// Pregancy term (gestational age).
        /// </summary>
        [DescriptionAttribute("Pregancy term (gestational age).")]
        public TConstant Term = new TConstant("Term");

        /// <summary>
        /// Premature Neonate Factor.
        /// </summary>
        [DescriptionAttribute("Premature Neonate Factor.")]
        public TParameter FPreterm = new TParameter(TQuantity.None.DefUnit, 1, false);

        /// <summary>
        /// Full-Term Neonate Factor.
        /// </summary>
        [DescriptionAttribute("Full-Term Neonate Factor.")]
        public TParameter FNeonate = new TParameter(TQuantity.None.DefUnit, 1, false);

        /// <summary>
        /// Infant Factor.
        /// </summary>
        [DescriptionAttribute("Infant Factor.")]
        public TParameter FInfant = new TParameter(TQuantity.None.DefUnit, 1, false);

        /// <summary>
        /// Child Factor.
        /// </summary>
        [DescriptionAttribute("Child Factor.")]
        public TParameter FChild = new TParameter(TQuantity.None.DefUnit, 1, false);

        /// <summary>
        /// Adult Factor.
        /// </summary>
        [DescriptionAttribute("Adult Factor.")]
        public TParameter FAdult = new TParameter(TQuantity.None.DefUnit, 1, false);

        #endregion


        /// <summary>
        /// Ages are in years: 37 weeks is 37/52, about 0.71.
        /// </summary>
        const double week37 = 37d / 52d;
        /// <summary>
        /// One month is 1/12, about 0.083 years.
        /// </summary>
        const double month1 = 1d / 12d;

        /// <summary>
        /// Normal calcuation of symbols.
        /// </summary>
        public override void CalcNorm()
        {
            // Groups are checked in rising order, so each test implies the lower bound of the one
            // before; age up to one month counts as neonate.
            if (Age.Value <= month1)
            {
                // A term below 37 weeks marks a premature neonate.
                if (Term.Value < week37)
                    CoFactor.Value = FPreterm.Value;
                else
                    CoFactor.Value = FNeonate.Value;
            }
            else if (Age.Value < 2)
                CoFactor.Value = FInfant.Value;
            else if (Age.Value < 20)
                CoFactor.Value = FChild.Value;
            else
                CoFactor.Value = FAdult.Value;
            // The base class applies the chosen factor after it is set.
            base.CalcNorm();
        }
    }
}

using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModLib
{
    /// <summary>
    /// TSystem class contains the independent variable 'Tsim' (and optionally 'Tend'),
    /// as well as 'Level' variable
    /// </summary>

    public class TSystem : TObject
    {
        #region Public properties

        #region Public properties

        public TVariable LevelVariable { get; set; }

        public override string[] Props
        {
            get { return new string []{ "LevelVariable" };}
        }
        #endregion

        #endregion
        #region Public variables

        /// <summary>
        /// Independent time variable and end time, both in the default time unit and starting at
        /// zero.
        /// </summary>
        public TVariable Tsim = new TVariable(TQuantity.Time.DefUnit, 0, false);
        public TConstant Tend = new TConstant(TQuantity.Time.DefUnit, 0, false);

        #endregion

        /// <summary>
        /// Discrete form of Tsim, on the same scale as TObservation.Time.
        /// </summary>
        public long Time
        {
            get { return TimeUtils.DiscreteTime(Tsim.Value); }
        }

    }
}

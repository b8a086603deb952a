using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Tool class defining version requirements.
    /// </summary>
    [DescriptionAttribute("Tool class defining version requirements.")]
    [OneInstanceAttribute]
    public class TVersion : BTool
    {
        #region Data
        /// <summary>
        /// Minimal major version
        /// </summary>
        [DescriptionAttribute("Minimal major version")]
        public TConstant Major = new TConstant(TQuantity.None.DefUnit, 0);

        /// <summary>
        /// Minimal minor version
        /// </summary>
        [DescriptionAttribute("Minimal minor version")]
        public TConstant Minor = new TConstant(TQuantity.None.DefUnit, 0);

        /// <summary>
        /// Minimal build
        /// </summary>
        [DescriptionAttribute("Minimal build")]
        public TConstant Build = new TConstant(TQuantity.None.DefUnit, 0);

        /// <summary>
        /// Minimal revision
        /// </summary>
        [DescriptionAttribute("Minimal revision")]
        public TConstant Rev = new TConstant(TQuantity.None.DefUnit, 0);

        /// <summary>
        /// Created with major version
        /// </summary>
        [DescriptionAttribute("Created with major version")]
        public TConstant CMajor = new TConstant(TQuantity.None.DefUnit, 0,
            true);

        /// <summary>
        /// Created with minor version
        /// </summary>
        [DescriptionAttribute("Created with minor version")]
        public TConstant CMinor = new TConstant(TQuantity.None.DefUnit, 0,
            true);

        /// <summary>
        /// Created with build
        /// </summary>
        [DescriptionAttribute("Created with build")]
        public TConstant CBuild = new TConstant(TQuantity.None.DefUnit, 0,
            true);

        /// <summary>
        /// Created with revision
        /// </summary>
        [DescriptionAttribute("Created with revision")]
        public TConstant CRev = new TConstant(TQuantity.None.DefUnit, 0,
            true);
        #endregion

        #region Constructor and initialization
        /// <summary>
        /// Default constructor.
        /// </summary>
        public TVersion()
            : base()
        {
            // The substance "NA" is fixed, so this tool has no real substance of its own.
            Substance = new TSubstance("NA");
        }
        #endregion
    }
}

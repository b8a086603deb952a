using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Tool base class with event support.
    /// </summary>
    [DescriptionAttribute("Tool base class with event support.")]
    [NoInstanceAttribute]
    [TargetAttribute(typeof(IMonitor))]
    public class TToolEvents : TTool
    {
        #region Data
        /// <summary>
        /// Gate state (0 = off, 1 = on (default).
        /// </summary>
        [DescriptionAttribute("Gate state (0 = off, 1 = on (default).")]
        public TEvtConstant Eval = new TEvtConstant(TQuantity.None.DefUnit, 1, EvtConstantType.Eval);

        /// <summary>
        /// Start time.
        /// </summary>
        [DescriptionAttribute("Start time.")]
        public TEvtConstant Tnul = new TEvtConstant(TQuantity.Time.DefUnit, 
            0, EvtConstantType.Tnul);

        /// <summary>
        /// Gate state duration.
        /// </summary>
        [DescriptionAttribute("Gate state duration.")]
        public TEvtConstant Tdur = new TEvtConstant(TQuantity.Time.DefUnit, 
            1, EvtConstantType.Tdur);

        /// <summary>
        /// Gate state interval.
        /// </summary>
        [DescriptionAttribute("Gate state interval.")]
        public TEvtConstant Tint = new TEvtConstant(TQuantity.Time.DefUnit,
            24, EvtConstantType.Tint);

        /// <summary>
        /// Number of gate state changes.
        /// </summary>
        [DescriptionAttribute("Number of gate state changes.")]
        public TEvtConstant Nevt = new TEvtConstant(TQuantity.None.DefUnit, 1.0, EvtConstantType.Nevt);
        #endregion

        /// <summary>
        /// No action when the gate switches on; events are handled by derived tools.
        /// </summary>
        public override void EventOn()
        {
        }
    }
}

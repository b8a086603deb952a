using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// First-order absorption into the liver (TEliminationXP), which reads its rate R; the
    /// absorbed amount is counted in the liver's A.
    /// </summary>
    [Description("EV absorption input class (1st-order) with hepatic first pass.")]
    [Target(typeof(TEliminationXP))]
    public class TAbsorptionXP : TAbsorption
    {
    }
}

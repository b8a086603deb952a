using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Input that keeps an interactant object in step with the doses of another input; the data
    /// manager leaves the objects it feeds out of the routes it counts. No object class of this
    /// library derives from it yet.
    /// </summary>
    [NoInstance]
    public abstract class TInpSync : BInput
    {
    }
}

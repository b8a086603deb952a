using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    // Object kinds of a metabolic meta model, which the main window's meta-model merge looks for
    // by type: the compound function it merges, the compound metabolism it merges into, the
    // currents and curves it drops. No object class of this library derives from them yet.

    [NoInstance]
    public abstract class CompoFunc : BTool { }

    [NoInstance]
    public abstract class CompoMetab : BTool { }

    [NoInstance]
    public abstract class TMetaCurrent : BTool { }

    [NoInstance]
    public abstract class TMetaCurve : BTool { }

    [NoInstance]
    public abstract class TRefCurve : BTool { }
}

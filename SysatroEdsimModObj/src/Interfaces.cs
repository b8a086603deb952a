using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    // Markers that the link rules ([Source], [Target]) name: a class carrying one may be linked
    // where the marker is accepted.
    public interface IMonitor { }
    public interface ICovariate { }
    public interface IInput { }
    public interface IOutput { }
    public interface IAmount { }
    public interface IConcentration { }
    public interface IAmountVolume { }
    public interface ITissue { }

    /// <summary>
    /// An object that removes substance from its source at a rate.
    /// </summary>
    public interface IRate
    {
        double Rate(TObject obj);
    }
}

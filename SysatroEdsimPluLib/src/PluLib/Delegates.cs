/*
 * Delegate types for plugin events; load and build handlers take the work model by reference and
 * return a string.
 */
namespace Sysatro.Edsim.PluLib
{
    using Sysatro.Edsim.ModWrk;

    public delegate void ProgressEventHandler(PlugEventArgs e);
    public delegate void CommEventHandler(PlugEventArgs e);
    public delegate string LoadEventHandler(string xml, ref TWorkModel model);
    public delegate string BuildEventHandler(ref TWorkModel model, bool update);
    public delegate string StatusEventHandler(PlugEventArgs e);
}

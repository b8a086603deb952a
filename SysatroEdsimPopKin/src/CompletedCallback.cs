/*
 * Defines a callback type that takes no arguments and returns nothing.
 */
namespace Sysatro.Edsim.PopKin
{
    /// <summary>
    /// Handlers get no result or status, only the call itself.
    /// </summary>
    public delegate void Completed();
}

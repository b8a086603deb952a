/*
 * Adds no members; its type is what Target attributes name for direct linking.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Compartment object that can be directly connected to a source compartment without using a transfer object."), NoInstance]
    public abstract class TCompLinked : TCompartment
    {
    }
}

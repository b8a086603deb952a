/*
 * Builds a total-body compartment from every other compartment object in the model, leaving out
 * TBody instances. Its amount and volume are the sums of theirs. Connect must run before CalcNorm,
 * because CalcNorm walks the list that Connect builds.
 */
using System.Linq;

using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Total body compartment object."),
    MaxInOut(0, 0),
    Source(null),
    Target(typeof(BTool), typeof(BEffect))]
    public class TBody : TCompartment
    {
        private System.Collections.Generic.List<TCompartment> comps;

        public TBody()
        {
            // A and V are overwritten with sums on every CalcNorm, so they are not user-editable.
            A.ReadOnly = true;
            V.ReadOnly = true;
        }

        public override void Connect()
        {
            // Subclasses of TCompartment, such as sinks and portals, are also included in the
            // list.
            comps = Model.Objects.Values.Where(obj => obj is TCompartment && !(obj is TBody)).Select(obj => obj as TCompartment).ToList();
        }

        public override void CalcNorm()
        {
            A.Value = 0;
            V.Value = 0;
            foreach (var comp in comps)
            {
                A.Value += comp.A.Value;
                V.Value += comp.V.Value;
            }
            // The base step then derives C = A / V and Cu from the summed values.
            base.CalcNorm();
        }
    }
    
}

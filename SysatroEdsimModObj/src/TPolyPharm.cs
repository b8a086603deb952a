/*
 * Extends TPolyExp by copying its computed values into the model's compartments after the base
 * calculation. For suffixes 1 to 4 it looks up the first TCompartment whose name ends in that
 * digit. It writes the tool's matching C value as the concentration, and that value times the
 * matching volume as the amount. Missing compartments are skipped.
 */
using System.Linq;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PatLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Tool class representing a polyexponential model (extended version).")]
    public class TPolyPharm : TPolyExp
    {
        public override void CalcNorm()
        {
            base.CalcNorm(); // apply to weighing state variables
            // FirstOrDefault with an `as` cast gives null when no compartment matches, which the
            // null checks below rely on.
            var C1 = Model.Objects.Values.FirstOrDefault(obj => obj is TCompartment && obj.Name.EndsWith("1")) as TCompartment;
            var C2 = Model.Objects.Values.FirstOrDefault(obj => obj is TCompartment && obj.Name.EndsWith("2")) as TCompartment;
            var C3 = Model.Objects.Values.FirstOrDefault(obj => obj is TCompartment && obj.Name.EndsWith("3")) as TCompartment;
            var C4 = Model.Objects.Values.FirstOrDefault(obj => obj is TCompartment && obj.Name.EndsWith("4")) as TCompartment;
            if (C1 != null)
            {
                // The local C1 hides the inherited member C1, so `this.` is needed to read the
                // tool's value. Example: C1 = 2 and V1 = 5 give C = 2 and A = 10.
                C1.C.Value = this.C1.Value;
                C1.A.Value = this.C1.Value * V1.Value;
            }
            if (C2 != null)
            {
                C2.C.Value = this.C2.Value;
                C2.A.Value = this.C2.Value * V2.Value;
            }
            if (C3 != null)
            {
                C3.C.Value = this.C3.Value;
                C3.A.Value = this.C3.Value * V3.Value;
            }
            if (C4 != null)
            {
                C4.C.Value = this.C4.Value;
                C4.A.Value = this.C4.Value * V4.Value;
            }
        }
    }
}

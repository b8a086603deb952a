/*
 * Base tool whose monitored variable M defaults to concentration C in an attached object and which
 * adopts that object's substance on connect.
 */
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;

namespace Sysatro.Edsim.ModObj
{
    [Description("Tool base class defining concentration C as the default variable to be monitored.")]
    public class TTool : BTool
    {
        [Description("Monitored variable in attached object.")]
        public TVariable M = new TVariable("C", default(ExtLocation), false);

        public override void Connect()
        {
            CopySubstance(M.Object, this); // Take over substance, but not children
        }
    }
}

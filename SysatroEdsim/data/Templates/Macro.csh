using System;
using System.Linq;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.NumLib.Fitting;

namespace Sysatro.Edsim.Model
{
    public class %Name% : TWorkModel
    {
        // Objects

        // Connect objects
        public override void Connect()
        {
        }

        // Pre-connect initialization
        public override void Init()
        {
        }

        // Simulator settings initialization
        public override void InitSim(SimSet settings)
        {
        }

        // Fitter settings initialization
        public override void InitFit(FitSet settings)
        {
        }
    }
}

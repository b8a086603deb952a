/*
 * Holds the step counts, step-size extremes and CPU time that Simulator records for one run.
 */
using System;

namespace Sysatro.Edsim.ModSim
{
    public sealed class Stats
    {
        public double dXmin;
        public double dXmax;
        public long   dXnum;
        public long   dXdec;

        public long   CPUtime;

        public void Initialize(SimSet settings)
        {
            dXnum = 0;
            dXdec = 0;
            dXmin = 0;
            dXmax = 0;
            // For integrating methods, min and max start at the opposite extremes so the first
            // accepted step sets both.
            if (settings.IntMethod != IntMethod.NONInt)
            {
                dXmin = Double.MaxValue;
                dXmax = Double.MinValue;
            }
        }

    }
}

/*
 * Rescales the standard deviation factor of every observation of an observed, non-TIntVariable
 * variable before fitting. There are two fitted options: a constant scale GammaSD, and a time
 * weighting in which older observations get a larger SD, rising by a factor of √2 for each
 * WeightTH time units before the latest observation. The latest observation time T and decay
 * constant K are computed fresh on each Reset.
 */
using System;
using System.Linq;
using Sysatro.Edsim.ModLib;
namespace Sysatro.Edsim.ModObj
{
    [Description("Tool base class defining extended weighting function used in fitting.")]
    public class TExtWeighting : BTool
    {
        double T, K;
        [Description("Time independent SD Scaling factor.")]
        public TParameter GammaSD = new TParameter(new TUnit(TQuantity.None.DefUnit), 1);
        [Description("Time dependent SD scaling factor.")]
        public TParameter WeightTH = new TParameter(new TUnit(TQuantity.Time.Units["day"]), 10);
        public TExtWeighting()
        {
            GammaSD.Weight = WeightTH.Weight = true;
        }
        public override void Reset()
        {
            // If neither parameter is fitted, Reset returns early and leaves every FactorSD as it
            // was.
            if (!GammaSD.Fitted && !WeightTH.Fitted) return;
            // determine dependent factors
            K = T = 0;
            var Data = Model.Observations.Where(obs => obs.Variable.Observed && !(obs.Variable is TIntVariable)).ToList();
            foreach (var obs in Data) T = Math.Max(T, obs.Tobs);
            // K is the decay constant whose half-life is WeightTH; with WeightTH = 0 or less, K
            // stays 0.
            if (WeightTH.Value > 0) K = Math.Log(2) / WeightTH.Value;
            // scale SD
            foreach (var obs in Data)
            {
                // Resetting to 1 on every pass stops factors from compounding over repeated Reset
                // calls.
                obs.FactorSD = 1; // always as this is cumulative...
                if (GammaSD.Fitted && GammaSD.Value > 0) // sd adjustment
                    obs.FactorSD = GammaSD.Value;
                if (WeightTH.Fitted && WeightTH.Value > 0) // sd weighting
                    obs.FactorSD = obs.FactorSD / Math.Sqrt(Math.Exp(-K * (T - obs.Tobs)));
            }
        }
    }
}

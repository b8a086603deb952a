/*
 * Holds one measured data point of a variable: its time, measured value, predicted value and
 * spreads. All are stored in standard units, and the Unit* wrappers convert through the variable's
 * unit, or through the system's Tsim for the time. Execute records the prediction during a run,
 * and CompareTo orders observations by discrete time so lists of them can be sorted.
 */
using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModLib
{
    public class TObservation : IComparable
    {
        public double Value { get; set; }
        public double Vpred { get; set; }
        public double Vuser { get; set; }
        public double Sdev { get; set; }
        public double Sfit { get; set; }
        public double Weight { get; set; }
        public double FactorSD { get; set; }

        public TVariable Variable { get; set; }
        public bool Exclude { get; set; }

        public double UnitValue
        {
            get { return TSymbol.UsrUnitValue(Variable, Value); }
            set { Value = TSymbol.StdUnitValue(Variable, value); }
        }
        public double UnitVpred
        {
            get { return TSymbol.UsrUnitValue(Variable, Vpred); }
            set { Vpred = TSymbol.StdUnitValue(Variable, value); }
        }
        public double UnitSdev
        {
            get { return TSymbol.UsrUnitValue(Variable, Sdev); }
            set { Sdev = TSymbol.StdUnitValue(Variable, value); }
        }
        public double UnitSfit
        {
            get { return TSymbol.UsrUnitValue(Variable, Sfit); }
            set { Sfit = TSymbol.StdUnitValue(Variable, value); }
        }
        
        public double UnitTobs
        {
            // Needs Variable.Sys to be set, because the time unit comes from the system's Tsim
            // symbol.
            get { return TSymbol.UsrUnitValue(Variable.Sys.Tsim, Tobs); }
            set { Tobs = TSymbol.StdUnitValue(Variable.Sys.Tsim, value); }
        }
        /// <summary>
        /// Setting Tobs also recomputes the discrete Time that CompareTo uses, so both stay in step
        /// only when written through this setter.
        /// </summary>
        public double Tobs { get { return tobs; } set { tobs = value; time = TimeUtils.DiscreteTime(tobs); } }
        public long Time { get { return time; } }

        double tobs;
        long time;

        public TObservation(TVariable var)
        {
            Variable = var;
            Value = 0;
            FactorSD = 1;
        }

        public override string ToString()
        {
            return string.Format("Time = {0} \nValue = {1} \nUnitValue = {2}", Tobs, Value, UnitValue);
        }

        public void Execute()
        {
            // The index advances before Variable.Value is read, because a TIntVariable's Value
            // depends on ObservationIndex. Swapping the two steps would record the value of the
            // previous interval.
            if (Variable is TIntVariable)
            {
                TIntVariable intVar = (TIntVariable)Variable;
                intVar.ObservationIndex++;
            }

            Vpred = Variable.Value;
        }
        

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // TObservation Observations are sorted in time.
            TObservation obs = (TObservation)obj;
            // The cast above throws for an argument that is not a TObservation. Ordering looks
            // only at the discrete Time and then at the Tsim rule below.
            if (Time > obs.Time)
                return 1;
            if (Time < obs.Time)
                return -1;
            // Tsim observations sort first among equal times; two Tsim observations at one time
            // compare as equal.
            bool isTsim = Variable.FullName == "Sys.Tsim";
            bool otherTsim = obs.Variable.FullName == "Sys.Tsim";
            if (isTsim && !otherTsim)
                return -1;
            if (otherTsim && !isTsim)
                return 1;
            return 0;
        }

        #endregion

        public double AssaySD(double y)
        {
            return Variable.AssaySD(y);
        }
    }
}

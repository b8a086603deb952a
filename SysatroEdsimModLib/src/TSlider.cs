/*
 * Maps a symbol's value onto a slider with a Min–Max range on a linear or logarithmic scale,
 * converting between the value and an integer percentage. Assigning Symbol resets the range and
 * Evt. For event constants, reading or writing Value first applies the event at index Evt, so even
 * Init's read of Value applies event 0.
 */
using System;
using System.Linq;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.ModLib
{
    public class TSlider
    {
        TSymbol _symbol;

        public int Evt;
        public bool Log;
        public double Min;
        public double Max;
        
        #region Properties

        public TSymbol Symbol
        {
            get { return _symbol; }
            set { _symbol = value; Init(); }
        }

        #endregion

        public void Validate(bool useVal = true)
        {
            if (Min > Max)
                MathExt.Swap(ref Min, ref Max);
                
            // With useVal the range widens to include Value. Otherwise Value is clamped into the
            // range, which writes back to the symbol.
            if (useVal) {
                if (Value < Min)
                    Min = Value;
                if (Value > Max)
                    Max = Value;
            }
            else {
                if (Value < Min) Value = Min;
                if (Value > Max) Value = Max;
            }

            if (Log) {
                // The log scale is turned off when either bound is 0, since the percentage maths
                // takes Log10 of Min and Max/Min.
                if (Min == 0 || Max == 0)
                    Log = false;
            }

            // Evt is capped at Events.Count, not Count-1. At that value the event steps in
            // GetSymbolValue and SetSymbolValue are skipped, and the setter writes nothing.
            if (Evt > Symbol.Object.Events.Count)
                Evt = Symbol.Object.Events.Count;
        }

        public double Value
        {
            get { return GetSymbolValue(); }
            set { SetSymbolValue(value); }
        }

        public int Percent
        {
            get { return GetPercentage(); }
            set { SetPercentage(value); }
        }

        void Init()
        {
            Evt = 0;
            double val = Value;
            int exp = 0;
            int sign = 1;
            if (val != 0) {
                exp = (int)Math.Log10(Math.Abs(val));
                sign = Math.Sign(val);
            }
            // The bounds span four decades around the value. For 250, exp is 2, giving Min 1 and
            // Max 10000. For 0.05, the cast truncates toward zero to exp -1, giving Min 0.001 and
            // Max 10. For 0, the range is 0.01 to 100.
            Min = Math.Pow(10, sign * (exp - 2));
            Max = Math.Pow(10, sign * (exp + 2));
            Log = Symbol.LogDist;
            

            if (Symbol is TEvtConstant) {
                Log = false;
                switch (Symbol.Name[0]) {
                    case 'D':
                        Min = 0;
                        Max = 1000;
                        break;

                    case 'N':
                        Min = 1;
                        Max = 100;
                        break;

                    case 'T':
                        Min = 0;
                        Max = 100;
                        break;
                }
            }
        }


        double GetSymbolValue()
        {
            if (Symbol is TEvtConstant && Evt < Symbol.Object.Events.Count) {
                TEvent evt = Symbol.Object.Events[Evt];
                Symbol.Object.SetEvent(evt, true);
            }
            return Symbol.UnitValue;
        }

        void SetSymbolValue(double value)
        {
            if (Symbol is TEvtConstant) {
                if (Evt < Symbol.Object.Events.Count) {
                    TEvent evt = Symbol.Object.Events[Evt];
                    Symbol.Object.SetEvent(evt, true);
                    Symbol.UnitValue = value;
                    Symbol.Object.GetEvent(evt, true);
                    Symbol.Object.SetEvent(evt, true);
                }
            }
            else {
                Symbol.UnitValue = value;
            }
        }

        int GetPercentage()
        {
            int perc;

            if (!Log)
                perc = (int)((Value - Min) * 100 / (Max - Min));
            else
                perc = (int)(Math.Log10(Value / Min) * 100 / Math.Log10(Max / Min));
            return perc;
        }

        void SetPercentage(int perc)
        {
            if (!Log)
                Value = Min + perc * (Max - Min) / 100;
            else
                Value = Math.Pow(10, Math.Log10(Min) + perc * Math.Log10(Max / Min) / 100);
        }
    }
}

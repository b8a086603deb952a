/*
 * Extends TVariable with a step size, peak and steady-state detection flags, and a steady-state
 * measure. The measure compares the current Value with the one seen on the previous
 * TrackSteadyState call. The two flags join the property list only when the variable is not
 * external.
 */
using System;
using System.Linq;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.ModLib
{
	public class TDifVariable : TVariable
	{
        #region Public properties

        public override string[] Props
        {
            get {
                if (ExtName == "") {
                    string[] s = new string[]{ "DetectPeak", "DetectSS" };
                    return base.Props.Concat( s).ToArray();
                }
                else {
                    return base.Props;
                }
            }
        }

        public double Delta { get; set; }

        /// <summary>
        /// Delta in moles of the owner's substance.
        /// </summary>
        public double MolDelta
        {
            // MolWeight falls back to 1 when there is no substance or its weight is 0. Delta 36
            // with MolWeight 18 gives 2.
            get { return Delta / MolWeight; }
            set { Delta = value * MolWeight; }
        }

        public bool DetectPeak { get; set; }
        
        public bool DetectSS { get; set; }

        public bool NoErr { get; set; }

        public double pSS { get; set; }

        double Vold;
        #endregion

        #region Constructors
        public TDifVariable()
        {
            Init();
        }

        public TDifVariable(bool readOnly = false) : base(readOnly)
        {
            Init();
        }

        public TDifVariable(TUnit unit, double value, bool readOnly = false) : base(unit, value, readOnly)
        {
            Init();
        }

        public TDifVariable(string extname, ExtLocation extloc = ExtLocation.Source, bool extfix = true, bool? extint = null)
            : base(extname, extloc, extfix, extint)
        {
            Init();
        }
        #endregion

        void Init()
        {
            DetectPeak = false;
            DetectSS = false;
            NoErr = false;
        }

        public void TrackSteadyState()
        {
            if (Value != 0) {
                // pSS is 100 minus the relative change in percent, so Value 50 after 49 gives 98.
                // Vold starts at 0, so the first call with a nonzero Value gives 0. A change above
                // 100% makes pSS negative.
                pSS = 100 - Math.Abs((Value - Vold) / Value) * 100;
                }
             else {
                pSS = 0;
                }
            Vold = Value;
        }
    }
}

/*
 * Model variables that keep measured observations alongside their stored value, in three layers.
 * TVariable holds the observations, the parameters of an assay error polynomial in the value,
 * unit-converted views of those parameters, and the lookup of a dependency through the owning
 * object. TIntVariable reads its value from the observations rather than from the stored value.
 * Its Value property uses an observation index set from outside, while ValueEx searches by time,
 * and both use either step or linear interpolation. TTabVariable instead maps simulated time onto
 * a table spread evenly over 0..Tend. These value reads and ResolveDependency dereference Object,
 * so it must be set first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.NumLib.Fitting;
using String = System.String;

namespace Sysatro.Edsim.ModLib
{
    /// <summary>
    /// Base class for both continuous and discrete variables
    /// </summary>
    public class TVariable : TSymbol
    {
        #region Public properties

        /// <summary>
        /// Set only by ResolveDependency to the last variable of the dependency chain, and only if
        /// that variable is a TDifVariable; otherwise it becomes null.
        /// </summary>
        public TDifVariable DependVar { get; private set; }
        
        public bool Observed { get; set; }
        public bool Fitted { get; set; }
        public bool Interval { get; set; }
        public IErrorModel ErrorModel { get; set; }
        public bool Covar { get; set; }

        public double Level { get; set; }     // Also known as bias or background or offset
        public double Sd0 { get; set; }       // Assay SD when y = 0
        /// <summary>
        /// Sd0 to Sd3 are the coefficients of y^0 to y^3 in AssaySD.
        /// </summary>
        public double Sd1 { get; set; }
        public double Sd2 { get; set; }
        public double Sd3 { get; set; }
        public EWeighting Weighting { get; set; }

        public List<TVariable> AuxVars { get; set; }

        /// <summary>
        /// Value in moles of the owner's substance.
        /// </summary>
        public double MolValue
        {
            // Divides by MolWeight, e.g. Value 360 with a substance MolWeight of 180 gives 2; with
            // no substance the value is returned unchanged.
            get { return Value / MolWeight; }
        }

        protected double MolWeight
        {
            // Falls back to 1 when there is no substance or its MolWeight is 0, so MolValue never
            // divides by zero.
            get { return Object != null && Object.Substance != null && Object.Substance.MolWeight != 0 ? Object.Substance.MolWeight : 1; }
        }

        /// <summary>
        /// Created empty by Init; AddObservation appends to it.
        /// </summary>
        public List<TObservation> Observations { get; set; }

        public double UnitLevel
        {
            get { return UsrUnitValue(this, Level); }
            set { Level = StdUnitValue(this, value); }
        }
        public double UnitSd0
        {
            get { return UsrUnitValue(this, Sd0); }
            set { Sd0 = StdUnitValue(this, value); }
        }
        /// <summary>
        /// Sd1 multiplies y in AssaySD, so it is a ratio between like units and passes through
        /// without conversion.
        /// </summary>
        public double UnitSd1
        {
            get { return Sd1; }
            set { Sd1 = value; }
        }
        /// <summary>
        /// AssaySD multiplies Sd2 by y squared, so the squared PowerUnit is applied on top of the
        /// normal conversion; the setter does the inverse, so a set followed by a get returns the
        /// same number.
        /// </summary>
        public double UnitSd2
        {
            get { return UsrUnitValue(this, Sd2) * PowerUnit(this, 2); }
            set { Sd2 = StdUnitValue(this, value) / PowerUnit(this, 2); }
        }
        public double UnitSd3
        {
            get { return UsrUnitValue(this, Sd3) * PowerUnit(this, 3); }
            set { Sd3 = StdUnitValue(this, value) / PowerUnit(this, 3); }
        }

        public override string[] Props
        {
            get {
                // Only variables without an external name expose the level, fitting and assay
                // properties; external ones show the base list alone.
                if (ExtName == "") {
                    string[] s = new string[]{
                        "UnitLevel", "Observed", "Fitted", "LogDist", "Weighting", "UnitSd0", "UnitSd1", "UnitSd2", "UnitSd3" };
                    return base.Props.Concat(s).ToArray();
                }
                else {
                    return base.Props;
                }
            }
        }
        #endregion

        #region LevelProcButtons
        public event LevelProcHandler LevelProc;
        #endregion

        #region Constructors
        public TVariable()
        {
            Init();
        }

        public TVariable(bool readOnly = false) : base(readOnly)
        {
            Init();
        }

        public TVariable(TUnit unit, double value, bool readOnly = false) : base(unit, value, readOnly)
        {
            Init();
        }
        public TVariable(TUnit unit, double value, string dependName, bool readOnly = false) : this(unit, value, readOnly)
        {
            this.dependName = dependName;
        }

        public TVariable(string extname, ExtLocation extloc = ExtLocation.Source, 
            bool extfix = true, bool? extint = null) : base(extname, extloc, extfix, extint)
        {
            Init();
        }

        /// <summary>
        /// Every constructor runs this, so Observations and AuxVars are never null after
        /// construction and Weighting starts at WLSS.
        /// </summary>
        void Init()
        {
            Observed = false;
            Covar = false;
            Level = 0;
            dependName = "";
            Weighting = EWeighting.WLSS;

            Observations = new List<TObservation>();
            AuxVars = new List<TVariable>();
        }
        #endregion

        #region LevelProcButtons
        /// <summary>
        /// Raises LevelProc with the direction; does nothing when no handler is attached.
        /// </summary>
        public void Trigger(bool up)
        {
            if (LevelProc != null)
                LevelProc(up);
        }

        /// <summary>
        /// Drops every subscriber at once.
        /// </summary>
        public void ClearLevelProc()
	    {
		    LevelProc = null;
	    }
        #endregion

        #region Dependency
        string dependName = "";

        /// <summary>
        /// Looks in the object's own Variables first, then in its Externals, where the symbol must
        /// be a TVariable; if neither has the name, DependVar is left as it was.
        /// </summary>
        public void ResolveDependency()
        {
            TVariable v = null;
            if (Object.Variables.ContainsKey(dependName))
                v = Object.Variables[dependName];
            else if (Object.Externals.ContainsKey(dependName))
                v = Object.Externals[dependName].ExtSymbol as TVariable;

            if (v != null) {
                // Follows the chain to its end, e.g. if the name gives B and B.DependVar is C with
                // no further link, DependVar becomes C.
                while (v.DependVar != null)
                    v = v.DependVar;
                DependVar = v as TDifVariable;
            }
        }
        #endregion

        #region Observations (also known as measurements)
        /// <summary>
        /// Each row holds (time, value) in user units; the list is sorted once after all rows are
        /// added, whereas the single-point overload does not sort.
        /// </summary>
        public void AddObservation(double[,] args)
        {
            for (int i = 0; i < args.GetLength(0); i++)
                AddObservation(args[i, 0], args[i, 1]);
            Observations.Sort();
        }
        
        /// <summary>
        /// With userUnit the unit-converting properties are set; otherwise time and value are
        /// stored as given.
        /// </summary>
        public TObservation AddObservation(double time, double value, bool userUnit = true)
        {
            TObservation obs = new TObservation(this);
            if (userUnit) {
                obs.UnitTobs = time;
                obs.UnitValue = value;
            }
            else {
                obs.Tobs = time;
                obs.Value = value;
            }
            Observations.Add(obs);
            return obs;
        }
        #endregion

        #region Assay

        /// <summary>
        /// Returns the reproducibility of the assay.
        /// </summary>
        public double AssaySD(double y)
        {
            // Cubic in y, e.g. Sd0 0.1, Sd1 0.05 and the others 0 give 0.1 + 0.5 = 0.6 at y = 10.
            double sd = 0;
            sd += Sd0;
            sd += Sd1 * y;
            sd += Sd2 * y * y;
            sd += Sd3 * y * y * y;
            return sd;
        }
        #endregion

        /// <summary>
        /// Unit factor times the substance MolWeight for molar units, raised to the power exp; exp
        /// values other than 2 or 3 give the first power, e.g. factor 0.001 and MolWeight 180 give
        /// 0.18, or 0.0324 for exp 2.
        /// </summary>
        private static double PowerUnit(TSymbol symbol, int exp = 1)
        {
            double sub = 1.0;
            double fac = symbol.Unit.Factor;
            if (symbol.Unit.IsMolar && symbol.Object != null && symbol.Object.Substance != null)
                sub = symbol.Object.Substance.MolWeight;
            double total = sub * fac;
            if (exp == 2)
                total *= total;
            else if (exp == 3)
                total = total * total * total;
            return total;
        }
    }

    public class TIntVariable : TVariable
    {
        LinearEquation LinEqu = new LinearEquation();
        public List<TObservation> IntObservations { get; set; }

        public int ObservationIndex { get; set; }
        public bool NoInt { get; set; }

        /// <summary>
        /// ObservationIndex i means the current time lies between observations i-1 and i; 0 gives
        /// the first value, Count gives the last, and a negative index or no observations gives the
        /// stored value.
        /// </summary>
        public override double Value
        {
            get {
                if (ObservationIndex < 0)
                    return base.Value;

                if (IntObservations.Count == 0)
                    return base.Value;
                        
                if (ObservationIndex == 0)
                    return IntObservations[0].Value;

                if (ObservationIndex == IntObservations.Count)
                    return IntObservations[IntObservations.Count-1].Value;

                if (NoInt) {
                    return IntObservations[ObservationIndex - 1].Value;
                }
                else {
                    double ta = IntObservations[ObservationIndex - 1].Tobs;
                    double ya = IntObservations[ObservationIndex - 1].Value;
                    double tb = IntObservations[ObservationIndex].Tobs;
                    double yb = IntObservations[ObservationIndex].Value;
                    double tsim = Object.Model.Sys.Tsim.Value;
                    // Line through the two neighbours evaluated at Tsim, e.g. (0, 2) and (10, 6)
                    // give 4 at Tsim 5.
                    return LinEqu.CalcParms(ta, ya, tb, yb).Y(tsim);
                }
            }
        }

        /// <summary>
        /// Clamps to the first or last value outside the observed span; at a time shared by two
        /// intervals the earlier interval wins, so NoInt returns the value of the observation
        /// before it.
        /// </summary>
        public double ValueEx(double Tsim)
        {
            if (IntObservations.Count == 0)
                return base.Value;

            if (Tsim <= IntObservations[0].Tobs)
                return IntObservations[0].Value;

            if (Tsim >= IntObservations[IntObservations.Count - 1].Tobs)
                return IntObservations[IntObservations.Count - 1].Value;

            for (int i = 1; i < IntObservations.Count; i++) {
                if (Tsim >= IntObservations[i - 1].Tobs && Tsim <= IntObservations[i].Tobs) {
                    if (NoInt) {
                        return IntObservations[i - 1].Value;
                    }
                    else {
                        double ta = IntObservations[i - 1].Tobs;
                        double ya = IntObservations[i - 1].Value;
                        double tb = IntObservations[i].Tobs;
                        double yb = IntObservations[i].Value;
                        return LinEqu.CalcParms(ta, ya, tb, yb).Y(Tsim);
                    }
                }
            }

            // Reached only when no interval encloses Tsim, e.g. with observations out of time
            // order.
            return base.Value;
        }
        #region Constructors

        public TIntVariable()
        {
            Init();
        }

        public TIntVariable(bool readOnly = false) : base(readOnly)
        {
            Init();
        }

        public TIntVariable(TUnit unit, double value, bool readOnly = false) : base(unit, value, readOnly)
        {
            Init();
        }

        public TIntVariable(string extname, ExtLocation extloc = ExtLocation.Source, bool extfix = true, bool? extint = null)
            : base(extname, extloc, extfix, extint)
        {
            Init();
        }
        #endregion

        void Init()
        {
            ObservationIndex = -1;
            NoInt = false;
            // Starts as the same list object as Observations, so additions show up here until
            // ResetObservations builds a separate list.
            IntObservations = Observations;
        }

        /// <summary>
        /// Rebuilds the list without excluded observations; this filtered copy does not see later
        /// additions until the next reset, and an empty Observations list is shared again.
        /// </summary>
        public void ResetObservations(bool clearObservations = false)
        {
            if (clearObservations) {
                Observations.Clear();
            }
            
            if (Observations.Count > 0)
                IntObservations =  
                    (from observation in Observations 
                        where !observation.Exclude 
                     select observation).ToList();
            else
                IntObservations = Observations;
        }
    }

    public class TTabVariable : TIntVariable
    {
        /// <summary>
        /// Values spread evenly from time 0 at index 0 to Tend at the last index.
        /// </summary>
        public double[] Table;

        public override double Value
        {
            get {
                // A missing table or a Tend of 0 falls back to the observation-based value, which
                // also avoids dividing by zero.
                if (Table == null || Object.Model.Sys.Tend.Value == 0)
                    return base.Value;
                // Position in the table, e.g. Tsim 5, Tend 10 and 5 entries give 2.0, so Table[2].
                double tab = Object.Model.Sys.Tsim.Value / Object.Model.Sys.Tend.Value * (Table.Length - 1);
                // Integer part picks the lower entry and the fraction weights the step to the
                // next, e.g. Tsim 3, Tend 10 and 5 entries give 1.2, so Table[1] + 0.2 * (Table[2]
                // - Table[1]).
                int up = (int)tab;
                double low = tab - up;

                // Negative times hold the first entry.
                if (tab <= 0)
                    return Table[0];

                // From Tend on, the last entry holds.
                if (tab >= Table.Length - 1)
                    return Table[Table.Length - 1];
                return  Table[up] + low * (Table[up + 1] - Table[up]);
            }
        }

        #region Constructors

        public TTabVariable()
        {
            Init();
        }

        public TTabVariable(bool readOnly = false) : base(readOnly)
        {
            Init();
        }

        public TTabVariable(TUnit unit, double value, bool readOnly = false) : base(unit, value, readOnly)
        {
            Init();
        }

        public TTabVariable(string extname, ExtLocation extloc = ExtLocation.Source, bool extfix = true, bool? extint = null)
            : base(extname, extloc, extfix, extint)
        {
            Init();
        }
        #endregion

        void Init()
        {
        }
    }
}

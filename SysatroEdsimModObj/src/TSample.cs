/*
 * Samples M at scheduled observation times and tracks, for each dose, the value just before the
 * dose and the minimum and maximum reached afterwards, with their times after the dose. PreSim
 * builds a time-ordered queue of observations on Vobs, creating one per On or RunOn event if the
 * model has none, and must run before Output. Output receives an OutType: PreOn counts doses and
 * drops stale observations, PostOn sets the dose start tdos and restarts the extremes, and Obs
 * only checks the queue head for a sample. An Ndos above zero limits tracking to that one dose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Tool class for sampling a monitored variable.
    /// </summary>
    [DescriptionAttribute("Tool class for sampling a monitored variable.")]
    public class TSample : TTool
    {
        #region Data
        /// <summary>
        /// Sample value.
        /// </summary>
        [DescriptionAttribute("Sample value.")]
        public TVariable Vobs = new TVariable(TQuantity.None.DefUnit, 0);

        /// <summary>
        /// Event value.
        /// </summary>
        [DescriptionAttribute("Event value.")]
        public TVariable Vevt = new TVariable(TQuantity.None.DefUnit, 0);

        /// <summary>
        /// Minimum value.
        /// </summary>
        [DescriptionAttribute("Minimum value.")]
        public TVariable Min = new TVariable(TQuantity.None.DefUnit, 0);

        /// <summary>
        /// Maximum value.
        /// </summary>
        [DescriptionAttribute("Maximum value.")]
        public TVariable Max = new TVariable(TQuantity.None.DefUnit, 0);

        /// <summary>
        /// Dose number (0 is all doses).
        /// </summary>
        [DescriptionAttribute("Dose number (0 is all doses).")]
        public TConstant Ndos = new TConstant(TQuantity.Time.DefUnit, 0);

        /// <summary>
        /// Sample time.
        /// </summary>
        [DescriptionAttribute("Sample time.")]
        public TConstant Tobs = new TConstant(TQuantity.Time.DefUnit, 0);

        /// <summary>
        /// Time of minimum.
        /// </summary>
        [DescriptionAttribute("Time of minimum.")]
        public TVariable Tmin = new TVariable(TQuantity.Time.DefUnit, 0);

        /// <summary>
        /// Time of maximum.
        /// </summary>
        [DescriptionAttribute("Time of maximum.")]
        public TVariable Tmax = new TVariable(TQuantity.Time.DefUnit, 0);
        #endregion

        #region Private data
        /// <summary>
        /// Start time of the current dose event, set at PostOn; Tmin and Tmax are measured from it.
        /// </summary>
        private double tdos;
        /// <summary>
        /// Count of dose events seen so far, reset in PreSim and raised at each PreOn that passes
        /// the input check.
        /// </summary>
        private int idos;
        /// <summary>
        /// Observations on Vobs in time order; the head is the next sample time that Output matches
        /// against.
        /// </summary>
        private Queue<TObservation> qobs;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public TSample()
            : base()
        {
            Vevt.Interval = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Connect variables.
        /// </summary>
        public override void Connect()
        {
            base.Connect();

            // Without M or its unit, the outputs keep the dimensionless default unit from their
            // initializers.
            if (M != null && M.Unit != null)
            {
                // Each output gets its own TUnit built from M's unit, while Tmin and Tmax keep
                // their time unit.
                Vobs.Unit = new TUnit(M.Unit);
                Vevt.Unit = new TUnit(M.Unit);
                Min.Unit = new TUnit(M.Unit);
                Max.Unit = new TUnit(M.Unit);
            }
        }

        /// <summary>
        /// Postrecursive initializaton of simulation.
        /// </summary>
        public override void PreSim()
        {
            var qlist = new List<TObservation>();
            idos = 0;
            // Observations already defined on Vobs are reused as they are; only when there are
            // none is one generated per On or RunOn event.
            if (!Model.Observations.Any(obs => obs.Variable == Vobs))
            {
                // The last On or RunOn event is exempt from the interval check below, so its
                // sample always falls Tobs after its start.
                var lastevent = Model.Events.LastOrDefault(evt =>
                    evt.Type == EventType.On || evt.Type == EventType.RunOn);
                foreach (var evt in Model.Events)
                {
                    if (evt.Type != EventType.On && evt.Type != EventType.RunOn)
                        continue;
                    var toff = Tobs.Value;
                    // A sample that would land beyond a non-last event's repeat interval is moved
                    // to the event start. Example: Tobs 30 and Tint 24 give a sample at Tnul on a
                    // non-last event, but at Tnul + 30 on the last one.
                    if (evt != lastevent && evt.Tint > 0 && Tobs.Value > evt.Tint)
                        toff = 0;
                    var obs = new TObservation(Vobs)
                    {
                        Tobs = evt.Tnul + toff
                    };
                    Model.Observations.Add(obs);
                    qlist.Add(obs);
                }
                // Sorting puts the observations in TObservation's order; Output expects the queue
                // head to be the earliest.
                Model.Observations.Sort();
                qlist.Sort();
            }
            else
            {
                qlist.AddRange(Model.Observations.Where(obs => obs.Variable == Vobs));
                qlist.Sort();
            }
            qobs = new Queue<TObservation>(qlist);
        }

        /// <summary>
        /// Set output variables based on monitored variable.
        /// </summary>
        /// <param name="outtype">output type</param>
        /// <param name="difvar">Difference state variable.</param>
        public override void Output(OutType outtype, TDifVariable difvar)
        {
            // PreOn refers to the event about to run at EventIndex; PostOn and Norm refer to the
            // one just run at EventIndex - 1. Obs leaves evt null.
            TEvent evt = null;
            if (outtype == OutType.PreOn)
                evt = Model.Events[Model.EventIndex];
            else if ((outtype == OutType.PostOn || outtype == OutType.Norm) && Model.EventIndex > 0)
                evt = Model.Events[Model.EventIndex - 1];
            var input = (evt != null) ? evt.Object as TInput : default(TInput);
            // An event whose object is not a TInput is not a dose, so the whole call is ignored; a
            // null evt passes.
            if ((evt != null) & (input == null))
                return;

            // Simulation time is made discrete so it can be compared exactly with observation
            // times.
            var nsim = TimeUtils.DiscreteTime(Sys.Tsim.Value);
            switch (outtype)
            {
                case OutType.PreOn:
                    idos += 1;
                    // Observations earlier than the dose are discarded; this is the only place the
                    // queue shrinks, so a head stays until the next dose.
                    while (qobs.Count > 0 && qobs.Peek().Time < nsim)
                        qobs.Dequeue();
                    break;
                case OutType.PostOn:
                    // PostOn follows the dose event, so this event's start becomes the reference
                    // for times after dose.
                    tdos = evt.Tnul;
                    break;
            }
            // Example with Ndos 2: at the PreOn of dose 3 (idos 3), one last minimum check closes
            // dose 2. After that, every call returns because idos is no longer 2.
            if (Ndos.Value > 0)
            {
                // New minimum for past dose
                if (outtype == OutType.PreOn && idos == Ndos.Value + 1)
                {
                    if (M.Value < Min.Value)
                    {
                        Min.Value = M.Value;
                        Tmin.Value = Sys.Tsim.Value - tdos;
                    }
                }
                // Only keep track of selected dose
                if (idos != Ndos.Value)
                    return;
            }

            switch (outtype)
            {
                case OutType.Norm:
                    // Don't track this variable;
                    if (input?.Ay.Object != M.Object)
                        return;
                    break;
            }

            switch (outtype)
            {
                case OutType.PreOn:
                    // Captures M just before the dose is applied.
                    Vevt.Value = M.Value;
                    break;
                case OutType.PostOn:
                    // After the dose, both extremes restart from the pre-dose value, so each
                    // dose's Min and Max include the level at dosing.
                    Min.Value = Max.Value =  Vevt.Value;
                    break;
            }
            switch (outtype)
            {
                case OutType.PreOn:
                case OutType.PostOn:
                case OutType.Norm:
                    // At PreOn, tdos still holds the previous dose's start, so an extreme found
                    // there is timed within the dose that is ending.
                    if (M.Value < Min.Value)
                    {
                        Min.Value = M.Value;
                        Tmin.Value = Sys.Tsim.Value - tdos;
                    }
                    if (M.Value > Max.Value)
                    {
                        Max.Value = M.Value;
                        Tmax.Value = Sys.Tsim.Value - tdos;
                    }
                    break;
            }

            switch (outtype)
            {
                case OutType.PreOn:
                case OutType.PostOn:
                case OutType.Norm:
                case OutType.Obs:
                    // New observation
                    if (qobs.Count > 0 && qobs.Peek().Time == nsim)
                        Vobs.Value = M.Value;
                    break;
            }
        }
        #endregion
    }
}

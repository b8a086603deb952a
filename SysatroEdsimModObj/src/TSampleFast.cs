/*
 * Samples M a fixed time Tobs after each triggering dose event and records, for each dose, the
 * value before the dose and the minimum and maximum reached, with their times. It uses a running
 * timer, Tin, instead of scheduled observations. Event filters the model's events, counts doses
 * and publishes the extremes of the dose that just ended; on the trigger chosen by Mode, it also
 * resets Tin and arms a single sample. CalcNorm takes that sample once Tin reaches the target and
 * updates the running extremes, while CalcDiff keeps Tin rising.
 */
using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Tool class for sampling a monitored variable.
    /// </summary>
    [DescriptionAttribute("Tool class for sampling a monitored variable.")]
    public class TSampleFast : TToolEvents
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

        /// <summary>
        /// Time after last event.
        /// </summary>
        [DescriptionAttribute("Time after last event.")]
        public TDifVariable Tin = new TDifVariable(TQuantity.Time.DefUnit, 0, true);

        /// <summary>
        /// Event trigger.
        /// </summary>
        [DescriptionAttribute("Event trigger.")]
        public TOptConstant Mode = new TOptConstant();
        #endregion

        #region Private data
        /// <summary>
        /// Starts true so nothing is sampled before the first trigger; Event clears it and CalcNorm
        /// sets it after one sample.
        /// </summary>
        private bool sampled = true;

        private int idos;
        /// <summary>
        /// Target value of Tin for the sample: Tobs minus the event's delay.
        /// </summary>
        private double tobs;
        /// <summary>
        /// Running extremes and their Tin times for the current dose; they are copied to Min, Max,
        /// Tmin and Tmax only when the next dose arrives.
        /// </summary>
        private double min;
        private double max;
        private double tmin;
        private double tmax;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public TSampleFast()
            : base()
        {
            // Mode 0 arms the sample on the pre-event call of Event, Mode 1 on the post-event
            // call.
            Mode.AddOption(0, "Pre-Event Trigger");
            Mode.AddOption(1, "Post-Event Trigger");
            Min.Interval = Max.Interval = Vevt.Interval
                = Tmin.Interval = Tmax.Interval = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Preinitialization of simulation.
        /// </summary>
        public override void Init()
        {
            // Without an explicit event object, the system object is used.
            if (EventObject == null)
                EventObject = Model.Sys;
        }

        /// <summary>
        /// Connect variables.
        /// </summary>
        public override void Connect()
        {
            base.Connect();

            if (M != null && M.Unit != null)
            {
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
            idos = 0;
            min = max = tmin = tmax = 0;
        }

        /// <summary>
        /// Preview monitored events.
        /// </summary>
        /// <param name="pre">Before or after the event being executed.</param>
        public override void Event(bool pre)
        {
            TEvent evt = Model.Events[Model.EventIndex];
            // Without own events, only input events count as doses.
            if (Events.Count == 0 && !(evt.Object is TInput))
                return;

            // With own events defined, only events whose object is this tool count as doses.
            if (Events.Count > 0 && evt.Object != this)
                return;

            if (evt.Type != EventType.On && evt.Type != EventType.RunOn)
                return;

            // Delay of the event, or 0 without a delay symbol; it shifts both the published times
            // and the sample target.
            var toff = evt.DelaySymbol != null ? evt.DelaySymbol.Value : 0;
            if (pre)
            {
                idos++;
                // Vevt holds M just before the selected dose, or before every dose when Ndos is 0.
                if (Ndos.Value == 0 || Ndos.Value == idos)
                    Vevt.Value = M.Value;
                // The extremes published here belong to the dose that just ended (idos - 1); with
                // Ndos 0, the first dose publishes the zeros from PreSim. Example: tmin 3 with
                // delay 0.5 gives Tmin 3.5, while a tmin of 0 stays 0.
                if (Ndos.Value == 0 || Ndos.Value == idos - 1)
                {
                    Min.Value = min;
                    Tmin.Value = tmin + (tmin > 0 ? toff : 0);
                    Max.Value = max;
                    Tmax.Value = tmax + (tmax > 0 ? toff : 0);
                }
                // The new dose restarts the extremes at the current value with time 0.
                min = M.Value;
                tmin = 0;
                max = M.Value;
                tmax = 0;
            }

            // Mode 0 continues only on the pre call and Mode 1 only on the post call; idos and the
            // extremes above are updated either way.
            if (Mode.Value == 0 && !pre)
                return;
            if (Mode.Value == 1 & pre)
                return;

            Tin.Value = 0;
            sampled = false;
            // Example: Tobs 2 with delay 0.5 gives tobs 1.5, so the sample is taken at the first
            // CalcNorm with Tin at least 1.5.
            tobs = Tobs.Value - toff;
            // Calling CalcNorm at once lets a target of 0 or less be sampled at the trigger
            // itself, with Tin at 0.
            CalcNorm();
        }

        /// <summary>
        /// Calculate sample.
        /// </summary>
        public override void CalcNorm()
        {
            if (Tin.Value >= tobs && !sampled)
            {
                // Only the selected dose, or any dose when Ndos is 0, takes the sample; otherwise
                // sampled stays false.
                if (Ndos.Value == 0 || Ndos.Value == idos)
                {
                    Vobs.Value = M.Value;
                    sampled = true;
                }
            }
            // Extremes are tracked for every dose regardless of Ndos; the selection happens when
            // Event publishes them.
            if (M.Value > max)
            {
                max = M.Value;
                tmax = Tin.Value;
            }
            if (M.Value < min)
            {
                min = M.Value;
                tmin = Tin.Value;
            }
        }

        public override void CalcDiff()
        {
            // A constant Delta of 1 makes Tin count elapsed time since its reset in Event.
            Tin.Delta = 1;
        }
        #endregion
    }
}

using System;

namespace Sysatro.Edsim.ModLib {

    /// <summary>
    /// One scheduled event. Comparison uses only the discrete Time, so events at the same discrete
    /// time compare as equal.
    /// </summary>
    public class TEvent : IComparable {
        protected string fmt = "Time = {0}\nTnul = {1}\nTdur = {2}\nTint = {3}\nEval = {4}\nType = {5}\nObj  = {6}\nProc = {7}\n";
        
        public double Tnul { get; set; }      // event time parameter
        public double Tdur { get; set; }      // event time parameter
        public double Tint { get; set; }      // event time parameter

        public double Udat { get; set; }	// user data 
        
        public int Ievt { get; set; }         // index of event
        public int Nevt { get; set; }         // number of events

        public double Eval { get; set; }      // event rate (if defaults to zero, rate must be calculated at runtime)

        public TEvent EventOn { get; set; }   // non-null if this is the event off corresponding to event on
        
        public TSymbol DelaySymbol { get; set; }

        public TObject Object { get; set; }      // Originating event object
        public EventType Type { get; set; }      // Flag if event is On, Off, RunOn, or RunOff

        public bool Exclude { get; set; }        // Indicator whether event should not be evaluated (for monte carlo external solutions)

        public ObjectProcHandler Proc { get; set; }      // Delegate to event procedure
        
        // Special, manages Time member making it discrete with correct unit
        private double texe;
        /// <summary>
        /// Setting Texe is the only way to change Time. Time is Texe converted by
        /// TimeUtils.DiscreteTime.
        /// </summary>
        public double Texe {
            get { return texe; }
            set {
                texe = value;
                time = TimeUtils.DiscreteTime ( texe );
            }
        }

        // Special, can only be changed by Texe
        private long time;
        public long Time {
            get { return time; }
        }

        public TEvent ( TObject obj ) {
            this.Object = obj;
            this.Tnul = 0.0;
            this.Tdur = 0.0;
            this.Tint = 0.0;
            this.Ievt = 0;
            this.Nevt = 0;
            this.Eval = 0.0;
            this.Exclude = false;
        }

        // ctor for walking events (Tnul, Tdur, Tint, Ievt)
        public TEvent ( TEvent evt ) {
            this.Object = evt.Object;
            this.Tnul = evt.Tnul;
            this.Tdur = evt.Tdur;
            this.Tint = evt.Tint;
            this.Ievt = evt.Ievt;
            this.Nevt = evt.Nevt;
            this.Eval = evt.Eval;
            this.Exclude = evt.Exclude;
        }

        // Execute / Delegate Event
        public void Execute () {
            // Synchronize tool with patient
            this.Object.SetEvent ( this );

            // Pre event (patient only)
            if ( this.Type == EventType.On || this.Type == EventType.RunOn ) {

                // Steady-state tracking runs before the pre-event handlers, so it sees the state
                // before the event changes anything.
                foreach (var differentialTracking in Object.Model.DifVariables.Values) {
                    differentialTracking.TrackSteadyState();
                }
                
                this.Object.SyncEvent ( true );
                this.Object.Model.Sys.SyncEvent ( true );
            }

            // Event execution
            if ( this.Type == EventType.On || this.Type == EventType.Off )

                // EventOn or EventOff
                this.Proc?.Invoke();

            else if ( this.Type == EventType.RunOn )
                this.Object.Model.ActiveEvents.Add ( this );

            else if ( this.Type == EventType.RunOff )
                this.Object.Model.ActiveEvents.Remove ( this.EventOn );

            // Post event (patient only)
            if ( this.Type == EventType.On || this.Type == EventType.RunOn ) {
                // Model normal values are recomputed before the post-event handlers run.
                this.Object.Model.CalcNorm ();
                this.Object.SyncEvent ( false );
                this.Object.Model.Sys.SyncEvent ( false );
            }
        }

        // Walking events expanded into a number of individual events
        public TEvent Expand ( int index, double duration, TEvent evtOn, ObjectProcHandler proc, EventType type ) {
            // A shallow copy, so the source event's references are shared with the copy, not
            // cloned.
            TEvent newEvent = (TEvent)this.MemberwiseClone ();
            newEvent.Ievt = index;
            newEvent.Proc = proc;
            newEvent.Type = type;
            newEvent.EventOn = evtOn;
            // Example: Tnul 2, Tint 12, index 3 and duration 1 give a start at 2 + 36 + 1 = 39.
            newEvent.Tnul = this.Tnul + index * this.Tint + duration;

            if (newEvent.DelaySymbol == null) {
                newEvent.Texe = newEvent.Tnul;
            } else {
                // Reads DelaySymbol through this event, not the clone; the clone shares the same
                // reference.
                newEvent.Texe = newEvent.Tnul + DelaySymbol.Value;
            }

            return newEvent;
        }

        // IComparable
        public int CompareTo(object obj ) {
            // Throws if obj is not a TEvent; a null obj causes a NullReferenceException.
            TEvent s = (TEvent)obj;

            if (this.Time > s.Time )
                return 1;

            if (this.Time < s.Time)
                return -1;

            return 0;
        }

        public override string ToString () {
            string objn ="N.A.", objp = "N.A.";
            if ( this.Object != null )
                objn = this.Object.Name + " (" + this.Object.GetType().Name + ")";
            if ( this.Proc != null )
                objp = this.Proc.Method.ToString();
            return string.Format ( fmt, this.Time, this.Tnul, this.Tdur, this.Tint, this.Eval, this.Type, objn, objp );
        }
    }
}

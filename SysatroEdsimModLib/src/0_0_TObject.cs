// ReSharper disable FieldCanBeMadeReadOnly.Local
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.ModLib {
    
    /// <summary>
    /// Base type for simulation model objects. Each instance holds its named symbols in
    /// case-insensitive dictionaries, a list of scheduled events, and overridable lifecycle hooks
    /// that derived types fill in. The constructor reads class attributes for description, link
    /// direction and connection limits, and picks a sort order from the object's base category.
    /// Reflect scans the object's own fields for TSymbol values and arrays and registers each as
    /// internal or external; BuildLists then splits the internal ones by kind, so it must follow
    /// Reflect. PreFinal runs Final inside a swap into population parameter values and back.
    /// </summary>
    public class TObject {
        /// <summary>
        /// Natural logarithm of 2, computed once when the type is initialized and shared by every
        /// instance and subclass.
        /// </summary>
        protected static double ln2   = Math.Log ( 2.0 );
        protected static double small = 1.0E-10;

        protected double MWR = 1.0;
        protected double MWRi = 1.0;
        
        public event EventProcHandler EventProc;
		
		#region Properties

        /// <summary>
        /// When null, AnalyzeMember registers symbols only on this object and skips the model-wide
        /// Symbols and Externals tables, so set it before Reflect if model-level lookup is needed.
        /// </summary>
        public TModel Model { get; set; }        // Pointer to model object
        /// <summary>
        /// Copied onto every symbol by AnalyzeMember, so it must be assigned before Reflect for the
        /// symbols to carry it.
        /// </summary>
        public TSystem Sys { get; set; }         // Pointer to system object (some modules might need this)
        public string Name { get; set; } // Instance name of this object (required)
        /// <summary>
        /// Set only from a DescriptionAttribute found for the runtime type; stays null when there
        /// is none.
        /// </summary>
        public string Description { get; private set; } // Descriptive name of this type of object
        public EDirection Direction { get; private set; } // Direction flag for module class
        public Type SourceType { get; private set; } // Type of objects which can be sources (arrows point towards this module)
        /// <summary>
        /// Nullable: stays null when the class has no DirectionAttribute, or when its attribute was
        /// built without the three-argument constructor.
        /// </summary>
        public bool? SourceInt { get; private set; } // Whether the types of sources can be intermixed
        /// <summary>
        /// Both limits stay 0 when no MaxInOutAttribute is found.
        /// </summary>
        public int MaxIn { get; private set; } // Maximum number of connections of type in
        public int MaxOut { get; private set; } // Maximum number of connections of type out
        public TSubstance Substance { get; set; }
		
        public bool Interactant { get; set; }
        public TObject LinkObject { get; set; }
        public TObject EventObject { get; set; }

        /// <summary>
        /// Filled by the AddEvent overloads and replaced by a new list in SortEvents, so a
        /// reference held to the old list does not see the sorted order.
        /// </summary>
        public List<TEvent> Events {get; private set;}

        /// <summary>
        /// These typed dictionaries are views of Symbols rebuilt by BuildLists; like Symbols and
        /// Externals they use invariant-culture, case-insensitive keys, so names differing only by
        /// case collide.
        /// </summary>
        public Dictionary<string, TVariable> Variables { get; private set; }
        public Dictionary<string, TDifVariable> DifVariables { get; private set; }
        public Dictionary<string, TIntVariable> IntVariables { get; private set; }
        public Dictionary<string, TParameter> Parameters { get; private set; }
        public Dictionary<string, TConstant> Constants { get; private set; }
        public Dictionary<string, TOptConstant> OptConstants { get; private set; }
        public Dictionary<string, TEvtConstant> EvtConstants { get; private set; }
        /// <summary>
        /// Symbols with a non-empty ExtName, keyed by symbol name; Reflect resets their ExtSymbol
        /// to null and marks them unresolved before rescanning.
        /// </summary>
        public Dictionary<string, TSymbol> Externals { get; private set; }
        public Dictionary<string, TSymbol> Symbols { get; private set; }

        /// <summary>
        /// Builds a new array on each read; derived types can override it to report a different set
        /// of property names.
        /// </summary>
        public virtual string[] Props {
            get { return new[] { "Interactant", "Substance", "EventObject", "LinkObject" }; }
        }

        /// <summary>
        /// True when hasMethod reports an override of at least one of EventOn, EventOff or
        /// EventRun.
        /// </summary>
        public bool hasEvents {
            get {
                return hasMethod ( "EventOn" ) || hasMethod ( "EventOff" ) || hasMethod ( "EventRun" );
            }
        }

        // Notes
        public string Notes { get; set; }

        // Sort order
        public int Order { get; set; }
        
        public bool FixedSubstance { get; set; }
        public bool NoPop { get; set; }
        public bool ForceMolar { get; set; }
        public bool HideSchedule { get; set; }
        #endregion         
        
		#region Ctor
        public TObject () {
            this.Externals = new Dictionary<string, TSymbol> ( StringComparer.InvariantCultureIgnoreCase );
            this.Symbols = new Dictionary<string, TSymbol> ( StringComparer.InvariantCultureIgnoreCase );
            this.Variables = new Dictionary<string, TVariable> ( StringComparer.InvariantCultureIgnoreCase );
            this.DifVariables = new Dictionary<string, TDifVariable> ( StringComparer.InvariantCultureIgnoreCase );
            this.IntVariables = new Dictionary<string, TIntVariable> ( StringComparer.InvariantCultureIgnoreCase );
            this.Parameters = new Dictionary<string, TParameter> ( StringComparer.InvariantCultureIgnoreCase );
            this.Constants = new Dictionary<string, TConstant> ( StringComparer.InvariantCultureIgnoreCase );
            this.EvtConstants = new Dictionary<string, TEvtConstant> ( StringComparer.InvariantCultureIgnoreCase );
            this.OptConstants = new Dictionary<string, TOptConstant> ( StringComparer.InvariantCultureIgnoreCase );
            this.Events = new List<TEvent> ();
            // Defaults are no substance, substance fixed and not an interactant. The sort-order
            // chain below tests categories in turn with inheritance, so the first matching
            // category wins, and an object in none of them keeps Order 0, the same as TSystem.
            this.Substance = TSubstance.None;
            this.FixedSubstance = true;
            this.Interactant = false;

            // Uses this.GetType(), so although this runs in the base constructor, attributes are
            // read for the concrete subclass being built.
            var dscAttr = (DescriptionAttribute)ReflectionHelper.GetAttribute ( this.GetType (), typeof ( DescriptionAttribute ), false );
            if ( dscAttr != null )
                this.Description = dscAttr.Description;

            var dirAttr = (DirectionAttribute)ReflectionHelper.GetAttribute ( this.GetType (), typeof ( DirectionAttribute ), true );
            if ( dirAttr != null ) {
                this.Direction = dirAttr.Direction;
                this.SourceType = dirAttr.SourceType;
                this.SourceInt = dirAttr.SourceInt;
            } else {
                // Without a DirectionAttribute the object is treated as unidirectional, and
                // SourceType and SourceInt stay null.
                this.Direction = EDirection.UniDirectional;
            }

            // Without this attribute MaxIn and MaxOut keep their default of 0.
            var linkAttr = (MaxInOutAttribute)ReflectionHelper.GetAttribute ( this.GetType (), typeof ( MaxInOutAttribute ), true );
            if ( linkAttr != null ) {
                this.MaxIn = linkAttr.MaxIn;
                this.MaxOut = linkAttr.MaxOut;
            }

            // Sort order
            if ( this.TypeOf(true, typeof ( TSystem ) ) )
                this.Order = 0;
            else if ( this.TypeOf(true, typeof ( BPatient ) ) )
                this.Order = 1;
            else if ( this.TypeOf(true, typeof ( BCompartment ) ) )
                this.Order = 2;
            else if ( this.TypeOf(true, typeof ( BInput ) ) )
                this.Order = 3;
            else if ( this.TypeOf(true, typeof ( BOutput ) ) )
                this.Order = 4;
            else if ( this.TypeOf(true, typeof ( BTransfer ) ) )
                this.Order = 5;
            else if ( this.TypeOf(true, typeof ( BEffect ) ) )
                this.Order = 6;
            else if ( this.TypeOf(true, typeof ( BTool ) ) )
                this.Order = 7;
        }
        #endregion
		
		#region Virtual overridables
        
		// Events
        public virtual void SetEvent ( TEvent evt, bool stdUnit = true ) { }
        public virtual void GetEvent ( TEvent evt, bool stdUnit = true ) { }
        
		// Connect and Initialize
        public virtual void Connect () { }
        public virtual void Disconnect ( TObject obj ) { }
        public virtual void Init () { }
        public virtual void Final () { }
        public virtual void Reset () { }
        public virtual void PreSim () { }
        public virtual void PreStep () { }
        public virtual void CalcNorm () { }
        public virtual void CalcDiff () { }
        
		// Events
        public virtual void EventOn () { }

        public virtual void EventOff () { }

        public virtual void EventRun () { }

        // Functionality with EventProcHandler delegates
        public virtual void Event ( bool pre ) { }

        // Simulation procedures for external property access (see TProperty)
        public virtual void Level ( bool up ) { }

        // Flow rate (input -> output)
        public virtual double Rate ( TObject obj ) { return 0.0; }

        // Simulator output (sampling objects)
        public virtual void Output ( OutType outtype, TDifVariable difvar ) { }
        #endregion
		
		#region Reflection Methods
        // Reflect member fields and properties
        public void Reflect () {
            // This loop must run before the Clear calls below, because it walks the old Externals
            // to unlink each one and write it back into the field it came from.
            foreach ( TSymbol symbol in this.Externals.Values ) {
                symbol.ExtSymbol = null;
                symbol.IsResolved = false;

                // Restore member to it's original state (no links, but reset references)
                ReflectionHelper.SetField ( symbol.Object, symbol.Name, symbol );
            }

            // Both tables are rebuilt from scratch, so symbols removed earlier by RemoveSymbol
            // reappear if their fields still hold them.
            Symbols.Clear ();
            Externals.Clear ();

            // A field whose value is null, or neither a TSymbol nor a TSymbol array, fails both
            // type checks below and is skipped.
            Dictionary<string, FieldInfo> fieldDictionary = ReflectionHelper.GetNonHiddenFields ( this.GetType (), null );

            foreach ( FieldInfo field in fieldDictionary.Values ) {
                var value = field.GetValue ( this );
                if ( value is TSymbol )
                    AnalyzeMember (  value, field );
                else if ( value is TSymbol[] ) {
                    TSymbol[] symbols = (TSymbol[])value;
                    // Array elements get a 1-based suffix, so the elements of a field k become
                    // k_1, k_2 and so on; each element is passed on without a null check.
                    for ( int i = 0; i < symbols.Length; i++ )
                        AnalyzeMember ( symbols[i], field, "_" + ( i + 1 ) );
                }
            }
        }

        // Analyze member objects
        private void AnalyzeMember ( object member, FieldInfo field, String postfix = "") {
            TSymbol symbol = (TSymbol)member;

            // Only a DescriptionAttribute on the field itself is read; without one the symbol
            // keeps whatever Description it already had.
            var descriptionAttributes = field.GetCustomAttributes ( typeof ( DescriptionAttribute ), false );
            if ( descriptionAttributes.Length > 0 )
                symbol.Description = ((DescriptionAttribute)descriptionAttributes[0]).Description;

            symbol.Object = this;
            symbol.Field = field;
            // Name becomes the dictionary key on this object and must be unique after case
            // folding, since Add throws on a duplicate.
            symbol.Name = field.Name + postfix;
            symbol.CastName = symbol.FullName;
            symbol.Sys = this.Sys;

            // When the runtime type differs from the declared field type, CastName wraps FullName
            // in a cast; for example, a TParameter held in a TSymbol field gives ((TParameter)x),
            // where x is FullName.
            if ( member.GetType () != field.FieldType )
                symbol.CastName = "((" + member.GetType ().Name + ")" + symbol.FullName + ")";

            // An empty ExtName marks an internal symbol; any other value, including null, sends
            // the symbol to Externals.
            if ( symbol.ExtName == "" ) {
                this.Symbols.Add ( symbol.Name, symbol );
                if ( this.Model != null )
                    this.Model.Symbols.Add ( symbol.FullName, symbol );
            } else {
                this.Externals.Add ( symbol.Name, symbol );
                if ( this.Model != null )
                    this.Model.Externals.Add ( symbol.FullName, symbol );
            }
        }

        // Build lists of variables, constants, parameters, and externals
        public void BuildLists () {
            // Reads only Symbols, so the views match the last Reflect call, and externals never
            // enter them.
            this.Variables.Clear ();
            this.DifVariables.Clear ();
            this.IntVariables.Clear ();
            this.Parameters.Clear ();
            this.OptConstants.Clear ();
            this.EvtConstants.Clear ();
            this.Constants.Clear ();

            // These type checks are independent, so a symbol whose class derives from more than
            // one of these types lands in every matching dictionary.
            foreach ( TSymbol symbol in this.Symbols.Values ) {
                if ( symbol is TVariable )
                    this.Variables.Add ( symbol.Name, (TVariable)symbol );
                if ( symbol is TDifVariable )
                    this.DifVariables.Add ( symbol.Name, (TDifVariable)symbol );
                if ( symbol is TIntVariable )
                    this.IntVariables.Add ( symbol.Name, (TIntVariable)symbol );
                if ( symbol is TParameter )
                    this.Parameters.Add ( symbol.Name, (TParameter)symbol );

                // Order is important since TEvtConstant and TOptConstant are derived from TConstant
                if ( symbol is TEvtConstant )
                    this.EvtConstants.Add ( symbol.Name, (TEvtConstant)symbol );
                else if ( symbol is TOptConstant )
                    this.OptConstants.Add ( symbol.Name, (TOptConstant)symbol );
                else if ( symbol is TConstant )
                    this.Constants.Add ( symbol.Name, (TConstant)symbol );
            }
        }

        // Remove symbol from internal symbol lists
        public void RemoveSymbol ( TSymbol symbol ) {

            // Removes by Name from this object's tables only; Externals and any model-wide tables
            // are left unchanged.
            if ( this.Symbols.ContainsKey ( symbol.Name ) )
                this.Symbols.Remove ( symbol.Name );
            if ( this.Variables.ContainsKey ( symbol.Name ) )
                this.Variables.Remove ( symbol.Name );
            if ( this.DifVariables.ContainsKey ( symbol.Name ) )
                this.DifVariables.Remove ( symbol.Name );
            if ( this.IntVariables.ContainsKey ( symbol.Name ) )
                this.IntVariables.Remove ( symbol.Name );
            if ( this.Parameters.ContainsKey ( symbol.Name ) )
                this.Parameters.Remove ( symbol.Name );
            if ( this.Constants.ContainsKey ( symbol.Name ) )
                this.Constants.Remove ( symbol.Name );
            if ( this.EvtConstants.ContainsKey ( symbol.Name ) )
                this.EvtConstants.Remove ( symbol.Name );
            if ( this.OptConstants.ContainsKey ( symbol.Name ) )
                this.OptConstants.Remove ( symbol.Name );
        }
        #endregion
		
        #region TEvent Methods
		// Create, Add, and Sort Events
        public TEvent AddEvent () {
            // This overload runs only GetEvent, with standard units, and skips SetEvent, so the
            // timing fields keep the TEvent defaults of zero unless GetEvent sets them.
            TEvent evt = new TEvent ( this );
            GetEvent ( evt, true );
            this.Events.Add ( evt );
            return evt;
        }

        /// <summary>
        /// Builds the event through the six-argument overload. When delay is false it then clears
        /// DelaySymbol, overriding anything SetEvent or GetEvent put there, so the event executes
        /// at its Tnul when expanded.
        /// </summary>
        public TEvent AddEvent ( bool delay, double eval, double tnul, double tdur, double tint, int nevt, double udat = 0.0 ) {
            TEvent evt = AddEvent ( eval, tnul, tdur, tint, nevt, udat );
            if ( !delay )
                evt.DelaySymbol = null;
            return evt;
        }

        public TEvent AddEvent ( double eval, double tnul, double tdur, double tint, int nevt, double udat = 0.0 ) {
            TEvent evt = new TEvent ( this );
            evt.Eval = eval;
            evt.Tnul = tnul;
            evt.Tdur = tdur;
            evt.Tint = tint;
            evt.Nevt = nevt;
            evt.Udat = udat;
            // SetEvent runs before GetEvent so the object sees the given timing values first, and
            // the event is added to the list only after both hooks return.
            SetEvent ( evt );
            GetEvent ( evt );
            this.Events.Add ( evt );

            return evt;
        }

        public TEvent AddUnitEvent ( double eval, double tnul, double tdur, double tint, int nevt, double udat = 0.0 ) {
            TEvent evt = new TEvent ( this );
            evt.Eval = eval;
            evt.Tnul = tnul;
            evt.Tdur = tdur;
            evt.Tint = tint;
            evt.Nevt = nevt;
            evt.Udat = udat;
            // Same as AddEvent except that SetEvent gets stdUnit false; GetEvent still uses its
            // default of true.
            SetEvent ( evt, false );
            GetEvent ( evt );
            this.Events.Add ( evt );

            return evt;
        }

        public void SortEvents () {
            // OrderBy is stable, so events with equal Tnul and Tdur keep their insertion order.
            this.Events = this.Events.OrderBy ( evt => evt.Tnul ).ThenBy ( evt => evt.Tdur ).ToList ();
        }
		#endregion
		
		#region Synch Event Processes
		// Methods to use event procedures on TObject included components
        // Method to check on presence of overwritten method using Reflection
        public bool hasMethod ( string name ) {
            // Asks ReflectionHelper.IsOverride, with TObject as the reference class, whether the
            // named method is overridden; hasEvents relies on this.
            return ReflectionHelper.IsOverride ( this, name, "TObject" );
        }

        // Synch method that sets prior to simulation event
        public void SyncEvent ( bool pre ) {
            // Does nothing when no handler is subscribed; otherwise every subscribed handler runs
            // with the same pre flag, in subscription order.
            if ( this.EventProc != null )
                this.EventProc ( pre );
        }

        // Clear event procedure handler
        public void ClearEventProc () {
            // Drops every subscribed handler at once, not just one.
            this.EventProc = null;
        }
		#endregion

		#region Substance and Molecular Ratio Methods
		// Substance-related methods ----------------------------------------------------------------------------
        // Copy substance
        protected void CopySubstance ( TObject obj1, TObject obj2 ) {
            // obj2 gets a new TSubstance built from the name and molecular weight, so the two
            // objects do not share one instance; when the source has no substance, obj2 is left
            // unchanged.
            if ( obj1.Substance != null )
                obj2.Substance = new TSubstance ( obj1.Substance.Name, obj1.Substance.MolWeight );
        }
		
        // Method to keep track of molecular weight (some objects may not use it)
        protected double MolRatio ( TObject obj1, TObject obj2 ) {
            // Stays 1.0 when either substance is missing or has zero weight; for example, weights
            // 180 and 90 give 180 / 90 = 2.0.
            double ratio = 1.0;
            if (obj1.Substance != null && obj2.Substance != null && obj1.Substance.MolWeight != 0.0 && obj2.Substance.MolWeight != 0.0 )
                ratio = obj1.Substance.MolWeight / obj2.Substance.MolWeight;
            return ratio;
        }
		#endregion

		#region Sampling and Scaling convert SDs
		// Convert SDs to reflect real world units -------------------------------------------------------------
        // Convert any SD of a parameter using the fact that:
        // If one SD from unit parm is sampled, all SDs of all parms are proportionally re-calculated to maintain their relationships (i.e. correlation structure)
        protected void ConvertSDs ( params TParameter[] p ) {

            // See if there is one that has been selected for sampling
            int i = Array.FindIndex ( p, pi => !pi.ReadOnly );

            if ( i < 0 )    // A global constant was likely selected for sampling; all parms sampled proportionally
                return;

            // Only the first non-read-only parameter counts as sampled, and every other parameter
            // takes its ratio of SD to value. If the sampled one has value 2 and SD 0.5, a
            // parameter with value 8 gets SD 8 × 0.5 / 2 = 2. A sampled UnitValue of 0 gives
            // infinite or NaN SDs through floating-point division.
            for ( int j = 0; j < p.Length; j++ ) {
                if ( j != i )
                    p[j].UnitSdev = p[j].UnitValue * p[i].UnitSdev / p[i].UnitValue;
            }
        }
		
        // Convert parms back to real world, and convert all relevant SD values
        protected void ConvertParameters ( params TParameter[] p ) {
            // Counts externals not yet linked. Only when that count is zero, which includes an
            // object with no externals at all, does it run CalcNorm and then rescale the SDs;
            // otherwise nothing changes.
            var extCount = this.Externals.Values.Count ( symbol => symbol.ExtSymbol == null );

            if ( extCount == 0 ) {      // make sure we've run the module at least once to get scalers
                this.CalcNorm ();
                ConvertSDs ( p );
            }
        }
        #endregion

        #region Population Parameters (swap values with unit values)
        // Swap Population and regular parms before/after call to TObject.Final (GlobalConstants)
        public void PreFinal () {
            // keepPop is decided in the first block and passed to the restore in the second; it
            // stays false if anything in the first block throws.
            bool keepPop = false;
            try {
                // From here until the restore below, each parameter's unit value and SD hold its
                // population values, so Final computes with those.
                SwapPopParms ( false, false );

                // Determine sampled parms before and after Final
                var sampParm = Symbols.Values.FirstOrDefault(s => s is TParameter && !((TParameter)s).ReadOnly);

                // Final can assign new parms to unit or sampled parms
                Final ();

                // keepPop becomes true only when Final moved sampling to a parameter with a
                // different FullName and the earlier sampled parameter's backed-up unit value
                // equals its population value.
                var postFinalSampParm = Symbols.Values.FirstOrDefault(s => s is TParameter && !((TParameter)s).ReadOnly);
                if ( sampParm != null && postFinalSampParm != null )
                    keepPop = sampParm.FullName != postFinalSampParm.FullName && sampParm.UnitVbak == sampParm.UnitPopValue; // revert to unit value if the same as pop
            } catch {
            }

            // Exceptions from both blocks are swallowed, and this block runs even when the first
            // one failed, so the restore and the second Final are still attempted.
            try {
                SwapPopParms ( true, keepPop );
                Final ();          // once more to update the regular values from popvalues (for non-sampled parms)
            } catch {
            }
        }

        // Swap population and regular parameter values
        private void SwapPopParms ( bool restore, bool keepPop ) {
            // With NoPop set, both the swap and the restore are skipped, and PreFinal then just
            // calls Final twice on the regular values.
            if ( NoPop ) return;
            var scalers = new List<TSymbol>();

            foreach ( var symbol in Symbols.Values.Where ( symbol => symbol is TParameter ) ) {
                SwapPopParm ( (TParameter)symbol, restore, keepPop, ref scalers );
            }
            // Parameters reached through resolved externals are swapped too, but always restored
            // with keepPop false, so only this object's own parameters can keep population values.
            foreach ( var symbol in Externals.Values.Where ( symbol => symbol.ExtSymbol is TParameter ) ) {
                SwapPopParm ( (TParameter)symbol.ExtSymbol, restore, false, ref scalers );
            }

            // Each distinct scaler is handled once, after all parameters. The swap backs up Value
            // and loads PopValue; the restore copies the backup back.
            foreach ( var scaler in scalers ) {
                if ( !restore ) {
                    scaler.Vbak = scaler.Value;
                    scaler.Value = scaler.PopValue;
                } else {
                    scaler.Value = scaler.Vbak;
                }
            }
        }

        private void SwapPopParm ( TParameter p, bool restore, bool keepPop , ref List<TSymbol> scalers ) {
            if ( !restore ) {
                // Example: with UnitValue 5 and UnitPopValue 4, the swap backs up 5 and sets 4. If
                // Final then sets 4.5, the restore stores 4.5 as the population value and, unless
                // keepPop, puts 5 back.
                p.UnitVbak = p.UnitValue;
                p.UnitSdevBak = p.UnitSdev;
                p.UnitValue = p.UnitPopValue;
                p.UnitSdev = p.UnitPopSdev;
            } else {
                // The restore first saves whatever Final left in the unit fields as the new
                // population values, and only then reverts them.
                p.UnitPopValue = p.UnitValue;
                p.UnitPopSdev = p.UnitSdev;
                if ( !keepPop ) {
                    // set unit value and sdev back to original
                    p.UnitValue = p.UnitVbak;
                    p.UnitSdev = p.UnitSdevBak;
                }
            }
            // The shared scalers list collects each distinct scaler once; it is passed by ref but
            // only appended to.
            if ( p.ScalerSymbol != null && !scalers.Contains ( (TSymbol)p.ScalerSymbol ) )
                scalers.Add ( (TSymbol)p.ScalerSymbol );
        }
        #endregion

        #region TypeOf
        /// <summary>
        /// With inherit, the test uses IsAssignableFrom, so base classes and interfaces of the
        /// runtime type match; without it, only the exact runtime type does. Returns on the first
        /// match, and false for an empty type list.
        /// </summary>
        public static bool TypeOf(TObject obj, bool inherit, params Type[] types) {
            foreach (Type type in types) {
                if (inherit) {
                    if (type.IsAssignableFrom(obj.GetType()))
                        return true;
                } else {
                    if (type == obj.GetType() )
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Overloads without the bool use exact type matching.
        /// </summary>
        public static bool TypeOf(TObject obj, params Type[] types) {
            return TypeOf(obj, false, types);
        }
        public bool TypeOf(params Type[] types) {
            return TypeOf(this, false, types);
        }
        public bool TypeOf(bool inherit, params Type[] types) {
            return TypeOf(this, inherit, types);
        }
        #endregion
    }
}

/*
 * Base symbol type holding a value in standard units together with its initial, default, backup,
 * population and bound values, its owner, unit and quantity, and an optional external binding.
 * Every Unit* property converts through the static UsrUnitValue/StdUnitValue pair. That pair uses
 * the external symbol when ExtSymbol is set and folds in the substance molar weight for molar
 * units. Quantity and Unit keep each other in step, and Props names the properties offered for a
 * symbol.
 */
using System;
using System.Reflection;

namespace Sysatro.Edsim.ModLib
{
    /// <summary>
    /// Base class for variables and parameters.
    /// </summary>
    public class TSymbol
    {
        TQuantity quantity;
        TUnit unit;

        #region Public properties

        public virtual double Value { get; set; }

        public double PopValue { get; set; }

        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        public double Vini { get; set; }

        public double Vdef { get; set; }

        public double Vbak { get; set; }

        public TObject Object { get; set; }
        public TSystem Sys { get; set; }

        public string Name { get; set; }
        public string CastName { get; set; }
        public string ExtName { get; set; }
        public ExtLocation ExtLoc { get; set; }

        public bool? ExtInt { get; set; }
        public bool ExtFix { get; set; }
        public TSymbol ExtSymbol { get; set; }
        public FieldInfo Field { get; set; }

        public bool IsResolved { get; set; }

        public int Axis { get; set; }
        public int Color { get; set; }
        public int Line { get; set; }
        public object Tag { get; set; }
        public string Description { get; set; }
        public string Label { get; set; } = "";
        public string Alias { get; set; } = "";
        public bool Hidden { get; set; }
        public bool ForceNonMolar { get; set; }

        public virtual bool ReadOnly { get; set; }
        bool logDist;
        public bool LogDist
        {
            get { return logDist; }
            set
            {
                logDist = value;
                // Turning LogDist on clamps a negative Value to 0. The UnitValue and UnitPopValue
                // setters apply the same clamp to incoming values.
                if (logDist && Value < 0)
                    Value = 0;
            }
        }

        public string UnitFormat { get; set; }

        public virtual double UnitValue
        {
            get { return UsrUnitValue(this, Value); }
            set
            {
                // The setter writes both Value and Vini, so a user-unit assignment also resets the
                // initial value. With LogDist on, which is the parameterless constructor's
                // default, -3 is stored as 0.
                if (LogDist && value < 0)
                    value = 0;

                var stdValue = StdUnitValue(this, value);
                Value = stdValue;
                Vini = stdValue;
            }
        }

        public double UnitPopValue
        {
            get { return UsrUnitValue(this, PopValue); }
            set
            {
                if (LogDist && value < 0)
                    value = 0;
                
                PopValue = StdUnitValue(this, value);
            }
        }

        public double UnitVdef
        {
            get { return UsrUnitValue(this, Vdef); }
            set { Vdef = StdUnitValue(this, value); }
        }

        public double UnitVbak
        {
            get { return UsrUnitValue(this, Vbak); }
            set { Vbak = StdUnitValue(this, value); }
        }

        public double UnitMinValue
        {
            get { return UsrUnitValue(this, MinValue); }
            set { MinValue = StdUnitValue(this, value); }
        }

        public double UnitMaxValue
        {
            get { return UsrUnitValue(this, MaxValue); }
            set { MaxValue = StdUnitValue(this, value); }
        }

        public string FullName
        {
            get {
                // Name "Tsim" on an object named "Sys" gives "Sys.Tsim". A missing or unnamed
                // owner gives just Name.
                if (Object == null || Object.Name == null || Object.Name == "")
                    return Name;
                else
                    return Object.Name + "." + Name;
            }
        }

        public TQuantity Quantity
        {
            get { return quantity; }
            set
            {
                quantity = value;
                // Setting Quantity replaces the unit with that quantity's default unit, so a unit
                // chosen earlier is lost.
                unit = value.DefUnit;
            }
        }

        public virtual TUnit Unit
        {
            get { return unit; }
            set
            {
                // A null unit falls back to the default unit of TQuantity.None. Quantity then
                // follows the unit, so the two agree after this setter.
                if (value != null) {
                    unit = value;
                }
                else {
                    unit = new TUnit(TQuantity.None.DefUnit);
                }
                quantity = unit.Quantity;
            }
        }

        public TUnit StdUnit { get { return quantity.StdUnit; } }

        public virtual TUnit PopUnit
        {
            get { return unit; }
        }

        public virtual TUnit PopStdUnit
        {
            get { return quantity.StdUnit; }
        }

        public virtual string[] Props
        {
            get {
                // Subclasses append their own names to this list. An external symbol exposes only
                // ExtName.
                if (ExtName == "") {
                    return new string[]
                { "Unit", "UnitPopValue", "UnitValue", "Axis", "Color", "Line" };
                }
                else { 
                    return new string[]{ "ExtName"};
                }
            }
        }
        #endregion

        #region Constructors
        public TSymbol()
        {
            GetType().GetCustomAttributes(true);

            Vini = 0;
            Vdef = 0;
            Vbak = 0;
            Name = "";
            ExtName = "";
            ExtSymbol = null;
            Object = null;
            Sys = null;
            Quantity = TQuantity.None;
            Unit = new TUnit( TQuantity.None.DefUnit );
            Field = null;
            IsResolved = false;
            Axis = 0;
            Color = 0xFFFFFF;
            Line = 0;
            ReadOnly = false;
            // The field is assigned rather than LogDist, so its setter's clamp does not run here.
            // Symbols built this way start with log distribution on.
            logDist = true;
            MinValue = 0;
            MaxValue = 1e20;
            Description = "";
            UnitFormat = "0";
        }

        public TSymbol(bool readOnly = false) : this()
        {
            ReadOnly = readOnly;
        }

        public TSymbol(TUnit unit, double value, bool readOnly = false) : this()
        {
            // The Quantity setter puts in the default unit, which the next line replaces with one
            // built from the given unit.
            Quantity = unit.Quantity;
            this.unit = new TUnit(unit);   //don't take the hook of unit
            // Object and ExtSymbol are still null here, so the molar branch cannot apply. With
            // Factor 0.001, a value of 5 becomes 0.005 and is stored as Value, Vini, Vdef and
            // PopValue alike.
            double sv = StdUnitValue(this, value);
            Value = sv;
            Vini  = sv;
            Vdef  = sv;
            PopValue = sv;
            ReadOnly = readOnly;
        }

        public TSymbol(string extname, ExtLocation extloc = ExtLocation.Source, bool extfix = true, bool? extint = null)
        {
            ExtName = extname;
            ExtLoc = extloc;
            ExtFix = extfix;
            ExtInt = extint;
        }
        #endregion

        public override string ToString()
        {
            return string.Format(fmt, 
                FullName, 
                UnitValue, Unit.Name,
                Value, Quantity.StdUnit.Name, Quantity.Name,
                GetType().Name);
        }
        /// <summary>
        /// The positional slots match the ToString arguments: name, user value and unit, standard
        /// value and unit, quantity, and runtime type.
        /// </summary>
        protected string fmt = 
            "Name      = {0}  \n" + 
            "UnitValue = {1} {2}  \n" + 
            "Value     = {3} {4}  \n" + 
            "Quant     = {5}  \n" +
            "Type      = {6}  \n";


        #region Unit Conversion
        public static double UsrUnitValue(TSymbol symbol)
        {
            return UsrUnitValue(symbol, symbol.Value);
        }

        public static double UsrUnitValue(TSymbol symbol, double value)
        {
            // When ExtSymbol is set, its unit and owner drive the conversion. In the molar case, a
            // standard value of 36 with MolWeight 18 and Factor 2 gives 36/18/2 = 1, and
            // StdUnitValue maps 1 back to 36.
            if (symbol.ExtSymbol != null) symbol = symbol.ExtSymbol;
            if (symbol.Unit.IsMolar && symbol.Object != null && symbol.Object.Substance != null)
                return value / symbol.Object.Substance.MolWeight / symbol.Unit.Factor;
            else
                return value / symbol.Unit.Factor;
        }

        public static double StdUnitValue(TSymbol symbol)
        {
            return StdUnitValue(symbol, symbol.Value);
        }

        public static double StdUnitValue(TSymbol symbol, double value)
        {
            if (symbol.ExtSymbol != null) symbol = symbol.ExtSymbol;
            if (symbol.Unit.IsMolar && symbol.Object != null && symbol.Object.Substance != null)
                return value * symbol.Object.Substance.MolWeight * symbol.Unit.Factor;
            else
                return value * symbol.Unit.Factor;
        }
        #endregion
    }
}

/*
 * Builds a catalogue of physical quantities and their units, keyed by name. Each quantity keeps a
 * case-insensitive dictionary of units, a standard unit and a default unit, and the static
 * Quantities dictionary holds the common ones. The static constructor runs in a fixed order: it
 * creates every quantity, sets its default unit, copies that into a separate standard unit object,
 * registers the units, and finally puts each quantity into Quantities. A unit's factor is how many
 * standard units one of it is worth; for example, "day" under Time has factor 24, so 2 days are 48
 * h. The Add overloads skip any name already present instead of replacing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sysatro.Edsim.ModLib
{
	/// <summary>
	/// Information about a physical quantity 
	/// </summary>
	public class TQuantity
	{
		/// <summary>
		/// Each field always refers to the same instance, but that instance stays mutable: StdUnit
		/// and DefUnit have public setters, and units can still be added.
		/// </summary>
		public static readonly TQuantity None;
		public static readonly TQuantity Fraction;
		public static readonly TQuantity Time;
		public static readonly TQuantity Age;
		public static readonly TQuantity Weight;
		public static readonly TQuantity Amount;
		public static readonly TQuantity Volume;
		public static readonly TQuantity Conc;
		public static readonly TQuantity Rate;
		public static readonly TQuantity SRate;
		public static readonly TQuantity FRate;
		public static readonly TQuantity Flow;
		public static readonly TQuantity Length;
		public static readonly TQuantity Area;
		public static readonly TQuantity Bmi;
		public static readonly TQuantity Auc;
		/// <summary>
		/// Dictionary of common quantities
		/// </summary>
		public static readonly Dictionary<string,TQuantity> Quantities;

		/// <summary>
		/// Quantity name
		/// </summary>
		public string Name { get; private set; }
		/// <summary>
		/// Description of quantity
		/// </summary>
		public string Description { get; private set; }
		/// <summary>
		/// Standard unit
		/// </summary>
		public TUnit StdUnit { get; set; }
		/// <summary>
		/// Default unit
		/// </summary>
		public TUnit DefUnit { get; set; }
		/// <summary>
		/// Dictionary of units
		/// </summary>
		public Dictionary<string,TUnit> Units { get; private set; }

		/// <summary>
		/// The quantity this one is measured in: Amount for those that have molar units.
		/// </summary>
		public TQuantity BaseQuantity
		{
			// Any molar unit makes Amount the base. Conc, Rate and Amount itself all return
			// Amount, and a quantity with no units returns itself.
			get { return Units.Values.Any(unit => unit.IsMolar) ? Amount : this; }
		}

		/// <summary>
		/// Static constructor for commmon quantities
		/// </summary>
		static TQuantity()
		{
			// None is built first because the parameterless constructor reads None. While None
			// itself is being built, that field is still null, so None's first default unit has a
			// null quantity until the assignment further down replaces it.
			None = new TQuantity("None");
			Fraction = new TQuantity("Fraction");
			Time = new TQuantity("Time");
			Age = new TQuantity("Age");
			Weight = new TQuantity("Weight");
			Amount = new TQuantity("Amount");
			Volume = new TQuantity("Volume");
			Conc = new TQuantity("Conc", "Concentration");
			Rate = new TQuantity("Rate");
			SRate = new TQuantity("SRate", "Concentration Rate");
			FRate = new TQuantity("FRate", "Fractional Rate");
			Flow = new TQuantity("Flow");
			Length = new TQuantity("Length");
			Area = new TQuantity("Area");
			Bmi = new TQuantity("Bmi");
			Auc = new TQuantity("Auc");
			// Quantities is filled only at the end, after every quantity has its units.
			Quantities = new Dictionary<string, TQuantity>();

			// A unit created without a factor gets factor 1 from the TUnit constructors, so "mg",
			// "L", "mg/L" and the other defaults are the scale of their quantity.
			None.DefUnit = new TUnit(None, "-", 1);
			Fraction.DefUnit = new TUnit(Fraction, "-", 1);
			Time.DefUnit = new TUnit(Time, "h", 1);
			Age.DefUnit = new TUnit(Age, "year", 1);
			Weight.DefUnit = new TUnit(Weight, "kg", 1);
			Amount.DefUnit = new TUnit(Amount, "mg");
			Volume.DefUnit = new TUnit(Volume, "L");
			Conc.DefUnit = new TUnit(Conc, "mg/L");
			Rate.DefUnit = new TUnit(Rate, "mg/h");
			SRate.DefUnit = new TUnit(SRate, "mg/L/h");
			FRate.DefUnit = new TUnit(FRate, "1/h", 1);
			Flow.DefUnit = new TUnit(Flow, "L/h");
			Length.DefUnit = new TUnit(Length, "m");
			Area.DefUnit = new TUnit(Area, "m²");
			Bmi.DefUnit = new TUnit(Bmi, "kg/m²");
			// StdUnit is built with the TUnit copy constructor, so it is a separate object from
			// DefUnit. Setting Factor on one leaves the other unchanged.
			None.StdUnit = new TUnit(None.DefUnit);
			Fraction.StdUnit = new TUnit(Fraction.DefUnit);
			Time.StdUnit = new TUnit(Time.DefUnit);
			Age.StdUnit = new TUnit(Age.DefUnit);
			Weight.StdUnit = new TUnit(Weight.DefUnit);
			Amount.StdUnit = new TUnit(Amount.DefUnit);
			Volume.StdUnit = new TUnit(Volume.DefUnit);
			Conc.StdUnit = new TUnit(Conc.DefUnit);
			Rate.StdUnit = new TUnit(Rate.DefUnit);
			SRate.StdUnit = new TUnit(SRate.DefUnit);
			FRate.StdUnit = new TUnit(FRate.DefUnit);
			Flow.StdUnit = new TUnit(Flow.DefUnit);
			Length.StdUnit = new TUnit(Length.DefUnit);
			Area.StdUnit = new TUnit(Area.DefUnit);
			Bmi.StdUnit = new TUnit(Bmi.DefUnit);
			// Auc is given no default unit here, so it keeps the "Undefined" unit from the
			// parameterless constructor. Its StdUnit copies that unit, and no units are added to
			// Auc.
			Auc.StdUnit = new TUnit(Auc.DefUnit);

			// The dictionary receives the DefUnit object itself, not a copy, so a change to that
			// entry's Factor also shows through DefUnit.
			None.Add(None.DefUnit);

			Fraction.Add(Fraction.DefUnit);
			Fraction.Add(new TUnit(Fraction, "%", 0.01));
			Fraction.Add(new TUnit(Fraction, "‰", 0.001));

			Time.Add(Time.DefUnit);
			Time.Add(new TUnit(Time, "ms", 1.0 / 60 / 60 / 1000));
			Time.Add(new TUnit(Time, "s", 1.0 / 60 / 60));
			Time.Add(new TUnit(Time, "min", 1.0 / 60));
			Time.Add(new TUnit(Time, "day", 24));
			Time.Add(new TUnit(Time, "week", 24 * 7));
			// One year is 8765.82 h, which is 365.2425 days of 24 h; a month is a twelfth of that,
			// about 730.485 h.
			Time.Add(new TUnit(Time, "month", 8765.82 / 12));
			Time.Add(new TUnit(Time, "year", 8765.82));

			Age.Add(Age.DefUnit);
			// Age is counted in years, so one day is 1/365.2425 year, matching the year length
			// used under Time.
			Age.Add(new TUnit(Age, "day", 1.0 / 365.2425));
			Age.Add(new TUnit(Age, "week", 1.0 / 52));
			Age.Add(new TUnit(Age, "month", 1.0 / 12));

			Weight.Add(Weight.DefUnit);
			Weight.Add(new TUnit(Weight, "lb", 0.45359237)); // Pound

			Amount.Add(Amount.DefUnit);
			Amount.Add(new TUnit(Amount, "pg", 1e-9));
			Amount.Add(new TUnit(Amount, "ng", 1e-6));
			Amount.Add(new TUnit(Amount, "µg", 1e-3));
			Amount.Add(new TUnit(Amount, "g", 1000));
			Amount.Add(new TUnit(Amount, "mU", 1));
			Amount.Add(new TUnit(Amount, "pU", 1e-9));
			Amount.Add(new TUnit(Amount, "nU", 1e-6));
			Amount.Add(new TUnit(Amount, "µU", 1e-3));
			Amount.Add(new TUnit(Amount, "U", 1000));
			// Molar units reuse the mass factors ("mmol" has the same factor as "mg") and differ
			// only by the IsMolar flag. That flag is what BaseQuantity checks.
			Amount.Add(new TUnit(Amount, "mmol", 1, true));
			Amount.Add(new TUnit(Amount, "pmol", 1e-9, true));
			Amount.Add(new TUnit(Amount, "nmol", 1e-6, true));
			Amount.Add(new TUnit(Amount, "µmol", 1e-3, true));
			Amount.Add(new TUnit(Amount, "mol", 1000, true));
 
			Volume.Add(Volume.DefUnit);
			Volume.Add(new TUnit(Volume, "mL", 1e-3));

			Conc.Add(Conc.DefUnit);
			Conc.Add(new TUnit(Conc, "pg/L", 1e-9));
			Conc.Add(new TUnit(Conc, "ng/L", 1e-6));
			Conc.Add(new TUnit(Conc, "µg/L", 1e-3));
			Conc.Add(new TUnit(Conc, "g/L", 1000));
			Conc.Add(new TUnit(Conc, "pg/mL", 1e-6));
			Conc.Add(new TUnit(Conc, "ng/mL", 1e-3));
			Conc.Add(new TUnit(Conc, "µg/mL", 1));
			Conc.Add(new TUnit(Conc, "mg/mL", 1000));
			Conc.Add(new TUnit(Conc, "g/mL", 1e6));
			// One mg/dL is 10 mg/L, because one decilitre is a tenth of a litre.
			Conc.Add(new TUnit(Conc, "mg/dL", 10));
			Conc.Add(new TUnit(Conc, "mU/L", 1));
			Conc.Add(new TUnit(Conc, "pU/L", 1e-9));
			Conc.Add(new TUnit(Conc, "nU/L", 1e-6));
			Conc.Add(new TUnit(Conc, "µU/L", 1e-3));
			Conc.Add(new TUnit(Conc, "U/L", 1000));
			Conc.Add(new TUnit(Conc, "pU/mL", 1e-6));
			Conc.Add(new TUnit(Conc, "nU/mL", 1e-3));
			Conc.Add(new TUnit(Conc, "µU/mL", 1));
			Conc.Add(new TUnit(Conc, "mU/mL", 1000));
			Conc.Add(new TUnit(Conc, "U/mL", 1e6));
			Conc.Add(new TUnit(Conc, "mU/dL", 10));
			Conc.Add(new TUnit(Conc, "U/dL", 10000));
			Conc.Add(new TUnit(Conc, "mmol/L", 1, true));
			Conc.Add(new TUnit(Conc, "pmol/L", 1e-9, true));
			Conc.Add(new TUnit(Conc, "nmol/L", 1e-6, true));
			Conc.Add(new TUnit(Conc, "µmol/L", 1e-3, true));
			Conc.Add(new TUnit(Conc, "mol/L", 1000, true));
			Conc.Add(new TUnit(Conc, "pmol/mL", 1e-6, true));
			Conc.Add(new TUnit(Conc, "nmol/mL", 1e-3, true));
			Conc.Add(new TUnit(Conc, "µmol/mL", 1, true));
			Conc.Add(new TUnit(Conc, "mmol/mL", 1000, true));
			Conc.Add(new TUnit(Conc, "mol/mL", 1e6, true));

			Rate.Add(Rate.DefUnit);
			Rate.Add(new TUnit(Rate, "pg/h", 1e-9));
			Rate.Add(new TUnit(Rate, "ng/h", 1e-6));
			Rate.Add(new TUnit(Rate, "µg/h", 1e-3));
			Rate.Add(new TUnit(Rate, "g/h", 1000));
			// Rates are per hour, so a per-minute unit multiplies by 60. For example, 1 µg/min =
			// 1e-3 × 60 = 0.06 mg/h.
			Rate.Add(new TUnit(Rate, "pg/min", 1e-9 * 60));
			Rate.Add(new TUnit(Rate, "ng/min", 1e-6 * 60));
			Rate.Add(new TUnit(Rate, "µg/min", 1e-3 * 60));
			Rate.Add(new TUnit(Rate, "mg/min", 1.0 * 60));
			Rate.Add(new TUnit(Rate, "g/min", 1000.0 * 60));
			Rate.Add(new TUnit(Rate, "pg/s", 1e-9 * 60 * 60));
			Rate.Add(new TUnit(Rate, "ng/s", 1e-6 * 60 * 60));
			Rate.Add(new TUnit(Rate, "µg/s", 1e-3 * 60 * 60));
			Rate.Add(new TUnit(Rate, "mg/s", 1.0 * 60 * 60));
			Rate.Add(new TUnit(Rate, "g/s", 1000.0 * 60 * 60));
			// Unit (U) rates use the same scale as mg rates: 1 mU/h = 1 mg/h.
			Rate.Add(new TUnit(Rate, "mU/h", 1));
			Rate.Add(new TUnit(Rate, "pU/h", 1e-9));
			Rate.Add(new TUnit(Rate, "nU/h", 1e-6));
			Rate.Add(new TUnit(Rate, "µU/h", 1e-3));
			Rate.Add(new TUnit(Rate, "U/h", 1000));
			Rate.Add(new TUnit(Rate, "pU/min", 1e-9 * 60));
			Rate.Add(new TUnit(Rate, "nU/min", 1e-6 * 60));
			Rate.Add(new TUnit(Rate, "µU/min", 1e-3 * 60));
			Rate.Add(new TUnit(Rate, "mU/min", 1.0 * 60));
			Rate.Add(new TUnit(Rate, "U/min", 1000.0 * 60));
			Rate.Add(new TUnit(Rate, "pU/s", 1e-9 * 60 * 60));
			Rate.Add(new TUnit(Rate, "nU/s", 1e-6 * 60 * 60));
			Rate.Add(new TUnit(Rate, "µU/s", 1e-3 * 60 * 60));
			Rate.Add(new TUnit(Rate, "mU/s", 1.0 * 60 * 60));
			Rate.Add(new TUnit(Rate, "U/s", 1000.0 * 60 * 60));
			Rate.Add(new TUnit(Rate, "mmol/h", 1, true));
			Rate.Add(new TUnit(Rate, "pmol/h", 1e-9, true));
			Rate.Add(new TUnit(Rate, "nmol/h", 1e-6, true));
			Rate.Add(new TUnit(Rate, "µmol/h", 1e-3, true));
			Rate.Add(new TUnit(Rate, "mol/h", 1000, true));
			Rate.Add(new TUnit(Rate, "pmol/min", 1e-9 * 60, true));
			Rate.Add(new TUnit(Rate, "nmol/min", 1e-6 * 60, true));
			Rate.Add(new TUnit(Rate, "µmol/min", 1e-3 * 60, true));
			Rate.Add(new TUnit(Rate, "mmol/min", 1.0 * 60, true));
			Rate.Add(new TUnit(Rate, "mol/min", 1000.0 * 60, true));
			Rate.Add(new TUnit(Rate, "pmol/s", 1e-9 * 60 * 60, true));
			Rate.Add(new TUnit(Rate, "nmol/s", 1e-6 * 60 * 60, true));
			Rate.Add(new TUnit(Rate, "µmol/s", 1e-3 * 60 * 60, true));
			Rate.Add(new TUnit(Rate, "mmol/s", 1.0 * 60 * 60, true));
			Rate.Add(new TUnit(Rate, "mol/s", 1000.0 * 60 * 60, true));

			SRate.Add(SRate.DefUnit);
			// ng/mL equals 1e-3 mg/L, and per day divides by 24, giving about 4.17e-5 mg/L/h.
			SRate.Add(new TUnit(SRate, "ng/mL/day", 1e-3 / 24));

			FRate.Add(FRate.DefUnit);
			// A fractional rate of 1 per second is 3600 per hour.
			FRate.Add(new TUnit(FRate, "1/s", 60.0 * 60));
			FRate.Add(new TUnit(FRate, "1/min", 60.0));
			FRate.Add(new TUnit(FRate, "1/day", 1.0 / 24));

			Flow.Add(Flow.DefUnit);
			// One mL/min is 1e-3 L × 60 = 0.06 L/h.
			Flow.Add(new TUnit(Flow, "mL/min", 1e-3 * 60)); 
			Flow.Add(new TUnit(Flow, "mL/h", 1e-3));

			Length.Add(Length.DefUnit);
			Length.Add(new TUnit(Length, "cm", 0.01));
			Length.Add(new TUnit(Length, "ft", 0.3048));
			Length.Add(new TUnit(Length, "in", 0.0254));

			Area.Add(Area.DefUnit);
			Area.Add(new TUnit(Area, "cm²", 1e-4));

			Bmi.Add(Bmi.DefUnit);

			// Quantities uses the default, case-sensitive comparer, unlike the Units dictionaries,
			// so "conc" does not find Conc.
			Quantities.Add(None.Name, None);
			Quantities.Add(Fraction.Name, Fraction);
			Quantities.Add(Time.Name, Time);
			Quantities.Add(Age.Name, Age);
			Quantities.Add(Weight.Name, Weight);
			Quantities.Add(Amount.Name, Amount);
			Quantities.Add(Volume.Name, Volume);
			Quantities.Add(Conc.Name, Conc);
			Quantities.Add(Rate.Name, Rate);
			Quantities.Add(SRate.Name, SRate);
			Quantities.Add(FRate.Name, FRate);
			Quantities.Add(Flow.Name, Flow);
			Quantities.Add(Length.Name, Length);
			Quantities.Add(Area.Name, Area);
			Quantities.Add(Bmi.Name, Bmi);
			Quantities.Add(Auc.Name, Auc);
		}

		/// <summary>
		/// Initializing constructor: Name = "", Description = ""
		/// </summary>
		public TQuantity()
		{
			// StdUnit stays null here. Only the static constructor, the clone constructor and Add
			// with std set give it a value.
			Name = "";
			Description = "";
			DefUnit = new TUnit(None, "Undefined");
			// Unit names match regardless of case, so "ML" finds "mL".
			Units = new Dictionary<string, TUnit>(StringComparer.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Initializing constructor: Name = value
		/// </summary>
		/// <param name="name">Name value</param>
		public TQuantity(string name)
			: this()
		{
			Name = name;
			Description = name;
		}

		/// <summary>
		/// Initializing constructor: Name = name
		/// </summary>
		/// <param name="name">Name value</param>
		/// <param name="description">Description value</param>
		public TQuantity(string name, string description)
			: this(name)
		{
			// An empty description keeps the name as the description, as set by the one-argument
			// constructor.
			if (description != "")
				Description = description;
		}

		/// <summary>
		/// Clone constructor
		/// </summary>
		/// <param name="quantity"></param>
		public TQuantity(TQuantity quantity)
			: this()
		{
			Name = quantity.Name;
			Description = quantity.Description;
			// The new dictionary holds the same TUnit objects as the source, so those units still
			// name the original quantity. Only DefUnit and StdUnit are copied into new objects.
			Units = new Dictionary<string, TUnit>(quantity.Units, StringComparer.InvariantCultureIgnoreCase);
			DefUnit = new TUnit(quantity.DefUnit);
			StdUnit = quantity.StdUnit == null ? null : new TUnit(quantity.StdUnit);
		}

		/// <summary>
		/// Convert quantity to string
		/// </summary>
		/// <returns>Result string</returns>
		public override string ToString()
		{
			// StdUnit and DefUnit must both be set, because both names are read.
			string fmt = "Quantity      = {0}\nStandard Unit = {1}\nDefault unit  = {2}\n";
			return string.Format(fmt, Name, StdUnit.Name, DefUnit.Name);
		}

		/// <summary>
		/// Add unit to dictionary
		/// </summary>
		/// <param name="unit">Unit to add</param>
		public void Add(TUnit unit)
		{
			// If a unit with the same name already exists, in any letter case, the first one is
			// kept and the new one is silently dropped.
			if (!Units.ContainsKey(unit.Name))
				Units.Add(unit.Name, unit);
		}

		/// <summary>
		/// Add unit to dictionary and set default and/or standard unit
		/// </summary>
		/// <param name="unit">Unit to add</param>
		/// <param name="std">>Set standard unit</param>
		/// <param name="def">>Set default unit</param>
		public void Add(TUnit unit, bool std, bool def)
		{
			// The dictionary keeps the passed unit, while StdUnit and DefUnit get copies of it. If
			// the name was already present, the dictionary keeps the old unit, but the copies are
			// still made from the new one.
			this.Add(unit);
			if (std) StdUnit = new TUnit(unit);
			if (def) DefUnit = new TUnit(unit);
		}

		/// <summary>
		/// Add quantity to dictionary
		/// </summary>
		/// <param name="quantity">Quantity to add</param>
		public static void Add(TQuantity quantity)
		{
			// A quantity whose name is already registered is ignored, so the built-in quantities
			// cannot be replaced through this method.
			if (!Quantities.ContainsKey(quantity.Name))
				Quantities.Add(quantity.Name, quantity);
		}

	} // End TQuantity
}

using System;
using System.Xml;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.ModLib
{
	/// <summary>
	/// Information about a unit
	/// </summary>
	public class TUnit
	{
		/// <summary>
		/// Unit name
		/// </summary>
		public string Name { get; private set; }
		/// <summary>
		/// Factor to standard unit
		/// </summary>
		public double Factor { get; set; }
		/// <summary>
		/// Unit has molar assay
		/// </summary>
		public bool IsMolar { get; private set; }
		/// <summary>
		/// Unit is a fixed unit
		/// </summary>
		public bool IsFixed { get; set; }
		/// <summary>
		/// Associated quantity
		/// </summary>
		public TQuantity Quantity { get; private set; }

		/// <summary>
		/// Initializing constructor: Name = "", Factor = 1, IsMolar = false, IsFixed = false, Quantity = TQuantity.None
		/// </summary>
		public TUnit()
		{
			// Quantity defaults to TQuantity.None, so the TQuantity static constructor must have
			// created None before any TUnit is built.
			Name = "";
			Factor = 1;
			IsMolar = false;
			IsFixed = false;
			Quantity = TQuantity.None;
		}

		/// <summary>
		/// Initializing constructor: Name = name, Factor = 1, IsMolar = false, IsFixed = false, Quantity = TQuantity.None
		/// </summary>
		/// <param name="name">Name value</param>
		public TUnit(string name)
			: this()
		{
			Name = name;
		}

		/// <summary>
		/// Initializing constructor: Name = name, IsMolar = ismolar, IsFixed = false, Quantity = TQuantity.None
		/// </summary>
		/// <param name="name">Name value</param>
		/// <param name="factor">Factor value</param>
		/// <param name="ismolar">IsMolar value</param>
		public TUnit(string name, double factor, bool ismolar)
			: this(name)
		{
			// Factor converts to the quantity's standard unit: a value in this unit times Factor
			// gives the standard value.
			Factor = factor;
			IsMolar = ismolar;
		}

		/// <summary>
		/// Initializing constructor: Quantity = quantity, Name = name, Factor = 1, IsMolar = false, IsFixed = false
		/// </summary>
		/// <param name="quantity">Quantity value</param>
		/// <param name="name">Name value</param>
		public TUnit(TQuantity quantity, string name)
			: this(name)
		{
			Quantity = quantity;
		}

		/// <summary>
		/// Initializing constructor: Quantity = quantity, Name = name, IsMolar = false, IsFixed = false
		/// </summary>
		/// <param name="quantity">Quantity name</param>
		/// <param name="name">Unit name</param>
		/// <param name="factor">Factor value</param>
		public TUnit(TQuantity quantity, string name, double factor)
			: this(name, factor, false)
		{
			Quantity = quantity;
		}

		/// <summary>
		/// Initializing constructor: Quantity = quantity, Name = name, Factor = factor, IsMolar = ismolar, IsFixed = false
		/// </summary>
		/// <param name="quantity">Quantity value</param>
		/// <param name="name">Name value</param>
		/// <param name="factor">Factor value</param>
		/// <param name="ismolar">IsMolar value</param>
		public TUnit(TQuantity quantity, string name, double factor, bool ismolar)
			: this(name, factor, ismolar)
		{
			Quantity = quantity;
		}

		/// <summary>
		/// Clone constructor
		/// </summary>
		/// <param name="unit"></param>
		public TUnit(TUnit unit)
			: this(unit.Quantity, unit.Name, unit.Factor, unit.IsMolar)
		{
		}

		/// <summary>
		/// Check unit equivalence
		/// </summary>
		/// <param name="unit">Unit to check</param>
		/// <returns>'true' if equivalent, 'false' otherwise</returns>
		public bool IsEquivalent(TUnit unit)
		{
			// Factors are compared exactly, and quantities only by name.
			return Name == unit.Name && Factor == unit.Factor && IsMolar == unit.IsMolar && Quantity.Name == unit.Quantity.Name;
		}

		/// <summary>
		/// Convert unit to source code
		/// </summary>
		/// <returns>Result code</returns>
		public string ToSource()
		{
			string quantity = "TQuantity." + Quantity.Name;
			// Factor is written with the invariant culture, so the generated source always uses a
			// period as decimal separator.
			string strUnit = ", \"" + Name + "\", " + Factor.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + (IsMolar ? "true" : "false");
	
			// Check standard quantity
			if (TQuantity.Quantities.ContainsKey(Quantity.Name))
			{
				// Check if standard unit
				if (Quantity.Units.ContainsKey(Name))
					strUnit = ".Units[\"" + Name + "\"]";
			}
			else
			{
				// An unknown quantity is rebuilt from its name, and the description is only added
				// when it differs from the name.
				if (Quantity.Description == Quantity.Name)
					quantity = "new TQuantity(\"" + Quantity.Name + "\")";
				else
                    quantity = "new TQuantity(\"" + Quantity.Name + "\",\"" + Quantity.Description + "\")";
			}
			
			return "new TUnit(" + quantity + strUnit + ")";
		}

		/// <summary>
		/// Convert unit to XML
		/// </summary>
		/// <param name="e">XmlElement to use for input/output</param>
		public void ToXML(XmlElement e)
		{
			e.SetAttribute("value", Name);
			e.SetAttribute("type", GetType().Name);
			// Culture-dependent numeric text, just like in TSubstance.ToXML.
			e.SetAttribute("factor", Factor.ToString());
			e.SetAttribute("quantity", Quantity.Name);
			e.SetAttribute("description", Quantity.Description);
			e.SetAttribute("ismolar", IsMolar.ToString());
		}

		/// <summary>
		/// Convert unit to string
		/// </summary>
		/// <returns>Result string</returns>
		public override string ToString()
		{
			string fmt = "Unit     = {0}\nQuantity = {1}\n";
			
			return string.Format(fmt, Name, Quantity.Name);
		}

	} // End TUnit
}

using System;
using System.Xml;

namespace Sysatro.Edsim.ModLib
{
	/// <summary>
	/// Information about a substance
	/// </summary>
    public class TSubstance
    {
		/// <summary>
		/// A shared default substance with molecular weight 1, so molar conversions leave values
		/// unchanged.
		/// </summary>
		public static readonly TSubstance None = new TSubstance("None", 1);

		/// <summary>
		/// Substance name
		/// </summary>
		public string Name { get; private set; }
		/// <summary>
		/// Molecular weight (only for molar assay)
		/// </summary>
		public double MolWeight { get; private set; }

		/// <summary>
		/// Initializing constructor: Name = "", MolWeigt = 1
		/// </summary>
		public TSubstance()
		{
			Name = "";
            MolWeight = 1;
		}

		/// <summary>
		/// Initializing constructor: Name = name, MolWeigt = 1
		/// </summary>
		/// <param name="name">Name value</param>
		public TSubstance(string name)
			: this()
		{
			Name = name;
		}

		/// <summary>
		/// Initializing constructor
		/// </summary>
		/// <param name="name">Name value</param>
		/// <param name="molweight">Molecular weight value</param>
		public TSubstance(string name, double molweight)
			: this(name)
		{
            MolWeight = molweight;
		}

		/// <summary>
		/// Check substance equivalence
		/// </summary>
		/// <param name="substance">Substance to check</param>
		/// <returns>'true' if equivalent, 'false' otherwise</returns>
		public bool IsEquivalent(TSubstance substance)
		{
			// Molecular weights are compared exactly as doubles.
			return Name == substance.Name && MolWeight == substance.MolWeight;
		}

		/// <summary>
		/// Convert substance to source code
		/// </summary>
		/// <returns>Result code</returns>
		public string ToSource()
		{
			// MolWeight is formatted with the invariant culture, so the decimal separator is
			// always valid in C# source.
			return "new TSubstance(\"" + Name + "\", " + MolWeight.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + ")";
		}

		/// <summary>
		/// Convert substance to XML
		/// </summary>
		/// <param name="e">XmlElement to use for input/output</param>
		public void ToXML(XmlElement e)
		{
			e.SetAttribute("value", Name);
			e.SetAttribute("type", GetType().Name);
            // Also culture-dependent formatting, so the value must be read back under the same
            // culture.
            e.SetAttribute("molweight", MolWeight.ToString());
		}

    } // End TSubstance
}

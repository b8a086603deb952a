using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Sysatro.Edsim.PolExp;

namespace Sysatro.Edsim.MwpLib
{
	/// <summary>
	/// Drug Data Object
	/// </summary>
	public class Drug
	{
		#region MwpDrug
		[XmlAttribute]
		public string Name;
		[XmlAttribute]
		public string NameLOC;
		[XmlAttribute]
		public string NameMOD;
		[XmlAttribute]
		public int RecNo;
		[XmlIgnore]
		public DateTime LastMod;
		public bool DosCav;
		public bool LogConc;
		public bool LogParm;
		public int  KclMethod; // K+ to K+Cl-
		public int  KclMethod2; // K+ to K+Cl-
		public double AlloExp;
		public string Meta;
		public double Fm;
		public double FmSd;
		public int Pcomp;
		public int Ncomp;
		public string Roa;
		public RoaMap RoaS;
		public string Ref;
		public double Tinf;
		public double Tdur;
		/// <summary>
		/// Set here and again in the constructor; both assignments give AUTO.
		/// </summary>
		public ELTarget LTarget = ELTarget.AUTO;
		public double pSS = 99;
		public EMTarget MTarget;
		public double Ttop = 0.5; // Additional time for solving hypotensive events
		public bool EVTmax = true;
		// Optimization Control Data
		public int TimeOut = 10000;
		public double TintMax = 1000;
		public double Eps = 0.0001;
		public int Nmax = 200;
		public int Omax = 10;
		public int ITmax = 5;
		// User defaults
		public string ScaleX = "h";
		public string ScaleY = "LIN";
		#endregion

		/// <summary>
		/// Units
		/// </summary>
		public string CUnit;
		public string DUnit;
		// Drug Data
		public double MW; // Molecular Weight
		public double MetaMW; // Metabolite Molecular Weight
		public double Gmax; // Maximum Therapeutic Event Rate
		// EM
		[XmlIgnore]
		public string DosAlgo; // Blank, since we don't use Surgeon.
		public double Tdal; // *** NOT IN EDSIM ***: Dialysis Period
		/// <summary>
		/// The lists are not created in the constructor, so they stay null until they are filled or
		/// read from XML.
		/// </summary>
		[XmlArray("DoseUnits")]
		[XmlArrayItem("DoseUnit")]
		public List<double> DoseUnits;
		[XmlArray("TimeUnits")]
		[XmlArrayItem("TimeUnit")]
		public List<double> TimeUnits;

		/// <summary>
		/// Defaults for a new drug: one compartment, IV route, 0.5 infusion time, plasma target
		/// with AMTSS, allometric exponent 0.75.
		/// </summary>
		public Drug ()
		{
			Ncomp = 1;
			Tinf = 0.5;
			Tdur = 0;
			Roa = "IV";
			LTarget = ELTarget.AUTO;
			MTarget = EMTarget.AVE_AUTO; // default
			AlloExp = 0.75;
		}

		#region MwpDrug

		/// <summary>
		/// For File reading/writing only.
		/// Date formatted as string, for easy writing and reading
		/// </summary>
		[XmlAttribute("LastMod")]
		public String _LastMod {
			// Written as date only, so any time of day in LastMod is lost when the drug is saved
			// and read back.
			get { return MwpData.Date2String(ref LastMod, "yyyy-MM-dd"); }
			set { LastMod = MwpData.String2Date(value); }
		}
		#endregion
	}
}

using System;
using System.Collections.Generic;

using Sysatro.Edsim.PolExp;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;

namespace Sysatro.Edsim.MwpLib
{
	/// <summary>
	/// Patient Data Object
	/// </summary>
	public class Patient
	{
		[System.Xml.Serialization.XmlAttribute]
		public string Num;
		[System.Xml.Serialization.XmlAttribute]
		public string Name;
		[System.Xml.Serialization.XmlAttribute]
		public int RecNo;
		[System.Xml.Serialization.XmlIgnore]
		public DateTime LastMod;
		[System.Xml.Serialization.XmlIgnore]
		public DateTime Hsd; // His Start Date
		[System.Xml.Serialization.XmlIgnore]
		public DateTime Hed; // His End Date // Don't use DateTime in XML serialization
		[System.Xml.Serialization.XmlIgnore]
		public DateTime Dob; // Date of Birth
		[System.Xml.Serialization.XmlAttribute]
		public int Sex; // 0 = M, 1 = F
		public int ParmComp;
		public string Address;
		public string Zip;
		public string City;
		public string Doctor;
		public string Physician;
		public string Ward;
		public string Room;
		public string Patho;

		/// <summary>
		/// HisNotes is not created in the constructor and stays null until it is filled or read
		/// from XML.
		/// </summary>
		[System.Xml.Serialization.XmlArray("HisNotes")]
		[System.Xml.Serialization.XmlArrayItem("HisNote")]
		public List<HisNote> HisNotes;

		/// <summary>
		/// Constructor
		/// </summary>
		public Patient ()
		{
			Name = "MW";
			// A new patient gets a birth date 55 years before now, so Dob is never MinValue and
			// _Dob is never empty until it is set.
			Dob = DateTime.Now.AddYears(-55);
		}

		/// <summary>
		/// Date of Birth
		/// Used for File read/write; converted into string
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("Dob")]
		public String _Dob
		{
			get { return MwpData.Date2String (ref Dob, "yyyy-MM-dd"); }
			set { Dob = MwpData.String2Date (value); }
		}

		/// <summary>
		/// Date Start
		/// Used for File read/write; converted into string
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("Hsd")]
		public String _Hsd
		{
			// History start and end keep hours and minutes; Dob and LastMod keep only the day.
			get { return MwpData.Date2String (ref Hsd, "yyyy-MM-dd HH:mm"); }
			set { Hsd = MwpData.String2Date (value); }
		}

		/// <summary>
		/// Date End
		/// Used for File read/write; converted into string
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("Hed")]
		public String _Hed {
			get { return MwpData.Date2String (ref Hed, "yyyy-MM-dd HH:mm"); }
			set { Hed = MwpData.String2Date (value); }
		}
		/// <summary>
		/// last modified
		/// Used for File read/write; converted into string
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		[System.Xml.Serialization.XmlAttribute("LastMod")]
		public String _LastMod {
			get { return MwpData.Date2String (ref LastMod, "yyyy-MM-dd"); }
			set { LastMod = MwpData.String2Date (value); }
		}

		/// <summary>
		/// Dose and observation times are kept as clock hours after the history start; across a
		/// change of daylight saving time the hours that really pass differ from them by the shift,
		/// which is put right here.
		/// </summary>
		public void FixSequenceDST (TWorkModel model)
		{
			Func<double, double> elapsed = t => (Hsd.AddHours(t).ToUniversalTime() - Hsd.ToUniversalTime()).TotalHours;
			foreach (TObject obj in model.Objects.Values)
				foreach (TEvent evt in obj.Events)
					evt.Tnul = elapsed(evt.Tnul);
			foreach (TVariable var in model.Variables.Values)
				foreach (TObservation obs in var.Observations)
					obs.Tobs = elapsed(obs.Tobs);
		}
	}

	/// <summary>
	/// History of Hid action and Note text
	/// </summary>
	// Used for Xml serialization
	public class HisNote
	{
		[System.Xml.Serialization.XmlIgnore]
		public DateTime Hid; // His Date // Don't use DateTime in XML serialization

		[System.Xml.Serialization.XmlAttribute]
		public string Note;

		/// <summary>
		/// For File Read/Write: Date converted to string
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("Hid")]
		public String _Hid {
			// An unset Hid is written as an empty attribute and read back as MinValue.
			get { return MwpData.Date2String (ref Hid, "yyyy-MM-dd HH:mm"); }
			set { Hid = MwpData.String2Date (value); }
		}
	}
}

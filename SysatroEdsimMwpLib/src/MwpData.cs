using System;
using System.Xml.Serialization;

using Sysatro.Edsim.PolExp;

namespace Sysatro.Edsim.MwpLib
{
	/// <summary>
	/// Mega class: contains Patient- and Drug data.
	/// </summary>
	public class MwpData
	{
		public Drug Drug;
		public Patient Patient;

		public MwpData ()
		{
			Drug = new Drug ();
			Patient = null;
		}

		/// <summary>
		/// Brings model data of an older MwPharm into the form this version reads; the data written
		/// by this version need nothing.
		/// </summary>
		public void UpgradeModel (Sysatro.Edsim.ModWrk.TWorkModel model)
		{
		}

		public static string Date2String (ref DateTime date, string format)
		{
			// Convert empty (unassigned) date to empty string
			if (date == DateTime.MinValue) {
				// DateTime.MinValue marks an unset date and is written as an empty string, so
				// String2Date can map it back to MinValue.
				return "";
			}

			return date.ToString(format);
		}

		/// <summary>
		/// Convert string to DateTime
		/// </summary>
		public static DateTime String2Date (string date)
		{
			// Convert empty string to empty (unassigned) date
			if (date == "") {
				return DateTime.MinValue;
			} else {
				// Parsing uses the current culture; a non-empty string that does not parse makes
				// DateTime.Parse throw.
				return DateTime.Parse (date);
			}
		}
	}
}

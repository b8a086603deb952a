namespace Sysatro.Edsim.MwpLib
{
	/// <summary>
	/// Route of Administration mapping
	/// </summary>
	public struct RoaMap
	{
		public bool PO;
		public bool IM;
		/// <summary>
		/// IN, IF and IFS are not routes; they carry the dose weight, infusion and syringe
		/// settings.
		/// </summary>
		public bool IN; // Hack to set Dose Weight (Yes/No)
		public bool IF; // Hack to set Infusion Data
		public bool IFS; // Hack for syringe
	}
}

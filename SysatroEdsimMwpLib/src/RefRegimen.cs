using System.Xml.Serialization;

namespace Sysatro.Edsim.MwpLib
{
    /// <summary>
    /// Describes reference dosage regimen (used for AUC calculation)
    /// </summary>
    public class RefRegimen
    {
        /// <summary>
        /// Fields are public and unattributed, so XML serialization writes each as a child element.
        /// </summary>
        public double Load;
        public double Dose;
        public double Tint;
        public double Tdur;
        public int Ndos;

    }


    /// <summary>
    /// Describes the appearannce of a single graph curve
    /// </summary>
    public class PlotSlot
    {
        /// <summary>
        /// Each field is written as an XML attribute. Visible and Color are ints.
        /// </summary>
        [XmlAttribute]
        public string Slot;
        [XmlAttribute]
        public string Vname;
        [XmlAttribute]
        public int Visible;
        [XmlAttribute]
        public int Color;

    }
}

/*
 * Holds the font and interior settings of a workbook cell style in XML-serialisable form, read
 * from either a range or a named style and written back to either. Name is stored without its
 * first three characters, which Theme treats as the mwp prefix and adds back when matching.
 */
using SpreadsheetGear;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Sysatro.Edsim.TheLib
{
    public class RangeStyle
    {
        [XmlAttribute]
        public string Name;

        public string FontName;
        public double FontSize;
        public string FontColor;
        public Boolean FontBold;
        public Boolean FontItalic;
        public UnderlineStyle FontUnderline;
        public string InteriorColor;

        /// <summary>
        /// Live reference to the style last read; it is not serialised, so it is null on an
        /// instance loaded from XML.
        /// </summary>
        [XmlIgnore]
        public IStyle Style;

        public void GetStyle(IRange obj)
        {
            Style = obj.Style;
            // Remove throws ArgumentOutOfRangeException when the style name has fewer than three
            // characters.
            Name = obj.Style.Name.Remove(0, 3);
            FontName = obj.Font.Name;
            FontSize = obj.Font.Size;
            FontColor = Theme.HexColor(obj.Font.Color);
            FontBold = obj.Font.Bold;
            FontItalic = obj.Font.Italic;
            FontUnderline = obj.Font.Underline;
            InteriorColor = Theme.HexColor(obj.Interior.Color);
        }

        public void GetStyle(IStyle obj)
        {
            Style = obj;
            Name = obj.Name.Remove(0, 3);
            FontName = obj.Font.Name;
            FontSize = obj.Font.Size;
            FontColor = Theme.HexColor(obj.Font.Color);
            FontBold = obj.Font.Bold;
            FontItalic = obj.Font.Italic;
            FontUnderline = obj.Font.Underline;
            InteriorColor = Theme.HexColor(obj.Interior.Color);
        }

        /// <summary>
        /// Every field is written, so a null colour string makes ColorFromRGB throw after the
        /// earlier font fields have already been applied.
        /// </summary>
        public void SetStyle(IRange obj)
        {
            obj.Font.Name = FontName;
            obj.Font.Size = FontSize;
            obj.Font.Color = Theme.ColorFromRGB(FontColor);
            obj.Font.Bold = FontBold;
            obj.Font.Italic = FontItalic;
            obj.Font.Underline = FontUnderline;
            obj.Interior.Color = Theme.ColorFromRGB(InteriorColor);
        }

        public void SetStyle(IStyle obj)
        {
            obj.Font.Name = FontName;
            obj.Font.Size = FontSize;
            obj.Font.Color = Theme.ColorFromRGB(FontColor);
            obj.Font.Bold = FontBold;
            obj.Font.Italic = FontItalic;
            obj.Font.Underline = FontUnderline;
            obj.Interior.Color = Theme.ColorFromRGB(InteriorColor);
        }
    }
}

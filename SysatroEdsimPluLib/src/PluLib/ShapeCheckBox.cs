/*
 * Wraps a spreadsheet shape as a check box whose state is its text: any text means checked, and
 * empty text means unchecked. The constructor sets a 9-point Wingdings font and keeps the shape's
 * first character as the mark to write when checked, falling back to 'ü' when the shape is empty.
 * With no value given, the initial state follows whether the shape had text.
 */
namespace Sysatro.Edsim.PluLib
{
    using SpreadsheetGear;
    using SpreadsheetGear.Shapes;
    using SpreadsheetGear.Windows.Forms;
    using ModWrk;
    using System.Drawing;
    using SpreadsheetGear.Formulas;
    using XmlLib;
    using Sysatro.Edsim;

    public class ShapeCheckBox
    {

        IShape checkBox;
        string check;

        public ShapeCheckBox(IShape checkBox, bool? value=null)
        {
            this.checkBox = checkBox;
            checkBox.TextFrame.Characters.Font.Name = "Wingdings";
            checkBox.TextFrame.Characters.Font.Size = 9;
            if (checkBox.TextFrame.Characters.Text!="")
            {
                this.check = checkBox.TextFrame.Characters.Text[0].ToString();
                if (!value.HasValue) value = true;
            }
            else
            {
                this.check = 'ü'.ToString();
                if (!value.HasValue) value = false;
            }
            if (value.HasValue)
            {
                // Setting Checked replaces the whole text with the single kept mark, so any text
                // after the first character is dropped.
                Checked = value.Value;
            }
        }

        public bool Checked
        {
            get
            {
                return checkBox.TextFrame.Characters.Text != "" ? true : false;
            }
            set
            {
                checkBox.TextFrame.Characters.Text = value ? check : "";
            }
        }

        public bool Visible
        {
            get
            {
                return checkBox.Visible;
            }
            set
            {
                checkBox.Visible = value;
            }
        }

        public SpreadsheetGear.IRange Cell
        {
            get
            {
                return this.checkBox.TopLeftCell;
            }
        }
    }
}

/*
 * Helpers that turn plain worksheet cells into controls. A check box or colour picker is a
 * Wingdings cell holding one marker character, recognized by its font plus that first character;
 * Click toggles it or opens a colour dialog, lifting sheet protection for the change. List boxes
 * are cells with list validation, filled from a separator-joined string or from items written to
 * the Tmp sheet, and can be auto-completed or cycled. Other helpers add comments and numeric
 * validation, reset Wingdings cells to a default range's format, and copy values column by column
 * between a range and a list.
 */
namespace Sysatro.Edsim.PluLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SpreadsheetGear;
    using SpreadsheetGear.Shapes;
    using SpreadsheetGear.Windows.Forms;
    using ModWrk;
    using System.Drawing;
    using SpreadsheetGear.Formulas;
    using XmlLib;
    using System.Globalization;
    using Sysatro.Edsim;

    public static class SpecialCells
    {

        // Checkbox functions
        public static void ToggleCheckBox(IRange cell)
        {
            // GetCheckBox reads a null cell as false, so toggling an empty cell writes the checked
            // marker.
            SetCheckBox(!GetCheckBox(cell), cell);
        }

        public static void SetCheckBox(bool value, IRange cell)
        {
            // 'þ' (code 254) marks checked and '¨' (code 168) marks unchecked; GetCheckBox and
            // IsCheckBox compare against these same codes.
            var str = value ? 'þ' : '¨';
            cell.Value = str.ToString();
        }

        // Color picker functions
        public static void SetColorPicker(int color, IRange cell)
        {
            // For example, -1, the ARGB value of opaque white returned by the colour dialog, masks
            // to 0xFFFFFF and counts as white.
            color &= 0xFFFFFF;// ignore Alpha
            // White gets the 'o' marker and every other colour gets 'n'; GetColorPicker maps 'o'
            // back to white.
            var str = (color == 0xFFFFFF) ? 'o' : 'n';
            cell.Value = str.ToString();

            System.Drawing.Color c = System.Drawing.Color.FromArgb(color);
            c = System.Drawing.Color.FromArgb(255, c);         // Make sure alpha is fully opaque
            var color2 = SpreadsheetGear.Drawing.Color.GetSpreadsheetGearColor(c);
            // For white the font is set to black rather than the colour, so white is carried only
            // by the 'o' marker.
            if (color == 0xFFFFFF)
                cell.Font.Color = Colors.Black;
            else
                cell.Font.Color = color2;
        }

        public static bool GetCheckBox(this IRange cell)
        {
            // Only the first character counts; any other character, including '¨', reads as
            // unchecked.
            if (cell.Value == null) return false;
            return cell.Value.ToString()[0] == 254;
        }

        public static int GetColorPicker(this IRange cell)
        {
            // A null cell or the 'o' marker gives 0xFFFFFF; otherwise the font colour's ToArgb
            // value is returned as it is.
            return cell.Value == null || cell.Value.ToString()[0] == 'o' ? 0xFFFFFF : cell.Font.Color.ToArgb();
        }

        // Special cell functions
        public static bool IsCheckBox(IRange cell)
        {
            // The marker counts only together with a Wingdings font in any letter case, so a plain
            // cell with the same character is not a check box.
            if (cell != null && cell.Value != null && cell.Font.Name.ToLower() == "wingdings")
            {
                if (cell.Value.ToString()[0] == 168 || cell.Value.ToString()[0] == 254) return true;
            }
            return false;
        }

        public static bool IsColorPicker(IRange cell)
        {
            if (cell != null && cell.Value != null && cell.Font.Name.ToLower() == "wingdings")
            {
                // 'n' and 'o' count only in a Wingdings cell, so ordinary text starting with them
                // is not a colour picker.
                if (cell.Value.ToString()[0] == 'n' || cell.Value.ToString()[0] == 'o') return true;
            }
            return false;
        }

        public static bool IsSpecialCell(IRange cell)
        {
            return IsCheckBox(cell) || IsColorPicker(cell);
        }

        public static bool IsListBox(IRange cell)
        {
            return cell.HasValidation && cell.Validation.Type == ValidationType.List;
        }

        public static bool AutoListBox(WorkbookView view, IRange cell, string entry)
        {
            // The validation formula is split on the workbook culture's list separator, the same
            // separator AddListbox uses to join literal items.
            var items = cell.Validation.Formula1.Split(cell.WorkbookSet.Culture.TextInfo.ListSeparator.ToCharArray());
            // Case-insensitive prefix matches are tried first; for example, with items Red, Green
            // and Grey, the entry "gr" picks Green, the first match.
            var match = items.Where(it => it.ToLower().StartsWith(entry.ToLower())).ToArray();
            // An empty entry would match every item, so it is rejected and the method returns
            // false.
            if (match.Length > 0 && entry != "")
            {
                SpreadsheetGearExtensions.UndoValue(cell, view, match[0] );
                return true;
            }
            // A substring match is used only when no item starts with the entry; for example, "ee"
            // picks Green.
            match = items.Where(it => it.ToLower().Contains(entry.ToLower())).ToArray();
            if (match.Length > 0 && entry != "")
            {
                SpreadsheetGearExtensions.UndoValue(cell, view, match[0] );
                return true;
            }
            return false;
        }

        public static void AddCheckBox(IRange r, bool value, bool align = true)
        {
            var rh = r.RowHeight;
            r.Font.Name = "Wingdings";
            r.Font.Size = 14;
            r.Font.Bold = true;
            // Restoring the saved height keeps the row as tall as it was before the font change to
            // 14 points.
            r.RowHeight = rh;
            // With align, the marker is centred both ways; otherwise the cell keeps its existing
            // alignment.
            if (align)
            {
                r.HorizontalAlignment = HAlign.Center;
                r.VerticalAlignment = VAlign.Center;
            }
            SetCheckBox(value, r);
        }

        public static void AddColorPicker(IRange r, int color, bool align = true)
        {
            // This is the same setup as AddCheckBox, except that the font is not made bold.
            var rh = r.RowHeight;
            r.Font.Name = "Wingdings";
            r.Font.Size = 14;
            r.RowHeight = rh;
            if (align)
            {
                r.HorizontalAlignment = HAlign.Center;
                r.VerticalAlignment = VAlign.Center;
            }
            SetColorPicker(color, r);
        }

        public static void RemoveSpecialCells(IRange defRange)
        {
            // The whole used range of the sheet is scanned, area by area and cell by cell;
            // defRange only supplies the default value and format.
            var used = defRange.Worksheet.UsedRange;
            for (int i = 0; i < used.AreaCount; i++)
            {
                var area = used.Areas[i];
                for (int j = 0; j < area.RowCount; j++)
                {
                    for (int k = 0; k < area.ColumnCount; k++)
                    {
                        var cell = area.Cells[j, k];
                        RemoveSpecialCell(defRange, cell);
                    }
                }
            }
        }

        public static void RemoveSpecialCell(IRange defRange, IRange cell)
        {
            // Any Wingdings cell is reset, whether or not it holds a marker; its bold setting and
            // font colour are left unchanged.
            if (cell.Font.Name.ToLower() == "wingdings")
            {
                cell.Value = defRange.Value;
                cell.Font.Name = defRange.Font.Name;
                cell.Font.Size = defRange.Font.Size;
                cell.HorizontalAlignment = defRange.HorizontalAlignment;
                cell.VerticalAlignment = defRange.VerticalAlignment;
            }
        }

        public static void Click(IRange cell)
        {
            // Protection is switched off so the marker and font can be written, then set back to
            // its earlier state after either branch.
            var prot= cell.Worksheet.ProtectContents;
            cell.Worksheet.ProtectContents = false;
            // The colour picker is tested first. A cancelled dialog, or a cell that is neither
            // kind, leaves the cell unchanged.
            if (IsColorPicker(cell))
            {
                System.Windows.Forms.ColorDialog diag = new System.Windows.Forms.ColorDialog();
                if (diag.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SetColorPicker(diag.Color.ToArgb(), cell);
                }
            }
            else if (IsCheckBox(cell))
            {
                ToggleCheckBox(cell);
            }
            cell.Worksheet.ProtectContents = prot;
        }

        public static IRange UsedRange(IRange r)
        {
            // Shifts the used range down by r's zero-based row index; for example, a used range
            // starting at row 0 with r in row 3 gives a block of the same size starting at row 3.
            return r.Worksheet.UsedRange.Offset(r.Row, 0);
        }

        public static void AddComment(IRange range, string text, double fw = 1.0, double fh = 1.0)
        {
            // Comments are cleared first, so an empty text just removes any existing comment.
            range.ClearComments();
            if (text != "")
            {
                range.AddComment(text);
                range.Comment.Shape.TextFrame.Characters.Font.Bold = false;
                // fw and fh scale the default comment size; for example, 2.0 doubles it.
                range.Comment.Shape.Width *= fw;
                range.Comment.Shape.Height *= fh;
            }
        }

        public static void AddNumeric(IRange range, bool logdist = false, double min = -1e+100, double max = 1e+100)
        {
            // A log distribution forces the lower bound to 0, overriding any min passed in.
            if (logdist) min = 0;
            if (range.HasValidation)
            {
                range.Validation.Delete();
            }
            range.Validation.Add(ValidationType.Decimal, ValidationAlertStyle.Stop, ValidationOperator.Between, min.ToString(), max.ToString());
            // With ShowError off, values outside the bounds are accepted without the stop alert.
            range.Validation.ShowError = false;
        }

        /// <summary>
        /// The four scaler formats of a parameter (TParameter.ScalerFormat 0..3) as list entries.
        /// </summary>
        public const string ScalerFormatSingle = "0", ScalerFormatMultiLin = "1", ScalerFormatMultiLog = "2", ScalerFormatPoly = "3";

        /// <summary>
        /// Callers may pass a fourth argument (true or null); it changes nothing here.
        /// </summary>
        public static void AddListbox(this IRange range, List<string> items, string addr = "", bool? blank = null)
        {
            var wrkbook= range.Worksheet.Workbook;
            var sep = wrkbook.WorkbookSet.Culture.TextInfo.ListSeparator;
            string formula = "";
            if (addr == "")
            {
                // add as csv items (max 255)
                formula = string.Join(sep, items);
                // The cut counts characters, so the last item can be left partial or dropped.
                if (formula.Length > 255) formula = formula.Substring(0, 255);
            }
            else
            {
                // add as ranged items
                var wksht = wrkbook.Worksheets["Tmp"];
                // Items are written down one column starting at addr on a sheet named Tmp, which
                // must already exist.
                int i = 0;
                foreach (var item in items)
                {
                    wksht.Range[addr].Offset(i++, 0).Value = item;
                }
                // For example, addr A1 with three items and ',' as separator gives
                // =OFFSET(Tmp!A1,0,0,3,1).
                formula = "=OFFSET(Tmp!" + addr + sep + "0" + sep + "0" + sep + items.Count.ToString() + sep + "1)";
            }
            if (range.HasValidation)
            {
                range.Validation.Delete();
            }
            range.Validation.Add(ValidationType.List, ValidationAlertStyle.Stop, ValidationOperator.Between, formula, "");
            range.Validation.ShowError = false;
        }

        public static string CycleListBox(IRange cell)
        {
            var sep = cell.WorkbookSet.Culture.TextInfo.ListSeparator.ToCharArray();
            var items = cell.Validation.Formula1.Split(sep).ToList();
            // IndexOf gives -1 when the shown text is not an item, so the cycle starts at the
            // first item; after the last item it wraps to 0. For example, with items A, B and C
            // and text C, A is returned. The value is only returned, and the caller must write it.
            int i = items.IndexOf(cell.Text) + 1;
            if (i >= items.Count) i = 0;
            return items[i];
        }

        public static void ReadVector<T>(this IRange area, List<T> data)
        {
            // The list is cleared, then filled column by column, top to bottom, skipping cells
            // with empty text. Each value is cast from object to T, so its stored type must be
            // exactly T.
            data.Clear();
            for (int i = 0; i < area.ColumnCount; i++)
            {
                for (int j = 0; j < area.RowCount; j++)
                {
                    if (!string.IsNullOrEmpty(area.Cells[j, i].Text))
                    {
                        data.Add((T)area.Cells[j, i].Value);
                    }
                }
            }
        }

        public static void WriteVector<T>(this IRange area, List<T> data)
        {
            int k = 0;
            // area (eg p41 t64) has (eg 23) rows x (eg 3) cols
            for (int i = 0; i < area.ColumnCount; i++)
            {
                for (int j = 0; j < area.RowCount; j++)
                {
                    // Every cell is cleared first, so cells beyond data.Count end up empty, and
                    // items that do not fit are not written; for example, 23 rows by 3 columns
                    // hold at most 69 items.
                    area.Cells[j, i].Value = null;
                    if (k < data.Count) area.Cells[j, i].Value = data[k++];
                }
            }
        }
    }

}

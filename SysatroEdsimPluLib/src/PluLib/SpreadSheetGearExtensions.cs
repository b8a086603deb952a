/*
 * Writes a value back into a cell so it looks like a user edit. Merged cells and values with no
 * text are set directly, null clears through a command, and other values become text in the
 * workbook set's culture (1.5 may give "1,5"), then go on the clipboard and are pasted.
 */
using System;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using SpreadsheetGear.Commands;

namespace Sysatro.Edsim.PluLib
{
  public static  class SpreadsheetGearExtensions
  {
    public static void UndoValue(this IRange range, WorkbookView v, object value)
    {
      // Special undo as merged cell edits are not permitted!
      if(range.MergeCells)
      {
        range.Value = value;
        return;
      }

      // Empty allocated cells
      if(value == null)
      {
        CommandRange.ClearContents clear = new CommandRange.ClearContents(range);
        v.ActiveCommandManager.Execute(clear);
        return;
      }

      // Simmulate the command history
      IConvertible c = value as IConvertible;
      string text = c == null ? null : c.ToString(v.ActiveWorkbookSet.Culture);
      if(string.IsNullOrEmpty(text))
      {
        range.Value = value;
        return;
      }
      System.Windows.Forms.Clipboard.SetText(text);
      v.Paste();
    }
  }
}

using System;
using System.Windows.Forms;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;

namespace Sysatro.Edsim.PluLib
{
  /// <summary>
  /// Navigation helper class for spreadsheetgear workbookviews
  /// </summary>
  public static class Navigation
  {
    /// <summary>
    /// Walk around the worksheets in a workbook
    /// </summary>
    public static void NavigateSheet(object sender, KeyEventArgs e, int delta)
    {
      WorkbookView view = sender as WorkbookView;

      // Is it visible >> display it
      int focus = view.ActiveSheet.Index;
      int count = view.ActiveWorkbook.Sheets.Count;

      // The sheets can have delta of -2 +2 as you need to skip the help sheets! Quite Nasty.
      // Jump forward to the next visible sheet, if all is hidden wrap around to the original principle.
      do
      {
        focus += delta;
        if(focus < 0)
          focus = count - 1;

        if(focus >= count)
          focus = 0;
      }
      while(view.ActiveWorkbook.Sheets[focus].Visible != SheetVisibility.Visible);
      
      // Select the new sheet
      view.ActiveWorkbook.Sheets[focus].Select();

      // Key handled // Note that PgUp/PgDn only fire on KeyDown, not KeyPress or KeyUp.
      e.Handled = true;
      e.SuppressKeyPress = true;
    }


    /// <summary>
    /// Lockup implementation for move cell by cell the Active cell changes can be validated
    /// </summary>
    public static void ValidateRangeChange(object sender, RangeSelectionChangingEventArgs e, List<IRange> cells = null)
    {
      WorkbookView view = sender as WorkbookView;
      IWorksheet ws = view.ActiveWorksheet;
      IRange active = view.ActiveCell;
      IRange range = e.RangeSelection;

      // Cancel selected locked cells
      if(!range.Locked || SpecialCells.IsSpecialCell(range))
        return;

      // Cursor candidate ranges
      e.Cancel = true;
      if(cells == null)
        cells = BuildFieldList(ws.UsedRange);

      if(cells.Count == 0)
        return;

      // Build movement indicator
      int delta = 1;
      // A move up or to the left steps backward through the list. Any other move steps forward.
      if(range.Row < active.Row || range.Column < active.Column)
        delta = -1;

      // Locate current cell in movable ranges and get the next one
      int idx = cells.IndexOf(active);
      // If the active cell is not in the list, a nearby index is found first and delta is still
      // added. The result is clamped to the list, so the ends do not wrap.
      if(idx == -1)
        idx = FindNextCell(cells, active, delta);

      idx = Math.Min(cells.Count - 1, Math.Max(0, idx + delta));
      cells[idx].Select();
    }


    // Last ditch attempt to find a input if the active != contained in the list
    private static int FindNextCell(List<IRange> cells, IRange active, int delta)
    {
      if(delta > 0)
      {
        for(int k = 0; k < cells.Count; k++)
          if(cells[k].Row > active.Row || (cells[k].Row == active.Row && cells[k].Column > active.Column))
            return k;
      }
      else
      {
        // No cell, fall back to the frist
        // Attempt to go backwards
        for(int k = cells.Count - 1; k > 0; k--)
          if(cells[k].Row < active.Row || (cells[k].Row == active.Row && cells[k].Column < active.Column))
            return k;
      }

      return -1;
    }


    /// <summary>
    /// Bulds a row by row sequence of IRange objects
    /// Skips locked controls and just returns user imput ranges
    /// </summary>
    /// <param name="range"></param>
    public static List<IRange> BuildFieldList(IRange range, bool includeList = true)
    {
      List<IRange> cells = new List<IRange>();
      // The list is built row by row, left to right, which sets the tab order.
      for(int k = 0; k < range.RowCount; k++)
        for(int j = 0; j < range.ColumnCount; j++)
        {
          IRange cell = range.Cells[k, j];
          // Only the top-left cell of a merged area is listed, so each merge counts once.
          if(cell.MergeCells)
            if(cell.MergeArea.Cells[0, 0].Address != cell.Address)
              continue;

          // Allow special cells
          if(cell.Locked)
            if(!SpecialCells.IsSpecialCell(cell))
              continue;

          if(includeList)
            cells.Add(cell);
          else
            if(!SpecialCells.IsListBox(cell))
              cells.Add(cell);
        }

      return cells;
    }
  }
}

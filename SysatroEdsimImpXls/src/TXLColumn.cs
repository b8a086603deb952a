/*
 * Wraps one worksheet column so that rows can be read and written by zero-based row index.
 * ListColumns scans the header row to build these wrappers, keyed case-insensitively by lowercased
 * name, and takes units from the second row. Reads treat a null cell, empty text or the NullValue
 * marker as no data. A strikethrough font marks a row as excluded.
 */
using System.Collections.Generic;
using System.Globalization;
using System;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using SpreadsheetGear;

namespace Sysatro.Edsim.ImpXls
{
  public class TXLColumn
  {
      public IWorksheet Sheet;
      public int Col;
      public string ID;                   // Name in Excel, IDAB, BAS, TBL, TBI, TDI, TDR, TVM, WHO
      public string Name;                 // Lower Case, dose -> value, {Value, IDAB, Volume, Time, Duration, Step, Speed, Gamma}
      public string Unit;
      public TVariable Symbol;            // Generic TDB.[], TDG.[], TDR.[], TVM.[]
    
      /// <summary>
      /// Cell text equal to this marker reads as empty text and as 0.
      /// </summary>
      public static string NullValue="."; // ignore this values

      //--- Sheet Data
      public IRange Cell(int Row) { return Sheet.Cells[Row,Col]; } 

      public bool HasData(int Row)
      { // valid cell content
        return ((Sheet.Cells[Row,Col].Value != null) && (Sheet.Cells[Row,Col].Text != NullValue) && (Sheet.Cells[Row,Col].Text != ""));
      }

      /// <summary>
      /// Tries a stored double, then the text as a number, then the text as a time or a date, and
      /// returns 0 for anything else.
      /// </summary>
      public double Value(int Row)
      {
        double x = 0;
        if (Sheet.Cells[Row,Col].Value == null) return 0;
        if (Sheet.Cells[Row,Col].Text == NullValue) return 0;
        if (Sheet.Cells[Row,Col].Value.GetType() == typeof(System.Double)) return MathExt.Convert<double>(Sheet.Cells[Row,Col].Value);
        if (Double.TryParse(Sheet.Cells[Row,Col].Text,out x)) return x;
        var d = new DateTime();
        // Text with a colon is read as a time, keeping only the fractional day, so "06:00" gives
        // 0.25.
        if (Sheet.Cells[Row,Col].Text.Contains(":"))
        {
          if (DateTime.TryParse(Sheet.Cells[Row,Col].Text,out d))  // time and date               
          {
            x = d.ToOADate();                               // days as double
            x -= Math.Truncate(x);
            return x;
          }
          else return 0;
        }
        // Other text is parsed as a date in the current UI culture and gives whole OLE Automation
        // days.
        if (DateTime.TryParse(Sheet.Cells[Row,Col].Text,CultureInfo.CurrentUICulture,DateTimeStyles.None,out d)) return d.ToOADate();               
        return 0;
      }

      public string Text(int Row)
      {
        if (Sheet.Cells[Row,Col].Text == NullValue) return "";
        return Sheet.Cells[Row,Col].Text.Trim();
      }

      public string TextL(int Row)
      {
        return Text(Row).ToLower();
      }

      public void Write(int Row, object value) 
      { 
        Sheet.Cells[Row,Col].Value = value; 
      }

      public void Write(int Row, object value, string form) 
      { 
        Sheet.Cells[Row,Col].Value = value; 
        Sheet.Cells[Row,Col].NumberFormat = form;  
      }

      /// <summary>
      /// Exclude sets this strikethrough flag, and nothing here clears it.
      /// </summary>
      public bool IsExcluded(int Row) 
      {
        return Sheet.Cells[Row,Col].Font.Strikethrough;
      }
      
      public void Exclude(int Row) 
      { 
        Sheet.Cells[Row,Col].Font.Strikethrough = true;
      }

      //--- Sheet List

      public TXLColumn()
      {
      }

      public TXLColumn(IWorksheet sheet, TVariable symbol, string id, string name, string unit, int col)
      {
        Sheet  = sheet;
        Symbol = symbol;
        ID     = id;
        Name   = name;
        Unit   = unit;
        Col    = col;
      }

      public static Dictionary<string,TXLColumn> ListColumns(IWorksheet sheet)
      {
        if (sheet == null) return null;
        var list = new Dictionary<string,TXLColumn>(StringComparer.InvariantCultureIgnoreCase);
        // Scanning stops at the first header cell whose value is null, so columns after a gap are
        // not listed.
        for (int i=0; sheet.Cells[0,i].Value != null; i++)
        {
          var col = new TXLColumn();
          col.Sheet = sheet;
          col.ID    = sheet.Cells[0,i].Text;
          col.Name  = col.ID.ToLower().Replace("dose","value");
          col.Unit  = sheet.Cells[1,i].Text.Replace("umol","µmol").Replace("ug","µg");
          col.Col   = i;
          // CysC and eGFR are skipped, matched with exact case, and a repeated name makes Add
          // throw ArgumentException.
          if ((col.ID != "CysC") && (col.ID != "eGFR")) list.Add(col.Name.ToLower(),col);
        } 
        return list;
      }
  }
}

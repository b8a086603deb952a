/*
 * Builds a time-sorted list of a model's events and observations, and maps spreadsheet columns for
 * reading and writing cells. ListTimes adds one row per object event, then attaches each
 * observation to the first row with exactly the same time, or makes a new row for it. TXLColumn
 * reads column IDs from row 1 and units from row 2. A cell reading "." counts as empty, and
 * struck-through font marks a cell as excluded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.PolExp;
using Sysatro.Edsim.PatLib;
using Sysatro.Edsim.MatLib;
using OfficeOpenXml;

namespace DatMan
{
  public class TimeLine
  {
    public double Time = 0;
    public string Name = null;
    public TEvent Event = null;
    public int Index = 0;
    public TObservation Conc = null;
    public TObservation Bw = null;
    public TObservation Ccr = null;
    public TObservation Ccy = null;
    public TObservation CLcr = null;
    public TObservation RF = null;
    public TObservation LF = null;
    public TObservation CO = null;
    public string Note = null;
    public Dictionary<string, TObservation> ObsCov = new Dictionary<string, TObservation>(StringComparer.InvariantCultureIgnoreCase);

    public static List<TimeLine> ListTimes(TWorkModel model, bool hideExcluded = false)
    {
      List<TimeLine> res = new List<TimeLine>();
      foreach (TObject obj in model.Objects.Values)
      {
        int index = 0;
        foreach (TEvent ev in obj.Events)
        {
          // An item is skipped only when it is excluded and hideExcluded is true, so by default
          // excluded items stay in the list.
          if (!(ev.Exclude && hideExcluded))
          {
            TimeLine tl = new TimeLine();
            tl.Time = ev.Tnul;
            tl.Name = obj.Name;
            tl.Index = index++;
            tl.Event = ev;
            res.Add(tl);
          }
        }
      }
      foreach (TVariable symbol in model.Variables.Values)
      {
        int index = 0;
        foreach (TObservation obs in symbol.Observations)
        {
          if (!(obs.Exclude && hideExcluded))
          {
            // The match uses exact double equality on time and can pick an event row or an earlier
            // observation row. Observations at 1.0 and 1.0000001 therefore land in separate rows.
            TimeLine tl = res.FirstOrDefault(tl => tl.Time == obs.Tobs);
            if (tl == null)
            {
              tl = new TimeLine();
              tl.Time = obs.Tobs;
              tl.Name = symbol.FullName;
              tl.Index = index++;
              res.Add(tl);
            }
            // Known full names fill the typed fields. Any other variable goes into ObsCov.
            if (symbol.FullName == "C01.C") tl.Conc = obs;
            else if (symbol.FullName == "P.Bw") tl.Bw = obs;
            else if (symbol.FullName == "P.Ccr") tl.Ccr = obs;
            else if (symbol.FullName == "P.Ccy") tl.Ccy = obs;
            else if (symbol.FullName == "P.CLcr") tl.CLcr = obs;
            else if (symbol.FullName == "P.LF") tl.LF = obs;
            else
            {
              // The alias is cut at the first '#', for example "Wt#2" becomes "Wt". An empty
              // result falls back to the full name. A later observation with the same name at the
              // same time replaces the earlier one.
              string covName = symbol.Alias;
              if (covName.Contains("#")) covName = covName.Split('#')[0];
              if (covName == "") covName = symbol.FullName;
              if (!tl.ObsCov.ContainsKey(covName)) tl.ObsCov.Add(covName, obs);
              else tl.ObsCov[covName] = obs;
            }
          }
        }
      }
      // Rows are sorted by time, then name, then per-source index, so events and observations at
      // equal times keep a stable order.
      res = res.OrderBy(item => item.Time).ThenBy(item => item.Name).ThenBy(item => item.Index).ToList();
      return res;
    }
  }

  public class TXLColumn
  {
    public ExcelWorksheet Sheet = null;
    public int Col = 0;
    public string ID = null;
    public string Name = null;
    public string Unit = null;
    public TVariable Symbol = null;

    /// <summary>
    /// Marker text that HasData, Value and Text treat as an empty cell.
    /// </summary>
    public static string NullValue = ".";

    public ExcelRange Cell(int Row)
    {
      return Sheet.Cells[Row, Col];
    }

    public bool HasData(int Row)
    {
      return (Sheet.Cells[Row, Col].Value != null) && (Sheet.Cells[Row, Col].Text != NullValue) && (Sheet.Cells[Row, Col].Text != "");
    }

    public double Value(int Row)
    {
      double result = 0;
      if (Sheet.Cells[Row, Col].Value == null) return 0;
      if (Sheet.Cells[Row, Col].Text == NullValue) return 0;
      // Cells stored as double are returned directly. Otherwise the displayed text is parsed, and
      // anything unparsable gives 0, so callers should check HasData to tell real zeros from
      // blanks.
      if (Sheet.Cells[Row, Col].Value.GetType() == typeof(System.Double)) return Sheet.Cells[Row, Col].Value.Convert<double>();
      if (double.TryParse(Sheet.Cells[Row, Col].Text, out result)) return result;
      return 0;
    }

    public string Text(int Row)
    {
      if (Sheet.Cells[Row, Col].Text != NullValue) return Sheet.Cells[Row, Col].Text.Trim(); else return "";
    }

    public string TextL(int Row)
    {
      return Text(Row).ToLower();
    }

    public void Write(int Row, object value)
    {
      Sheet.Cells[Row, Col].Value = value;
    }

    public void Write(int Row, object value, string form)
    {
      Sheet.Cells[Row, Col].Value = value;
      Sheet.Cells[Row, Col].Style.Numberformat.Format = form;
    }

    public bool IsExcluded(int Row)
    {
      // Strikethrough font is the exclusion flag that Exclude sets.
      return Sheet.Cells[Row, Col].Style.Font.Strike;
    }

    public void Exclude(int Row)
    {
      Sheet.Cells[Row, Col].Style.Font.Strike = true;
    }

    public TXLColumn()
    {
      ;
    }

    public TXLColumn(ExcelWorksheet sheet, TVariable symbol, string id, string name, string unit, int col)
    {
      Sheet = sheet;
      Symbol = symbol;
      ID = id;
      Name = name;
      Unit = unit;
      Col = col;
    }

    public static Dictionary<string, TXLColumn> ListColumns(ExcelWorksheet sheet)
    {
      // A null sheet gives null, not an empty dictionary.
      if (sheet == null) return null;
      Dictionary<string, TXLColumn> res = new Dictionary<string, TXLColumn>(StringComparer.InvariantCultureIgnoreCase);
      // Scanning stops at the first empty header cell, so any columns after a gap are ignored.
      for (int c = 1; sheet.Cells[1, c].Value != null; c++)
      {
        TXLColumn col = new TXLColumn();
        col.Sheet = sheet;
        col.ID = sheet.Cells[1, c].Text;
        // The key is the lowercased ID with "dose" replaced by "value", so "Dose" becomes "value".
        col.Name = col.ID.ToLower().Replace("dose", "value");
        col.Unit = sheet.Cells[2, c].Text.Replace("umol", "µmol").Replace("ug", "µg");
        col.Col = c; 
        // CysC and eGFR columns are left out. Two IDs that are equal after lowercasing make
        // Dictionary.Add throw.
        if ((col.ID != "CysC") && (col.ID != "eGFR")) res.Add(col.Name.ToLower(), col); 
      }

      return res;
    }
  }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using SpreadsheetGear;

namespace Sysatro.Edsim.ImpXls
{
  /// <summary>
  /// The file is not a case workbook, or its data do not fit the model.
  /// </summary>
  public class ImpXlsException : Exception
  {
    public ImpXlsException(string message, Exception inner = null) : base(message, inner) { }
  }

  /// <summary>
  /// Reads the case workbook that DatMan's ExportXls writes (sheet Index: one row per patient;
  /// sheet Data: doses and measurements of all patients) into one model per patient.
  /// </summary>
  public static class ImportXls
  {
    // Index columns that are patient symbols of the same name (P.Term, P.Bh, ...)
    static readonly string[] Covariates = { "Term", "Bh", "Bw", "Ccr", "Ccy", "CLcr", "RF", "LF", "CO", "RFunc" };
    // Data columns that are no measurement
    static readonly string[] Fixed = { "ID", "Date", "Time", "Roa", "Value", "Unit", "No", "Tint", "Tdur" };

    /// <summary>
    /// Builds a model from modelXml for each patient ID of the Index sheet, keyed by that ID; its
    /// Notes hold the name of the file the caller writes it to.
    /// </summary>
    public static Dictionary<string, TWorkModel> Import(string file, object unused, string modelXml, CultureInfo culture, Progress progress)
    {
      IWorkbook book;
      try { book = Factory.GetWorkbook(file); }
      catch (Exception e) { throw new ImpXlsException(file + " cannot be read as a workbook.", e); }
      var index = TXLColumn.ListColumns(book.Worksheets["Index"]);
      var data = TXLColumn.ListColumns(book.Worksheets["Data"]);
      if (index == null || data == null || !index.ContainsKey("id") || !data.ContainsKey("id"))
        throw new ImpXlsException(file + " holds no sheets Index and Data with a column ID.");

      // TXLColumn reads dates written as text in the UI culture
      var ui = Thread.CurrentThread.CurrentUICulture;
      if (culture != null) Thread.CurrentThread.CurrentUICulture = culture;
      try
      {
        var ids = new List<int>();
        for (int r = 2; index["id"].HasData(r); r++) ids.Add(r);
        var res = new Dictionary<string, TWorkModel>();
        int k = 0;
        foreach (int r in ids)
        {
          string id = index["id"].Text(r);
          progress?.Invoke(++k, ids.Count, "Importing patient");
          if (res.ContainsKey(id)) continue;
          var rows = new List<int>();
          for (int j = 2; data["id"].HasData(j); j++) if (data["id"].Text(j) == id) rows.Add(j);
          var m = TWorkModel.CreateFromXMLString(modelXml);
          // the record replaces the model's own doses and measurements
          foreach (TObject obj in m.Objects.Values) obj.Events.Clear();
          foreach (TVariable v in m.Variables.Values) v.Observations.Clear();
          // times are hours from the first entry of the patient
          double t0 = rows.Count > 0 ? rows.Min(j => Days(data, j)) : 0;
          SetPatient(m, index, r, t0);
          // (to the second: day counts near 44000 leave rounding noise in the hours)
          foreach (int j in rows) AddEntry(m, id, data, j, Math.Round((Days(data, j) - t0) * 86400) / 3600);
          foreach (TVariable v in m.Variables.Values) v.Observations.Sort();
          m.ExpandEvents();
          m.ExpandObservations();
          m.Notes = string.Join("_", id.Split(Path.GetInvalidFileNameChars()));
          res.Add(id, m);
        }
        return res;
      }
      finally
      {
        Thread.CurrentThread.CurrentUICulture = ui;
      }
    }

    // Patient covariates of one Index row: Sex M/F, Race W/B/A, the age (or from Dob), and the
    // numeric columns in the units of the header.
    static void SetPatient(TWorkModel m, Dictionary<string, TXLColumn> index, int r, double t0)
    {
      TSymbol s;
      TXLColumn col;
      if (index.TryGetValue("sex", out col) && col.HasData(r) && m.Symbols.TryGetValue("P.Sex", out s))
        s.UnitValue = col.Text(r).ToUpper().StartsWith("F") ? 1 : 0;
      if (index.TryGetValue("race", out col) && col.HasData(r) && m.Symbols.TryGetValue("P.Race", out s))
        s.UnitValue = Math.Max(0, "WBA".IndexOf(col.Text(r).ToUpper()[0]));
      foreach (string name in Covariates.Concat(new[] { "Age" }))
        if (index.TryGetValue(name, out col) && col.HasData(r) && m.Symbols.TryGetValue("P." + name, out s))
        {
          SetUnit(s, col.Unit);
          s.UnitValue = col.Value(r);
        }
      if ((!index.TryGetValue("age", out col) || !col.HasData(r)) && index.TryGetValue("dob", out col) && col.HasData(r)
        && t0 > 0 && m.Symbols.TryGetValue("P.Age", out s))
        s.UnitValue = TSymbol.UsrUnitValue(s, (t0 - col.Value(r)) / 365.2425);
    }

    // One Data row: a dose of the input object named in Roa, and the measurements beside it.
    static void AddEntry(TWorkModel m, string id, Dictionary<string, TXLColumn> data, int j, double t)
    {
      TXLColumn roa;
      if (data.TryGetValue("roa", out roa) && roa.HasData(j))
      {
        TObject obj;
        if (!m.Objects.TryGetValue(roa.Text(j), out obj))
          throw new ImpXlsException("Patient " + id + ": the model holds no object " + roa.Text(j) + ".");
        double value = data["value"].Value(j);
        // the dose is in the unit of the Unit column; the object takes it in its standard unit
        var cons = obj.EvtConstants.Values.FirstOrDefault(c => c.ConType == EvtConstantType.Eval);
        if (cons != null)
        {
          if (data.ContainsKey("unit")) SetUnit(cons, data["unit"].Text(j));
          value = TSymbol.StdUnitValue(cons, value);
        }
        int no = data.ContainsKey("no") && data["no"].HasData(j) ? (int)data["no"].Value(j) : 1;
        var evt = obj.AddEvent(value, t, Hours(data, "tdur", j), Hours(data, "tint", j), no);
        evt.Exclude = data["value"].IsExcluded(j);
      }
      foreach (TXLColumn col in data.Values)
      {
        if (Fixed.Contains(col.ID, StringComparer.InvariantCultureIgnoreCase) || !col.HasData(j)) continue;
        TVariable v = Measured(m, col.ID);
        if (v == null) continue;
        SetUnit(v, col.Unit);
        var obs = v.AddObservation(t, 0, false);
        obs.UnitValue = col.Value(j);
        obs.Exclude = col.IsExcluded(j);
      }
    }

    // The variable a Data column measures: Conc is C01.C, patient columns are P.<name>, other
    // columns name a variable by alias (up to '#') or full name.
    static TVariable Measured(TWorkModel m, string name)
    {
      TVariable v;
      if (name.ToLower() == "conc") name = "C01.C";
      else if (Covariates.Contains(name, StringComparer.InvariantCultureIgnoreCase)) name = "P." + name;
      if (m.Variables.TryGetValue(name, out v)) return v;
      return m.Variables.Values.FirstOrDefault(x => string.Equals(x.Alias.Split('#')[0], name, StringComparison.InvariantCultureIgnoreCase));
    }

    // Date plus time of day of a Data row, in days
    static double Days(Dictionary<string, TXLColumn> data, int j)
    {
      double d = data.ContainsKey("date") ? data["date"].Value(j) : 0;
      return d + (data.ContainsKey("time") ? data["time"].Value(j) : 0);
    }

    // A time column in hours, from the unit of its header
    static double Hours(Dictionary<string, TXLColumn> data, string name, int j)
    {
      TXLColumn col;
      TUnit u;
      if (!data.TryGetValue(name, out col) || !col.HasData(j)) return 0;
      return col.Value(j) * (TQuantity.Time.Units.TryGetValue(col.Unit, out u) ? u.Factor : 1);
    }

    // Gives the symbol the named unit, looked up in its own quantity first; unknown names leave it.
    static void SetUnit(TSymbol s, string name)
    {
      TUnit u;
      if (string.IsNullOrEmpty(name) || s.Unit.Name == name) return;
      if (!s.Unit.Quantity.Units.TryGetValue(name, out u))
        u = TQuantity.Quantities.Values.Where(q => q.Units.ContainsKey(name)).Select(q => q.Units[name]).FirstOrDefault();
      if (u != null) s.Unit = new TUnit(u);
    }
  }
}

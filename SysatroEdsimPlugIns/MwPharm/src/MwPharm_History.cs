/*
 * Keeps the History worksheet and the model's dosing events, observations and notes in step.
 * ReadHistory turns each dated row into route events, observations on the concentration, weight,
 * creatinine and liver variables, and notes, timed in hours from the earliest row (Hsd).
 * WriteHistory rebuilds the sheet from the model through ListTimes, so a read followed by a write
 * (SortHistory) reorders the rows by time. Button and cell-edit handlers dispatch into these
 * steps, and InsertDose adds dose-advice notes after a regimen calculation. HistoryInit must run
 * first because every other method uses the ranges it binds.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dialogs;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.MwpLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.PatLib;
using Sysatro.Edsim.DosLib;
using Sysatro.Edsim.PolExp;
using System.Windows.Forms;

namespace Sysatro.Edsim.PlugIns
{
  public partial class MwPharm // Historial output sheet
  {
    // =================== Initialization
    private void HistoryInit()
    {
      // Binds the workbook's named ranges; each column range is indexed by row offset from the
      // first data row, so one index i addresses the same history row in all of them.
      tabHisData = wsHistory.Range["tabHisData"];
      rngHisData = wsHistory.Range["rngHisData"];
      rngHisDaTi = wsHistory.Range["rngHisDaTi"];
      rngHisEvt  = wsHistory.Range["rngHisEvt"];
      rngHisObs  = wsHistory.Range["rngHisObs"];

      rngHisDate  = wsHistory.Range["rngHisDate"];  rngHisTime = wsHistory.Range["rngHisTime"]; 
      rngHisRoas  = wsHistory.Range["rngHisRoas"];  rngHisEval = wsHistory.Range["rngHisEval"];
      rngHisUnit  = wsHistory.Range["rngHisUnit"];  rngHisNevt = wsHistory.Range["rngHisNevt"];
      rngHisTint  = wsHistory.Range["rngHisTint"];  rngHisTdur = wsHistory.Range["rngHisTdur"];
      rngHisConc  = wsHistory.Range["rngHisConc"];
      rngHisWeight= wsHistory.Range["rngHisWeight"];rngHisCreat= wsHistory.Range["rngHisCreat"];rngHisLiver= wsHistory.Range["rngHisLiver"];
      rngHisEffect= wsHistory.Range["rngHisEffect"];
      rngHisNote  = wsHistory.Range["rngHisNote"];

      // The date format comes from the sheet's first date cell, while time cells get a fixed
      // hours:minutes format because they hold fractions of a day.
      dateFormat = rngHisDate.Cells[0, 0].NumberFormat;
      timeFormat = "HH:mm"; rngHisTime.NumberFormat = timeFormat;
    }

    private bool HistoryUpdate()
    {
      // Refreshes the sheet view, puts the cursor on the first row with an empty date and sets
      // enter to true.
      UpdateWindow(wsHistory);
      SelectLastRow();
      enter = true;
      return true;
    }

    // =================== Actions
    private void HistoryChange(IRange range)
    {
      // Only edits in the time or route column trigger follow-up work; other columns are picked up
      // by the next ReadHistory.
      if (range.Column == rngHisTime.Column) TimeChange(range);
      else if (range.Column == rngHisRoas.Column) RoasChange(range);
    }

    private void HistoryAction(IShape shape)
    {
      // Button shapes are matched by name; an unknown name does nothing.
      switch (shape.Name)
      {
        case "butHisSort" : SortHistory(); break;
        case "butHisClear": ClearHistory(); break;
        case "butHisStatus": InsertStatus (); break;
        case "butHisExact": InsertDose(true); break;
        case "butHisUser" : InsertDose(false); break;
        case "butHisSim" : wsSimulation.Select(); break;
        case "butHisStore": UpdatePatient(EStoreMode.Auto, true); break;
        case "butHisReport": PrintReport(); break;
      }
    }

    private void SelectLastRow()
    {
      // Selects the first row whose date cell is empty; if every row has a date, the selection is
      // left unchanged.
      for (int i = 0; i < rngHisData.RowCount; i++)
        if (rngHisDate.Cells[i, 0].Value == null)
        { rngHisDate.Cells[i, 0].Select(); return; }
    }

    private void SortHistory()
    {
      // Reading then writing sorts the rows because WriteHistory emits them in ListTimes order; it
      // also rebases Hsd on the earliest dated row and drops rows without both date and time.
      ReadHistory();
      WriteHistory();
      rngHisData.Cells[0, 0].Select();
      wsHistory.WindowInfo.ScrollRow = 0;
    }

    // Insert data
    private void InsertStatus()
    {
      // The active row becomes an offset into the history ranges; a cursor above the first data
      // row gives a negative offset and nothing is written.
      int rowCell = view.ActiveCell.Row - rngHisDate.Row;
      if (rowCell < 0) return;
      rngHisWeight.Cells[rowCell, 0].Value = txtPatBw.Value;
      rngHisCreat.Cells[rowCell, 0].Value = txtPatCcr1.Value;
      rngHisLiver.Cells[rowCell, 0].Value = txtPatLF.Value;
    }

    private void InsertDose(bool recalc)
    {
      // The insertion time is taken before SortHistory moves rows; it is -1 when the cursor row
      // has no date and time.
      int rowCell = view.ActiveCell.Row - rngHisDate.Row;
      double tins = GetInsertionTime(rowCell); // exact time of request
      SortHistory(); // Hsd reset if empty!!!
      // After sorting an empty sheet the first row is blank, so it is seeded with Hsd, the time
      // stored as a day fraction (06:00 gives 0.25).
      if (rngHisDate.Cells[0, 0].Value == null) rngHisDate.Cells[0, 0].Value = mwp.Patient.Hsd.Date;
      if (rngHisTime.Cells[0, 0].Value == null) rngHisTime.Cells[0, 0].Value = mwp.Patient.Hsd.TimeOfDay.TotalHours / 24;

      // A missing regimen or the exact button forces the user regimen to be recomputed; the suffix
      // chosen here labels the advice notes.
      if (reg == null || recalc) resetUserRegimen = true;
      string suf = resetUserRegimen ? "(exact)" : "(user)"; // must be set before Mwp2Eds

      // Mod/Dos stuff
      if (resetUserRegimen)
      {
        // A negative insertion time (no usable row) is clamped to 0, so the regimen is then
        // computed from Hsd itself.
        Mwp2Eds(mwp.Patient.Hsd.AddHours(Math.Max(tins,0)));
        DosingUpdate(); // to get new reg
      }
      // The model is then set back to Hsd and the regimen re-read; without a user regimen no
      // advice is added.
      Mwp2Eds(mwp.Patient.Hsd); ReadReg();
      if (reg?.User == null) return;
      
      const bool update = false; // maintain clearance (ms) and vol1 etc. better done outside
      bool opti = true;
      // CalcTins may replace tins; when it returns true the suffix is dropped and, as with an
      // insertion time of 0, optimization is skipped.
      bool calc = reg.CalcTins(ref tins);
      if (calc) suf = "";
      if ( update || calc || tins == 0) opti = false;
      reg.User.UpdateModel(true, update, tins); //get tint, ndos ms - no need to calc regimen

      var anz = new Analyzer(reg);
      if (opti)
      { 
        // Optimize receives the available dose units and the fractional hour of Hsd (08:30 gives
        // 0.5), and its Tinsert replaces the insertion time.
        anz.Optimize(mwp.Drug.DoseUnits.ToArray(), mwp.Patient.Hsd.TimeOfDay.TotalHours % 1);
        tins = anz.Tinsert;
      }
      anz.Round();
      string opttext = opti ? "(optimized)" : "";
      // Notes are stamped at Hsd plus the insertion time; a maintenance note goes one dosing
      // interval (Tint hours) later, while a continuous-infusion note shares the loading time.
      DateTime hnd = mwp.Patient.Hsd.AddHours(tins); // insertion time
      mwp.Patient.HisNotes.Add(new HisNote { Hid = hnd, Note = "Loading dose advice " + opttext });
      if (reg.User.STarget == EMTarget.AVE) mwp.Patient.HisNotes.Add(new HisNote { Hid = hnd, Note = "Continuous infusion advice " + suf });
      else mwp.Patient.HisNotes.Add(new HisNote { Hid = hnd.AddHours(reg.User.Tint), Note = "Maintenance regimen advice " + suf });

      // WriteHistory attaches each note to the row whose date and time match it to the minute.
      WriteHistory(); // just to show in order
      // Advances from the original cursor row to the first empty date row at or below it, which is
      // then selected for the next entry.
      for (;rngHisDate.Cells[rowCell, 0].Value != null;
        rowCell++) ; // go to first empty row in history output
      
      wsHistory.Select();
      rngHisDate.Cells[rowCell, 0].Select();
      cells = null;
    }

    private double GetInsertionTime(int row)
    {
      // Returns hours from Hsd to the row's date plus time, clamped at 0, or -1 when the row is
      // negative or lacks date or time; row 0 without them falls back to Hsd and yields 0.
      // Example: Hsd 08:00 and a row at 14:00 the same day give 6.
      double tins = -1;
      DateTime dtime = new DateTime();
      if (row >= 0)
      {
        if (rngHisDate.Cells[row, 0].Value != null && rngHisTime.Cells[row, 0].Value != null)
          dtime = DateTime.FromOADate(((double)rngHisDate.Cells[row, 0].Value)
                                 + ((double)rngHisTime.Cells[row, 0].Value));
        else if (row == 0)
          dtime = mwp.Patient.Hsd;
      }
      // A default DateTime means no time was found.
      if (dtime != new DateTime()) // from the Date
        tins = Math.Max(0, DateExt.DateDiff(mwp.Patient.Hsd, dtime, DateExt.EDateDiffUnit.Hours));
      return tins;
    }

    // =================== Private
    private void TimeChange(IRange range)
    { // autofill date, order rows 
      // Acts only when a time is entered and the date cell to its left is still empty.
      if (range.Value != null && range.Offset(0, -1).Value == null)
      {
        // The cell holds a fraction of a day, read here on the OLE Automation date scale.
        DateTime time = DateTime.FromOADate((double)range.Value);
        DateTime last = FindLastDate(range, 1);
        // A time at or after the one FindLastDate returns keeps the date found for the date
        // column; an earlier time is taken to fall on the next day, so that date is advanced by
        // one.
        if (time >= last) // keep, autofill date
          range.Offset(0, -1).Value = FindLastDate(range.Offset(0, -1), 0);
        else // order, autofill date+1
          range.Offset(0, -1).Value = FindLastDate(range.Offset(0, -1), 0).AddDays(1);
      }
    }

    private void RoasChange(IRange range)
    { // input validation for parenteral dosing
      // Row offsets are taken from rngHisUnit's start row, which relies on the route and unit
      // ranges starting on the same row.
      IRange rngRou = rngHisRoas.Cells[range.Row - rngHisUnit.Row, 0];
      string roa = rngRou.Value as string;
      // A known route fills the unit column with the unit of its object's first event constant;
      // anything else clears that cell.
      if (roa != null && model.Objects.ContainsKey(roa))
      {
        TEvtConstant x = model.Objects[roa].EvtConstants.ToArray()[0].Value;
        rngHisUnit.Cells[range.Row - rngHisUnit.Row, 0].Value = x.Unit.Name;
      }
      else rngHisUnit.Cells[range.Row - rngHisUnit.Row, 0].Value = null;
    }

    private void ClearHistory()
    {
      // Asks first because the reset below cannot be undone.
      if (MsgBox.Show(form, "Clear history (cannot be undone)?", "Clear history",
        MessageBoxButtons.OKCancel) != DialogResult.OK)
        return;

      rngHisData.ClearContents();
      rngHisDaTi.Style = rngHisEvt.Style = rngHisObs.Style = wbPlugin.Styles["mwpInput"];

      // Removes every event and observation from the model and restarts Hsd at the current time,
      // so the next regimen calculation starts from scratch.
      foreach (TObject obj in model.Objects.Values) obj.Events.Clear();
      foreach (TVariable var in model.Variables.Values) var.Observations.Clear();
      mwp.Patient.Hsd = DateTime.Now;
      Mwp2Eds(mwp.Patient.Hsd);
      resetUserRegimen = true;
      rngHisData.Cells[0, 0].Select();
      wsHistory.WindowInfo.ScrollRow = 0;
    }

    // =================== Read/write
    private void ReadHistory(bool all = false)
    {
      // Each of these may be null; the matching column is then skipped below.
      var conc = model.FindSymbol<TVariable>("C01.C", true);
      var bw = model.FindSymbol<TVariable>("P.Bw", true);
      var creat = model.FindSymbol<TVariable>("P.Ccr", true);
      var liver = model.FindSymbol<TVariable>("P.LF", true);

      // The model is rebuilt entirely from the sheet, so existing events, observations and notes
      // are cleared first.
      foreach (TObject obj in model.Objects.Values) obj.Events.Clear();
      foreach (TVariable var in model.Variables.Values) var.Observations.Clear();

      if (mwp.Patient.HisNotes == null) mwp.Patient.HisNotes = new List<HisNote>();
      else mwp.Patient.HisNotes.Clear();
      // First pass: Hsd becomes the earliest row date, starting from now, so with no dated rows or
      // only future ones it stays at the current time.
      mwp.Patient.Hsd = DateTime.Now;
      for (int i = 0; i < rngHisData.RowCount; i++)
      {
        if (rngHisDate.Cells[i, 0].Value != null && rngHisTime.Cells[i, 0].Value != null)
        {
          var date = DateTime.FromOADate(((double)rngHisDate.Cells[i, 0].Value) 
                                       + ((double)rngHisTime.Cells[i, 0].Value));
          if (date < mwp.Patient.Hsd) mwp.Patient.Hsd = date;
        }
      }

      // Second pass: each row with some data and both date and time yields items timed in hours
      // after Hsd.
      for (int i = 0; i < rngHisData.RowCount; i++)
      {
        if (RowHasData(i) && rngHisDate.Cells[i, 0].Value != null && rngHisTime.Cells[i, 0].Value != null)
        {
          var date = DateTime.FromOADate(((double)rngHisDate.Cells[i, 0].Value) 
                                       + ((double)rngHisTime.Cells[i, 0].Value));
          var time = DateExt.DateDiff(mwp.Patient.Hsd, date, DateExt.EDateDiffUnit.Hours);
          // Empty cells fall back to the defaults passed to Convert: no route, value 0, one event,
          // zero interval and duration.
          var roa = rngHisRoas.Cells[i, 0].Value.Convert<string>(null, "");
          var eval = rngHisEval.Cells[i, 0].Value.Convert(null, 0.0);
          var nevt = (int)rngHisNevt.Cells[i, 0].Value.Convert(null, 1.0);
          var tint = rngHisTint.Cells[i, 0].Value.Convert(null, 0.0);
          var tdur = rngHisTdur.Cells[i, 0].Value.Convert(null, 0.0);
          if (model.Objects.ContainsKey(roa))
          {
            var obj = model.Objects[roa];
            // A dose is added only when its route names a model object and its value is non-zero.
            if (eval != 0)
            {
              TEvent evt = obj.AddUnitEvent(eval, time, tdur, tint, nevt, 0);
              // A highlighted or empty cell marks the item as excluded.
              evt.Exclude = IsExcluded(rngHisRoas.Cells[i, 0]);
            }
          }
          if (conc != null && rngHisConc.Cells[i, 0].Value != null)
          {
            double val = rngHisConc.Cells[i, 0].Value.Convert(null, 0.0);
            TObservation obs = conc.AddObservation(time, val, true);
            obs.Exclude = IsExcluded(rngHisConc.Cells[i, 0]);
          }
          if (bw != null && rngHisWeight.Cells[i, 0].Value != null)
          {
            double val = rngHisWeight.Cells[i, 0].Value.Convert(null, 0.0);
            TObservation obs = bw.AddObservation(time, val, true);
            obs.Exclude = IsExcluded(rngHisWeight.Cells[i, 0]);
          }
          if (creat != null && rngHisCreat.Cells[i, 0].Value != null)
          {
            double val = rngHisCreat.Cells[i, 0].Value.Convert(null, 0.0);
            TObservation obs = creat.AddObservation(time, val, true);
            obs.Exclude = IsExcluded(rngHisCreat.Cells[i, 0]);
          }
          if (liver != null && rngHisLiver.Cells[i, 0].Value != null)
          {
            // Liver function is entered as a percentage and stored as a fraction, so 80 becomes
            // 0.8.
            double val = rngHisLiver.Cells[i, 0].Value.Convert(null, 0.0) / 100;
            TObservation obs = liver.AddObservation(time, val, true);
            obs.Exclude = IsExcluded(rngHisLiver.Cells[i, 0]);
          }
          // Notes keep the full date and time rather than hours from Hsd, so WriteHistory can
          // match them by clock time.
          if (rngHisNote.Cells[i, 0].Value != null)
            mwp.Patient.HisNotes.Add(new HisNote { Hid = date, Note = rngHisNote.Cells[i, 0].Text });
        }
      }
    }

    private void WriteHistory()
    {
      // Clears the sheet, restores input styling and replaces the route validation with a dropdown
      // of event routes.
      rngHisData.ClearContents();
      rngHisDaTi.Style = rngHisEvt.Style = rngHisObs.Style = wbPlugin.Styles["mwpInput"];
      if (rngHisRoas.HasValidation) rngHisRoas.Validation.Delete();

      // Row -1 is the header row above each column, which receives the variable's unit.
      rngHisConc.Cells[-1, 0].Value = GetUnit("C01.C");
      rngHisWeight.Cells[-1, 0].Value = GetUnit("P.Bw");
      rngHisCreat.Cells[-1, 0].Value = GetUnit("P.Ccr");

      rngHisRoas.AddListbox(ListEventObjects(), "");

      var times = ListTimes();
      var noteList = new List<HisNote>();
      int row = 0;
      // Each timeline entry becomes one row, in ListTimes order.
      foreach (var time in times)
      {
        var dtime = mwp.Patient.Hsd.AddHours(time.Time);
        rngHisDate.Cells[row, 0].Value = dtime.Date;
        rngHisTime.Cells[row, 0].Value = dtime.TimeOfDay.TotalHours / 24;
        if (time.Event != null)
        {
          var evtconst = time.Event.Object.EvtConstants.ToArray()[0].Value;
          rngHisRoas.Cells[row, 0].Value = time.Event.Object.Name.ToLower();
          rngHisUnit.Cells[row, 0].Value = evtconst.Unit.Name;
          // Zero counts, intervals and durations are left blank.
          rngHisNevt.Cells[row, 0].Value = time.Event.Nevt == 0 ? null : (object)time.Event.Nevt;
          rngHisTint.Cells[row, 0].Value = time.Event.Tint == 0 ? null : (object)time.Event.Tint;
          rngHisTdur.Cells[row, 0].Value = time.Event.Tdur == 0 ? null : (object)time.Event.Tdur;
          time.Event.Object.SetEvent(time.Event, true); // set cell as once
          time.Event.Object.GetEvent(time.Event, false); // get eval of first event
          rngHisEval.Cells[row, 0].Value = time.Event.Eval;
          time.Event.Object.GetEvent(time.Event, true); // reset cell as allevents
          // Excluded items get the highlight style so IsExcluded recognizes them on the next read.
          SetRowColor(rngHisEvt, row, InExStyle(time.Event.Exclude));
        }
        if (time.Conc != null)
        {
          rngHisConc.Cells[row, 0].Value = time.Conc.UnitValue;
          SetRowColor(rngHisConc, row, InExStyle(time.Conc.Exclude));
        }
        if (time.Bw != null)
        {
          rngHisWeight.Cells[row, 0].Value = time.Bw.UnitValue;
          SetRowColor(rngHisWeight, row, InExStyle(time.Bw.Exclude));
        }
        if (time.Ccr != null)
        {
          rngHisCreat.Cells[row, 0].Value = time.Ccr.UnitValue;
          SetRowColor(rngHisCreat, row, InExStyle(time.Ccr.Exclude));
        }
        if (time.LF != null)
        {
          // Stored fractions are shown as percentages again, 0.8 as 80.
          rngHisLiver.Cells[row, 0].Value = time.LF.UnitValue * 100;
          SetRowColor(rngHisLiver, row, InExStyle(time.LF.Exclude));
        }
        var fmt = "yyyy-MM-dd HH:mm";
        // Only the first note whose time matches to the minute is shown, and it is moved into
        // noteList.
        var note = mwp.Patient.HisNotes.FirstOrDefault(item =>
          item.Hid.ToString(fmt) == dtime.ToString(fmt));
        if (note != null)
        {
          rngHisNote.Cells[row, 0].Value = note.Note;
          mwp.Patient.HisNotes.Remove(note);
          noteList.Add(note);
        }
        row++;
      }
      // Replacing the list keeps notes in row order and drops any note that matched no row or
      // shared its minute with an earlier one.
      mwp.Patient.HisNotes = noteList; // to print out dose advice in correct order
    }

    private string GetUnit(string name)
    {
      // Returns "na" when the name is not a model variable.
      return model.Variables.ContainsKey(name)
           ? model.Symbols[name].Unit.Name
           : "na";
    }

    private List<string> ListEventObjects()
    { // tidy list: iv, po, im first
      List<string> list = new List<string>();
      // Keeps only objects with events, then lists IV, PO, IM, PD and HD first in that order and
      // the rest in dictionary order, all in lower case like the route cells.
      var objs = model.Objects.Where(obj => obj.Value.hasEvents).ToDictionary(d => d.Key, d => d.Value);
      if (objs.ContainsKey("IV"))
      {
        list.Add("iv"); objs.Remove("IV");
      }
      if (objs.ContainsKey("PO"))
      {
        list.Add("po"); objs.Remove("PO");
      }
      if (objs.ContainsKey("IM"))
      {
        list.Add("im"); objs.Remove("IM");
      }
      if (objs.ContainsKey("PD"))
      {
        list.Add("pd"); objs.Remove("PD");
      }
      if (objs.ContainsKey("HD"))
      {
        list.Add("hd"); objs.Remove("HD");
      }
      foreach (var obj in objs.Values)
        list.Add(obj.Name.ToLower());
      return list;
    }

    private List<TimeLine> ListTimes()
    { // o combine events/obs into timeline: summary of all unique "smart" time points
      List<TimeLine> times = new List<TimeLine>(); // if more than one of same obs/event, obs should come before events
      foreach (TObject obj in model.Objects.Values)
      {
        int i = 0;
        // Every event gets its own entry, so two doses at the same time produce two rows.
        foreach (TEvent evt in obj.Events)
        {
          TimeLine time = new TimeLine();
          time.Time = evt.Tnul;
          time.Name = obj.Name;
          time.Index = i++;
          time.Event = evt;
          times.Add(time);
        }
      }
      foreach (TVariable var in model.Variables.Values)
      {
        int i = 0;
        foreach (TObservation obs in var.Observations)
        {
          // An observation joins the first entry with exactly the same time, whether event or
          // observation, or else starts a new one; observations of variables other than the four
          // below still create a row that shows only date and time.
          TimeLine time = times.FirstOrDefault(tl => tl.Time == obs.Tobs);
          if (time == null)
          {
            time = new TimeLine();
            time.Time = obs.Tobs;
            time.Name = var.FullName;
            time.Index = i++;
            times.Add(time);
          }
          if (var.FullName == "C01.C")
            time.Conc = obs;
          else if (var.FullName == "P.Bw")
            time.Bw = obs;
          else if (var.FullName == "P.Ccr")
            time.Ccr = obs;
          else if (var.FullName == "P.LF")
            time.LF = obs;
        }
      }
      // Ties in time are broken by object or variable name, then by the per-object index.
      return times.OrderBy(item => item.Time).ThenBy(item => item.Name).ThenBy(item => item.Index).ToList();
    }

    private bool RowHasData(int row)
    {
      // Any non-null cell in the row counts as data.
      for (int i = 0; i < rngHisData.ColumnCount; i++)
        if (rngHisData[row, i].Value != null)
          return true;
      return false;
    }

    private IStyle InExStyle(bool exclude)
    {
      return exclude ? wbPlugin.Styles["mwpHighlight"] : wbPlugin.Styles["mwpInput"];
    }

    private bool IsExcluded(IRange cell)
    {
      // An empty cell also counts as excluded.
      return cell.Style.Name == "mwpHighlight" || cell.Value == null;
    }
  }
}

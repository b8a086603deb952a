/*
 * Writes the rows of the Excel reports built by the filter functions and keeps a running message
 * log on a Log sheet. The dump methods put each record field in the column found by its header
 * name on the current sheet, with record number n landing on row n + 3 below three header rows.
 * LogMsg shares the static LogRow counter across calls; callers reset it by passing null before a
 * run, and it switches to the Log sheet and back so the data sheet stays current for the next
 * dump.
 */
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.MwpLib;

using OfficeOpenXml.Drawing; // Install Package: EPPlus
using OfficeOpenXml.Style;

namespace DatMan
{
  public static class Report
  {
    /// <summary>
    /// Next free log row, written at LogRow + 4; being static, it carries over between reports
    /// until reset with a null message.
    /// </summary>
    private static int LogRow;

    public static void DumpModelData(TRecord rec, Excel report, int row)
    {
      // The No column gets the record number, not the sheet row.
      report.Write(row + 3, "No", row);
      report.Write(row + 3, "Del", rec["HideModel"]);
      report.Write(row + 3, "Drug", rec["DrugName"]);
      report.Write(row + 3, "MW", rec["MW"]);
      report.Write(row + 3, "AT", rec["AT"]);
      report.Write(row + 3, "ATC", rec["ATCode"]);
      report.Write(row + 3, "DrugDesc", rec["DrugDesc"]);
      report.Write(row + 3, "Model", rec["ModelName"]);
      report.Write(row + 3, "ModelID", rec["ModelID"]);
      report.Write(row + 3, "PubMedID", rec["PubMedID"]);
      report.Write(row + 3, "ModelDesc", rec["ModelDesc"]);
      report.Write(row + 3, "Ncomp", rec["Ncomp"]);
      report.Write(row + 3, "CLdepS", rec["CLdepS"]);
      report.Write(row + 3, "VdepS", rec["VdepS"]);
      report.Write(row + 3, "Roas", rec["Roas"]);
      report.Write(row + 3, "Roask0", rec["Roask0"]);
      report.Write(row + 3, "RoasF0", rec["RoasF0"]);
      report.Write(row + 3, "ObjMW1", rec["ObjMW1"]);

      // Column of the REF header; the reference groups are written from there to the right.
      int head = report.Column(report.Address("REF"));
      for (int i = 0; i < 5; i++)
      {
        // Collects fields named REF_i_Field into a dictionary keyed by the part after the second
        // underscore, e.g. REF_2_Min gives Min.
        string refno = "REF_" + (i + 1) + "_";
        var ext = rec
          .Where(item => item.Key.StartsWith(refno))
          .ToDictionary(dict => dict.Key.Split('_')[2], dict => dict.Value);
        // The first group with no fields ends the loop, so at most five groups are written and
        // none after a missing one.
        if (ext == null || ext.Count == 0) break;
        // Each group starts i times its field count right of REF; with ten fields the second group
        // starts ten columns to the right.
        report.Write(row + 3, head + i * ext.Count, ext["Name"]);
        report.Write(row + 3, head + i * ext.Count + 1, ext["Min"]);
        report.Write(row + 3, head + i * ext.Count + 2, ext["Max"]);
        report.Write(row + 3, head + i * ext.Count + 3, ext["Ave"]);
        report.Write(row + 3, head + i * ext.Count + 4, ext["UnitC"]);
        report.Write(row + 3, head + i * ext.Count + 5, ext["Tint"]);
        report.Write(row + 3, head + i * ext.Count + 6, ext["AUC24"]);
        report.Write(row + 3, head + i * ext.Count + 7, ext["UnitA"]);
        report.Write(row + 3, head + i * ext.Count + 8, ext["Load"]);
        report.Write(row + 3, head + i * ext.Count + 9, ext["Dose"]);
      }
    }

    public static void DumpCaseData(TRecord rec, Excel report, int row)
    {
      // Same row layout as DumpModelData, one column per case field and no reference groups.
      report.Write(row + 3, "No", row);
      report.Write(row + 3, "Del", rec["HideCasus"]);
      report.Write(row + 3, "PatNUM", rec["PatNUM"]);
      report.Write(row + 3, "PatName", rec["PatName"]);
      report.Write(row + 3, "BirthDate", rec["BirthDate"]);
      report.Write(row + 3, "Age", rec["Age"]);
      report.Write(row + 3, "MedAge", rec["MedAge"]);
      report.Write(row + 3, "Sex", rec["Sex"]);
      report.Write(row + 3, "Race", rec["Race"]);
      report.Write(row + 3, "Term", rec["Term"]);
      report.Write(row + 3, "Bh", rec["Bh"]);
      report.Write(row + 3, "Bw", rec["Bw"]);
      report.Write(row + 3, "LF", rec["LF"]);
      report.Write(row + 3, "RF", rec["RF"]);
      report.Write(row + 3, "Ccr", rec["Ccr"]);
      report.Write(row + 3, "Ccy", rec["Ccy"]);
      report.Write(row + 3, "CLcr", rec["CLcr"]);
      report.Write(row + 3, "PatDesc", rec["PatDesc"]);
      report.Write(row + 3, "Address", rec["Address"]);
      report.Write(row + 3, "ZipCode", rec["ZipCode"]);
      report.Write(row + 3, "City", rec["City"]);
      report.Write(row + 3, "Doctor", rec["Doctor"]);
      report.Write(row + 3, "Physician", rec["Physician"]);
      report.Write(row + 3, "Ward", rec["Ward"]);
      report.Write(row + 3, "RoomNUM", rec["RoomNUM"]);
      report.Write(row + 3, "Pathology", rec["Pathology"]);
      report.Write(row + 3, "CaseDesc", rec["CaseDesc"]);
      report.Write(row + 3, "CaseID", rec["CaseID"]);
      report.Write(row + 3, "DrugName", rec["DrugName"]);
      report.Write(row + 3, "ModelName", rec["ModelName"]);
      report.Write(row + 3, "StartDate", rec["StartDate"]);
      report.Write(row + 3, "Stopdate", rec["StopDate"]);
      report.Write(row + 3, "Entries", rec["Entries"]);
      report.Write(row + 3, "Dose", rec["Dose"]);
    }

    public static void LogMsg(string msg, Excel report)
    {
      // A null message only resets the counter; report may then be null, as the filter functions
      // pass it.
      if (msg == null)
      {
        LogRow = 0;
        return;
      }
      // The current sheet name is read before switching to Log so that same sheet can be made
      // current again afterwards.
      string name = report.WS.Name;
      report.Use("Log", false, false);
      // Date, time and message go into the first three columns of the row.
      report.WriteF(LogRow + 4, 1, DateTime.Now, "~dd-mm-yyyy");
      report.WriteF(LogRow + 4, 2, DateTime.Now, "~hh:mm.ss");
      report.WriteF(LogRow + 4, 3, msg);
      LogRow++;
      report.Use(name, false, false);
    }
  }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using Sysatro.Edsim.ImpXls;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Xunit;

namespace Edsim.Tests {

   // ImpXls: the case workbook that DatMan exports, read back into one model per patient.
   public class ImpXlsTests {

      static string TempFile(string name) {
         string dir = Path.Combine(Path.GetTempPath(), "impxls-" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(dir);
         return Path.Combine(dir, name);
      }

      /// <summary>
      /// Columns are 1-based. Dates get a date format so they read back as dates, and a null leaves
      /// the cell empty.
      /// </summary>
      static void Row(ExcelWorksheet ws, int row, params object[] values) {
         for (int c = 0; c < values.Length; c++) {
            ws.Cells[row, c + 1].Value = values[c];
            if (values[c] is DateTime) ws.Cells[row, c + 1].Style.Numberformat.Format = "yyyy-mm-dd";
         }
      }

      // Two patients in the layout of DatMan's ExportXls: names in row 1, units in row 2.
      internal static string Workbook() {
         string file = TempFile("cases.xlsx");
         using (var pk = new ExcelPackage(new FileInfo(file))) {
            var ix = pk.Workbook.Worksheets.Add("Index");
            Row(ix, 1, "ID", "Name", "Sex", "Dob", "Age", "Term", "Bh", "Bw", "Ccr", "Race");
            Row(ix, 2, "", "", "", "", "year", "year", "cm", "lb", "umol/L", "");
            // Anna's age is given. Bert has none, so his is derived from his birth date.
            Row(ix, 3, "A1", "Anna", "F", new DateTime(1960, 1, 1), 61.0, null, 165.0, 154.0, 80.0, "B");
            Row(ix, 4, "B2", "Bert", "M", new DateTime(1990, 6, 1), null, null, 180.0, 176.0, 95.0, "W");
            var da = pk.Workbook.Worksheets.Add("Data");
            Row(da, 1, "ID", "Date", "Time", "Roa", "Value", "Unit", "No", "Tint", "Tdur", "Conc", "Bw");
            Row(da, 2, "", "", "", "", "", "", "", "h", "h", "mg/L", "lb");
            Row(da, 3, "A1", new DateTime(2021, 1, 1), 8 / 24.0, "iv", 500.0, "mg", 3.0, 12.0, 1.0);
            // 19:30 on the first day, 11.5 h after her first entry at 08:00.
            Row(da, 4, "A1", new DateTime(2021, 1, 1), 19.5 / 24, null, null, null, null, null, null, 12.5);
            Row(da, 5, "B2", new DateTime(2021, 3, 5), 6 / 24.0, "iv", 250.0, "mg");
            // 1 g, read as 1000 mg, at 24 h.
            Row(da, 6, "A1", new DateTime(2021, 1, 2), 8 / 24.0, "iv", 1.0, "g");
            // Besides the concentration, a body weight given mid-case becomes an observation of
            // P.Bw.
            Row(da, 7, "A1", new DateTime(2021, 1, 2), 10 / 24.0, null, null, null, null, null, null, 30.0, 156.0);
            Row(da, 8, "B2", new DateTime(2021, 3, 5), 12 / 24.0, null, null, null, null, null, null, 8.0);
            // A struck-through value marks an observation to be left out.
            da.Cells[8, 10].Style.Font.Strike = true;
            // The remaining sheets of the export, left empty.
            pk.Workbook.Worksheets.Add("Parm");
            pk.Workbook.Worksheets.Add("Para");
            pk.Workbook.Worksheets.Add("Logs");
            pk.Save();
         }
         return file;
      }

      static double Value(TWorkModel m, string name) => m.Symbols[name].Value;

      [Fact]
      public void EachPatientBecomesAModelWithCovariatesDosesAndObservations() {
         var steps = new List<int>();
         // Each progress call is stored as k * 10 + n, so one list checks both numbers.
         var models = ImportXls.Import(Workbook(), null, DatManTests.Model("Amikacin"), CultureInfo.InvariantCulture, (k, n, msg) => steps.Add(k * 10 + n));
         Assert.Equal(new[] { "A1", "B2" }, models.Keys.ToArray());
         // One call per patient.
         Assert.Equal(new[] { 12, 22 }, steps);

         var a = models["A1"];
         Assert.Equal("A1", a.Notes);
         Assert.Equal(TPatient.FEMALE, Value(a, "P.Sex"));
         Assert.Equal(TPatient.RACE_NEGROID, Value(a, "P.Race"));
         // A given age is taken as it stands.
         Assert.Equal(61, Value(a, "P.Age"), 6);
         Assert.Equal(165, a.Symbols["P.Bh"].UnitValue, 6);
         // Weight in lb comes in as kg, at 0.45359237 kg per lb.
         Assert.Equal(154 * 0.45359237, Value(a, "P.Bw"), 6);
         Assert.Equal("µmol/L", a.Symbols["P.Ccr"].Unit.Name);
         Assert.Equal(80, a.Symbols["P.Ccr"].UnitValue, 6);
         // doses of IV as events, hours from the first entry; the model's own dose is gone
         var doses = a.Objects["IV"].Events;
         Assert.Equal(2, doses.Count);
         // The 1 g dose at 08:00 on the next day falls 24 h after the first entry.
         Assert.Equal(new[] { 0.0, 24.0 }, doses.Select(e => e.Tnul).ToArray());
         Assert.Equal(new[] { 500.0, 1000.0 }, doses.Select(e => e.Eval).ToArray());
         // A dose without No, Tint or Tdur is one event, with Tint and Tdur at 0.
         Assert.Equal(new[] { 3, 1 }, doses.Select(e => e.Nevt).ToArray());
         Assert.Equal(new[] { 12.0, 0.0 }, doses.Select(e => e.Tint).ToArray());
         Assert.Equal(new[] { 1.0, 0.0 }, doses.Select(e => e.Tdur).ToArray());
         Assert.Equal(4, a.Events.Count);   // three plus one, expanded
         var conc = a.Variables["C01.C"].Observations;
         // 19:30 on the first day and 10:00 on the next, both counted from 08:00.
         Assert.Equal(new[] { 11.5, 26.0 }, conc.Select(o => o.Tobs).ToArray());
         Assert.Equal(new[] { 12.5, 30.0 }, conc.Select(o => o.UnitValue).ToArray());
         Assert.Equal("mg/L", a.Variables["C01.C"].Unit.Name);
         var bw = a.Variables["P.Bw"].Observations.Single();
         Assert.Equal(26.0, bw.Tobs);
         Assert.Equal(156 * 0.45359237, bw.Value, 6);

         var b = models["B2"];
         Assert.Equal("B2", b.Notes);
         Assert.Equal(TPatient.MALE, Value(b, "P.Sex"));
         Assert.Equal(TPatient.RACE_CAUCASIAN, Value(b, "P.Race"));
         // no age given: from the date of birth to the first entry
         double age = (new DateTime(2021, 3, 5, 6, 0, 0) - new DateTime(1990, 6, 1)).TotalDays / 365.2425;
         Assert.Equal(age, Value(b, "P.Age"), 6);
         Assert.Equal(176 * 0.45359237, Value(b, "P.Bw"), 6);
         var dose = b.Objects["IV"].Events.Single();
         // Bert's first entry is his dose, so the dose sits at 0 h and his 12:00 sample at 6 h.
         Assert.Equal(0.0, dose.Tnul);
         Assert.Equal(250.0, dose.Eval);
         Assert.Equal(1, dose.Nevt);
         var obs = b.Variables["C01.C"].Observations.Single();
         Assert.Equal(6.0, obs.Tobs);
         Assert.Equal(8.0, obs.UnitValue);
         Assert.True(obs.Exclude);
         Assert.Empty(b.Observations);   // the excluded one is not run
      }

      [Fact]
      public void AFileThatIsNoCaseWorkbookEndsInItsError() {
         string junk = TempFile("junk.xlsx");
         File.WriteAllText(junk, "this is not a workbook");
         // The message names the file.
         var e = Assert.Throws<ImpXlsException>(() => ImportXls.Import(junk, null, DatManTests.Model("Amikacin"), CultureInfo.InvariantCulture, null));
         Assert.Contains(junk, e.Message);

         string other = TempFile("other.xlsx");
         using (var pk = new ExcelPackage(new FileInfo(other))) {
            pk.Workbook.Worksheets.Add("Sheet1").Cells[1, 1].Value = "ID";
            pk.Save();
         }
         // A workbook without the case sheets fails the same way.
         Assert.Throws<ImpXlsException>(() => ImportXls.Import(other, null, DatManTests.Model("Amikacin"), CultureInfo.InvariantCulture, null));

         // a dose of an object the model does not hold
         string file = Workbook();
         using (var pk = new ExcelPackage(new FileInfo(file))) {
            // Row 5, column 4 is Bert's route. The model holds no object "po".
            pk.Workbook.Worksheets["Data"].Cells[5, 4].Value = "po";
            pk.Save();
         }
         e = Assert.Throws<ImpXlsException>(() => ImportXls.Import(file, null, DatManTests.Model("Amikacin"), CultureInfo.InvariantCulture, null));
         Assert.Contains("po", e.Message);
      }
   }
}

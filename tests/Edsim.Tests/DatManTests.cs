using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Xunit;

namespace Edsim.Tests {

   // DatMan on a database made for the purpose: models and cases of two drugs.
   public class DatManTests {

      /// <summary>
      /// Builds a work model of one drug with the patient's renal function at 0.6, which the Cases
      /// sheet shows as 60. The ImpXls tests reuse it as their template model.
      /// </summary>
      internal static string Model(string drug) {
         var m = new TWorkModel();
         ((TPatient)m.AddObject("P", new TPatient())).RF.Vini = 0.6;
         var iv = m.AddObject("IV", new TInjection());
         m.AddObject("C01", new TCompartment());
         m.AddObject("E", new TElimination());
         m.AddObject("R01", new TReference());
         m.Link("IV", "C01");
         m.Link("C01", "E");
         m.Link("C01", "R01");
         // Two doses of 100, at 0 and 12 h. An import replaces these with the case's own doses.
         iv.AddEvent(100, 0, 0, 12, 2);
         m.Build();
         // the plug-in's data of the model, as the MwPharm plug-in stores it
         m.AppXML["MwPharm"] = Sysatro.Edsim.XmlLib.XmlTools.Serialize(new Sysatro.Edsim.MwpLib.MwpData { Drug = { NameMOD = drug.ToLower(), NameLOC = drug } });
         return m.GetXML();
      }

      // The shipped schema, then per drug one model and one case of one patient.
      static string Database(string dir) {
         string file = Path.Combine(dir, "MwPharm.db3");
         // The schema load and TDatabase both use this string, so both reach this file. With
         // foreign keys on, each referenced row has to be stored before the row that refers to it.
         string connect = "Driver=SQLite3 ODBC Driver;Database=" + file + ";FKSupport=True;";
         // This connection is closed before TDatabase opens the same file.
         using (var c = new OdbcConnection(connect)) {
            c.Open();
            string sql = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MwPharm.sql"));
            // Runs the script one statement at a time, skipping the empty piece after the last
            // semicolon and any piece that opens with a comment.
            foreach (string s in sql.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0 && !s.StartsWith("--")))
               new OdbcCommand(s, c).ExecuteNonQuery();
         }
         var db = new TDatabase(connect);
         string dia = Compress.Zip("<Diagram/>");
         foreach (string drug in new[] { "Amikacin", "Vancomycin" }) {
            string xml = Model(drug);
            // A null ID lets the database assign it. The returned record carries that ID, and the
            // following rows refer to it.
            var d = db.Store("Drug", new TRecord { { "DrugID", null }, { "DrugName", drug }, { "ATCode", "J01GB06" } }, null, EStoreMode.Insert);
            var g = db.Store("Diagram", new TRecord { { "DiagramID", null }, { "DiagramXML", dia } }, null, EStoreMode.Insert);
            var m = db.Store("Model", new TRecord { { "ModelID", null }, { "ModelName", drug + " adult" }, { "RefDrugID", d["DrugID"] },
               { "PopulationXML", xml }, { "RefModDiaID", g["DiagramID"] } }, null, EStoreMode.Insert);
            var p = db.Store("Patient", new TRecord { { "PatID", null }, { "PatNUM", "N" + drug }, { "PatName", "Patient " + drug },
               { "BirthDate", "19600101" }, { "Sex", 0 }, { "Race", 0 } }, null, EStoreMode.Insert);
            // The case keeps the same model XML as the model's PopulationXML.
            db.Store("Casus", new TRecord { { "CaseID", null }, { "RefPatID", p["PatID"] }, { "RefModelID", m["ModelID"] },
               { "RefCaseDiaID", g["DiagramID"] }, { "CaseDate", "202101011200" }, { "ModelXML", xml } }, null, EStoreMode.Insert);
            // Checked after each drug, so a failing insert shows at the drug that caused it.
            Assert.Null(db.Error);
         }
         return file;
      }

      /// <summary>
      /// A fresh directory per call keeps tests from seeing each other's files.
      /// </summary>
      static string TempDir() {
         string dir = Path.Combine(Path.GetTempPath(), "datman-" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(dir);
         return dir;
      }

      static List<string> Column(string xlsx, string sheet, int col) {
         using (var pk = new ExcelPackage(new FileInfo(xlsx))) {
            var ws = pk.Workbook.Worksheets[sheet];
            // Data starts in row 4, below three header rows. With Dimension.Rows = 5 this reads
            // rows 4 and 5, and a sheet of headers only gives an empty list.
            return Enumerable.Range(4, Math.Max(0, ws.Dimension.Rows - 3)).Select(r => ws.Cells[r, col].Text).ToList();
         }
      }

      [Fact]
      public void FilterAndExtractModelsAndCasesFromTheDatabase() {
         string dir = TempDir();
         string db = Database(dir);
         var status = new List<string>();
         DatMan.ProgressProc progress = (s, p) => status.Add(s);
         // The workbooks are given by relative name, so they land in this directory. This setting
         // applies to the whole process.
         Environment.CurrentDirectory = dir;

         var models = new DatMan.Excel("Models.xlsx", true, true);
         // An empty filter takes every model.
         DatMan.MwPharm.FilterModels(db, "", models, progress);
         Assert.Equal("Ready!", status.Last());
         Assert.Equal(new[] { "Amikacin", "Vancomycin" }, Column(Path.Combine(dir, "Models.xlsx"), "Models", 3));

         var cases = new DatMan.Excel("Cases.xlsx", true, true);
         // A pattern that matches the Vancomycin case only.
         DatMan.MwPharm.FilterCases(db, "Vanco%", cases, true, progress);
         var names = Column(Path.Combine(dir, "Cases.xlsx"), "Cases", 4);
         Assert.Single(names);
         // The patient name goes out as a hash of the name, not as the name itself.
         Assert.Equal(Encryption.CalculateS64Hash("Patient Vancomycin"), names[0]);
         // the renal and liver function in their own columns, as percentages
         using (var pk = new ExcelPackage(new FileInfo(Path.Combine(dir, "Cases.xlsx"))))
            Assert.Equal(new[] { "60", "100" }, new[] { "RF", "LF" }.Select(n => pk.Workbook.Worksheets["Cases"].Cells[4, pk.Workbook.Names[n].Start.Column].Text));

         // With false, the models are written one .edx per model, named after the model, in a
         // Models folder.
         DatMan.MwPharm.Extract(db, new DatMan.Excel(Path.Combine(dir, "Models.xlsx"), false, false), false, progress);
         string edx = Path.Combine(dir, "Models", "Vancomycin adult.edx");
         var doc = System.Xml.Linq.XDocument.Load(edx);
         var model = TWorkModel.CreateFromXMLString(doc.Root.Element("TWorkModel").ToString());
         Assert.NotNull(model.FindObject<TCompartment>("C01"));

         // With true, the cases are written one .edx each, plus a workbook whose name starts with
         // "!!!" and holds the sheets that ImpXls reads.
         DatMan.MwPharm.Extract(db, new DatMan.Excel(Path.Combine(dir, "Cases.xlsx"), false, false), true, progress);
         Assert.Single(Directory.GetFiles(Path.Combine(dir, "Cases"), "*.edx"));
         using (var pk = new ExcelPackage(new FileInfo(Directory.GetFiles(Path.Combine(dir, "Cases"), "!!!*.xlsx").Single())))
            Assert.Equal(new[] { "Index", "Data", "Parm", "Para", "Logs" }, pk.Workbook.Worksheets.Select(w => w.Name).ToArray());
      }

      [Fact]
      public void AMissingOrBrokenDatabaseEndsInItsMessage() {
         string dir = TempDir();
         var status = new List<string>();
         Environment.CurrentDirectory = dir;
         string notDb = Path.Combine(dir, "junk.db3");
         File.WriteAllText(notDb, "this is not a database");
         // The failure comes back as a progress message, not as an exception.
         DatMan.MwPharm.FilterModels(notDb, "", new DatMan.Excel("Models.xlsx", true, true), (s, p) => status.Add(s));
         Assert.DoesNotContain("Ready!", status);
         Assert.Contains(status, s => s.Length > 0 && s != "Executing query ...");
      }

      [Fact]
      public void TheChosenDataSourceIsKeptForTheNextStart() {
         // A fresh config location, so the first window saves its setting here and no earlier
         // run's setting is read.
         Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TempDir());
         using (var first = new DatMan.Main()) {
            first.Show();
            first.Controls.Find("uiDataSource", true)[0].Text = "dsn=MwPharm";
         }
         using (var next = new DatMan.Main()) {
            next.Show();
            Assert.Equal("dsn=MwPharm", next.Controls.Find("uiDataSource", true)[0].Text);
         }
      }
   }
}

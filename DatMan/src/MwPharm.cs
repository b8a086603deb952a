/*
 * Reads pharmacokinetic model and patient case records from a database and moves them through an
 * Excel workbook in two directions. FilterModels and FilterCases query the database, parse each
 * record's stored model XML through Edsim and write one sheet row per record, logging per-record
 * failures instead of stopping. Extract later reads such a workbook back, takes the IDs of its
 * visible rows and writes one .edx file per model or case into a folder named after the workbook;
 * the case path also builds the collected models and exports them to a summary workbook. Each
 * database entry point first turns a .db3 path into a connection string and reports a database
 * error through the progress callback before doing anything else.
 */
using OfficeOpenXml;
using OfficeOpenXml.Style;

using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.MwpLib;

namespace DatMan
{
  public static class MwPharm
  {
    public static void FilterModels(string ds, string filter, Excel report, ProgressProc progress)
    {
      // Resets the log row counter so messages of this run start at the top of the Log sheet.
      Report.LogMsg(null, null);
      ds = PrepDataSource(ds);
      TDatabase db = new (ds);
      if (db.Error != null)
      {
        progress("" + db.Error, null);
        return;
      }

      string sql = "SELECT * FROM Model " +
        "INNER JOIN Drug ON Model.RefDrugID = Drug.DrugID";
      // The filter is a LIKE pattern; single quotes are doubled so it stays inside the SQL string
      // literal, and an empty filter lists every drug.
      if (filter != "") sql += " WHERE DrugName LIKE '" + filter?.Replace("'", "''") + "'";
      sql += " ORDER BY DrugName, ModelName";
      // n counts rows written; it only advances after a record is dumped, so a failed record
      // leaves no gap in the sheet.
      int n = 1;

      progress("Executing query ...", null);
      List<TRecord> mods = db.QueryMany(sql);
      report.Use("Models", false, true);
      report.Write(1, "Total", mods.Count);
      foreach (TRecord mod in mods)
      {
        try
        {
          Edsim.GetModelData(TWorkModel.CreateFromXMLString(mod["PopulationXML"].ToString()), mod);
          Report.DumpModelData(mod, report, n++);
        }
        catch (Exception e)
        {
          Report.LogMsg($"{mod["DrugName"]} [{mod["ModelName"]}] : {ExceptionMsg(e)}", report);
        }
        // Percentage from records written, e.g. 3 of 4 written gives 75; the loop body is never
        // reached for an empty result, so Count is not zero here.
        int p = (n - 1) * 100 / mods.Count;
        string msg = mod["DrugName"] + " (" + p + "%)";
        progress(msg, p);
      }

      progress("Launching Excel ...", 100);
      report.Fit("B:R");
      report.Filter("A3:BP");
      report.Save();
      report.Show();
      progress("Ready!", 0);
    }

    public static void FilterCases(string ds, string filter, Excel report, bool anonymize, ProgressProc progress)
    {
      Report.LogMsg(null, null);
      ds = PrepDataSource(ds);
      TDatabase db = new (ds);
      if (db.Error != null)
      {
        progress("" + db.Error, null);
        return;
      }

      List<TRecord> patients = db.List("Patient");
      string sql = "SELECT * FROM Patient INNER JOIN Casus ON RefPatID = PatID" +
        "                                  INNER JOIN Model ON RefModelID = ModelID" +
        "                                  INNER JOIN Drug On RefDrugID = DrugID";
      // The hide flags are only filtered when the Patient table has a HidePatient column, judged
      // from its first row; an empty table adds no condition.
      if (patients != null && patients.Count > 0 && patients[0].ContainsKey("HidePatient"))
      {
        sql += " WHERE HidePatient = 0 AND HideModel = 0 AND HideDrug = 0";
      }
      // Joins the drug filter with AND when the hide condition has already opened a WHERE clause.
      if (filter != "") sql += (sql.Contains(" WHERE ") ? " AND" : " WHERE") + " DrugName LIKE '" + filter?.Replace("'", "''") + "'";
      sql += " ORDER BY DrugName, ModelName, BirthDate";
      int n = 1;

      progress("Executing query ...", null);
      patients = db.QueryMany(sql);
      report.Use("Cases", false, true);
      report.Write(1, "Total", patients.Count);
      foreach (TRecord patient in patients)
      {
        try
        {
          Edsim.GetCaseData(TWorkModel.CreateFromXMLString(patient["ModelXML"].ToString()), patient);
          // Anonymizing comes after GetCaseData fills the record and before it is dumped, so only
          // the anonymized values reach the sheet.
          if (anonymize) Edsim.AnonymizeData(patient);
          Report.DumpCaseData(patient, report, n++);
        }
        catch (Exception e)
        {
          Report.LogMsg($"{patient["PatNUM"]} [{patient["PatName"]}] :{ExceptionMsg(e)}", report);
        }
        int p = (n - 1) * 100 / patients.Count;
        string msg = patient["PatName"] + " (" + p + "%)";
        progress(msg, p);
      }

      progress("Launching Excel ...", 100);
      report.Fit("B:AH");
      report.Filter("A3:AH");
      report.Save();
      report.Show();
      progress("Ready!", 0);
    }

    public static void Extract(string ds, Excel report, bool anonymize, ProgressProc progress)
    {
      // Picks the workbook kind by the name it defines: ModelID leads to the model export, CaseID
      // to the case export, and a workbook with both is treated as models.
      if (report.ContainsName("ModelID")) ExtractModels(ds, report, progress);
      else if (report.ContainsName("CaseID")) ExtractCases(ds, report, anonymize, progress);
      else progress("Invalid filter file!", null);
    }

    private static void ExtractModels(string ds, Excel report, ProgressProc progress)
    {
      ds = PrepDataSource(ds);
      TDatabase db = new (ds);
      if (db.Error != null)
      {
        progress("" + db.Error, null);
        return;
      }

      report.Use("Models", false, false);
      // Output goes to a folder beside the workbook named after it, e.g. Models.xlsx gives a
      // Models folder next to it; an earlier folder of that name is deleted with its contents.
      string folder = Path.Combine(Path.GetDirectoryName(report.XLFile), Path.GetFileNameWithoutExtension(report.XLFile));
      if (Directory.Exists(folder)) Directory.Delete(folder, true);
      Directory.CreateDirectory(folder);
      // Data starts on row 4 below three header rows; rows is the data row count used for
      // progress, and the loop ends at the first row whose ID cell is empty.
      int row = 4, rows = report.WS.Dimension.Rows - 3;
      for (int col = report.Column(report.Address("ModelID")); report.WS.Cells[row, col].Value != null; row++)
      {
        // Hidden rows are skipped, so only the rows left visible in the workbook are exported.
        if (!report.WS.Row(row).Hidden)
        {
          // Excel stores numbers as double, so the ID is unboxed as double before it is converted
          // to int.
          int modelID = (int)(double)report.WS.Cells[row, col].Value;
          TRecord model = db.QueryOne("SELECT * FROM Model WHERE ModelID=" + modelID);
          TRecord drug = db.QueryOne("SELECT * FROM Drug WHERE DrugID=" + model["RefDrugID"]);
          string modelName = model["ModelName"] as string;
          // Removes _C1 to _C4 and leading !, # and @ characters, and writes the cleaned name back
          // into the record before SyncMetaData copies record data into the model.
          modelName = modelName.Replace("_C1", "").Replace("_C2", "").Replace("_C3", "").Replace("_C4", "");
          model["ModelName"] = modelName = modelName.TrimStart('!', '#', '@');
          string xml = model["PopulationXML"] as string;
          int diaID = (int)model["RefModDiaID"];

          // The stored XML is parsed, given the model and drug metadata, patched and serialized
          // again, so the file carries the updated XML rather than the stored text.
          TWorkModel mod = TWorkModel.CreateFromXMLString(xml);
          Edsim.SyncMetaData(mod, model, drug);
          Edsim.PatchModel(mod);
          model["PopulationXML"] = xml = mod.GetXML(false);

          TRecord dia = db.QueryOne("SELECT * FROM Diagram WHERE DiagramID=" + diaID);
          // A file is written only when the diagram record and its XML exist; the diagram text is
          // stored compressed and is unzipped and placed after the model XML inside one Edsim root
          // element.
          if (dia != null && dia["DiagramXML"] != null)
          {
            string x = Compress.UnZip(MathExt.Convert<string>(dia["DiagramXML"]));
            string mdx = "<Edsim>" + xml + x + "</Edsim>";
            string file = modelName + ".edx";
            File.WriteAllText(Path.Combine(folder, file), mdx);
          }
          // Progress uses the row offset, so skipped hidden rows still advance it.
          int p = (row - 4) * 100 / rows;
          string msg = modelName + " (" + p + "%)";
          progress(msg, p);
        }
      }
      progress("Ready!", 0);
    }

    private static void ExtractCases(string ds, Excel report, bool anonymize, ProgressProc progress)
    {
      // Models of the cases written to files, kept for the build and summary export after the
      // loop; each key joins patient number and case ID, e.g. 1234#17.
      Dictionary<string, TWorkModel> workModels = new ();

      ds = PrepDataSource(ds);
      TDatabase db = new (ds);
      if (db.Error != null)
      {
        progress("" + db.Error, null);
        return;
      }

      report.Use("Cases", false, false);
      string folder = Path.Combine(Path.GetDirectoryName(report.XLFile), Path.GetFileNameWithoutExtension(report.XLFile));
      if (Directory.Exists(folder)) Directory.Delete(folder, true);
      Directory.CreateDirectory(folder);
      int row = 4, rows = report.WS.Dimension.Rows - 3;
      for (int col = report.Column(report.Address("CaseID")); report.WS.Cells[row, col].Value != null; row++)
      {
        if (!report.WS.Row(row).Hidden)
        {
          int caseID = (int)(double)report.WS.Cells[row, col].Value;
          TRecord cas = db.QueryOne("SELECT * FROM Casus WHERE CaseID=" + caseID);
          string modelXML = cas["ModelXML"] as string;
          DateTime hsd = DateExt.FromISO(cas["CaseDate"], true);
          TRecord pat = db.QueryOne("SELECT * FROM Patient WHERE PatID=" + cas["RefPatID"]);
          string patNum = pat?["PatNUM"] as string;
          string patName = pat?["PatName"] as string;
          string modelName = db.QueryOne("SELECT * FROM Model WHERE ModelID=" + cas["RefModelID"])?["ModelName"] as string;
          int diaID = (int)cas["RefCaseDiaID"];

          TWorkModel mod = TWorkModel.CreateFromXMLString(modelXML);
          MwpData mwp = Edsim.LoadData(mod);
          // When the model data has no patient, one is made from the database patient with the
          // case date as both dates, and an unset date falls back to the current time; an existing
          // patient only gets its number and name replaced.
          if (mwp.Patient == null)
          {
            mwp.Patient = new Patient()
            {
              Num = patNum,
              Name = patName,
              Hsd = hsd,
              Hed = hsd
            };
            if (mwp.Patient.Hsd == default) mwp.Patient.Hsd = DateTime.Now;
            if (mwp.Patient.Hed == default) mwp.Patient.Hed = DateTime.Now;
          }
          else
          {
            mwp.Patient.Num = patNum;
            mwp.Patient.Name = patName;
          }
          // patNum is read again after anonymizing so the file name uses the anonymized number.
          if (anonymize)
          {
            Edsim.AnonymizeData(mwp);
            patNum = mwp.Patient.Num;
          }
          // Patient data goes back into the model before patching and serializing, so the file
          // holds the updated XML.
          Edsim.SaveData(mod, mwp);
          Edsim.PatchModel(mod);
          cas["ModelXML"] = modelXML = mod.GetXML(false);

          // cas is reused to hold the diagram record.
          cas = db.QueryOne("SELECT * FROM Diagram WHERE DiagramID=" + diaID);
          if (cas != null && cas["DiagramXML"] != null)
          {
            string x = Compress.UnZip(MathExt.Convert<string>(cas["DiagramXML"]));
            string mdx = "<Edsim>" + modelXML + x + "</Edsim>";
            string file = folder + "\\" + patNum + " [" + modelName + "].edx";
            // Keeps several cases of one patient and model from overwriting each other by adding
            // _2, _3 and so on.
            file = GetNextFileName(file);
            File.WriteAllText(Path.Combine(folder, file), mdx);

            // Only cases whose file was written join the build and export.
            string key = patNum + "#" + caseID;
            workModels.Add(key, mod);
          }
          int p = (row - 4) * 100 / rows;
          string msg = patNum + " (" + p + "%)";
          progress(msg, p);
        }
      }

      int n = 0;
      List<string> errors = new ();
      if (workModels.Count > 0)
      {
        // The summary workbook goes inside the output folder and takes the folder's name with a
        // !!! prefix.
        string xls = folder + "\\!!!" + new DirectoryInfo(folder).Name + ".xlsx";
        foreach (TWorkModel mod in workModels.Values)
        {
          // Sets the units of these patient symbols on each model before it is built.
          mod.Symbols["P.Bh"].Unit = new TUnit(TQuantity.Length.Units["cm"]);
          mod.Symbols["P.Bw"].Unit = new TUnit(TQuantity.Weight.Units["kg"]);
          mod.Symbols["P.Ccr"].Unit = new TUnit(TQuantity.Conc.Units["µmol/L"]);
          mod.Symbols["P.C"].Unit = new TUnit(TQuantity.Conc.Units["µmol/L"]);
          mod.Symbols["P.LF"].Unit = new TUnit(TQuantity.Fraction.Units["%"]);
          mod.Symbols["P.RF"].Unit = new TUnit(TQuantity.Fraction.Units["%"]);
          // A failing build is collected into errors and the loop goes on, so the export still
          // gets every model together with the error list.
          try
          {
            mod.Build(true);
          }
          catch(Exception e)
          {
            errors.Add(e.Message);
          }
          // n++ * 100 / Count is the percentage before this model, e.g. 0 then 50 for two models.
          progress("Building cases ...", n++ * 100 / workModels.Count);
        }
        ExportXls.Export(xls, workModels, errors, progress);
      }
      progress("Ready!", 0);
    }

    private static string PrepDataSource(string ds)
    {
      // A path to an existing .db3 file, in any letter case, becomes an ODBC connection string for
      // the SQLite3 driver with its full path and foreign key support; anything else is passed on
      // unchanged as a connection string.
      if (ds.ToLower().EndsWith(".db3") && File.Exists(ds))
      {
        ds = $"Driver=SQLite3 ODBC Driver;" +
          $"Database={Path.GetFullPath(ds)};" +
          "FKSupport=True;";
      }
      return ds;
    }

    private static string GetNextFileName(string fileName)
    {
      // Tries name_2, name_3 and so on in the same folder with the same extension until a free
      // name is found, e.g. an existing a.edx gives a_2.edx; a name not yet taken is returned
      // unchanged.
      string extension = Path.GetExtension(fileName);
      string mask = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
      int n = 1;
      while (File.Exists(fileName))
      {
        n++;
        fileName = $"{mask}_{n}{extension}";
      }
      return fileName;
    }

    private static string ExceptionMsg(Exception e)
    {
      // Joins message and stack trace of the exception and of each inner exception, each part
      // preceded by blank lines; null gives an empty string.
      string msg = "";
      while (e != null)
      {
        msg += "\n\n" + e.Message + "\n\n" + e.StackTrace;
        e = e.InnerException;
      }
      return msg;
    }
  }
}

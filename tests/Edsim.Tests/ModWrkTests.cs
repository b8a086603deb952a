/*
 * Checks that a one-compartment model gives the same concentrations at 10 and 24 h when built in
 * code, read back from XML, or compiled at run time from its generated C# script. Model builds the
 * shared test model, Curve runs it and samples C01.C through the output event, and Expected holds
 * the analytic values. Further facts cover merging, copying object state, a library compile and
 * bad inputs.
 */
using System;
using System.IO;
using System.Linq;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModWrk;
using Xunit;

namespace Edsim.Tests {

   // The model as the program handles it: XML files, C# scripts and run-time compiles.
   public class ModWrkTests {

      // Injection of 100 at 0 and 12 h into C01 (V = 10) with elimination k = 0.1
      static TWorkModel Model() {
         var m = new TWorkModel();
         var input = m.AddObject("I", new TInjection());
         var c = (TCompartment)m.AddObject("C01", new TCompartment());
         m.AddObject("E", new TElimination());
         m.Link("I", "C01");
         m.Link("C01", "E");
         c.V.Value = 10;
         input.AddEvent(100, 0, 0, 12, 2);
         // Build comes after all objects, links and values are set; a model loaded or merged is
         // built again before it runs.
         m.Build();
         return m;
      }

      // C01.C at 10 and 24 h
      static double[] Curve(TWorkModel m) {
         m.Simulator.Settings.Xres = 24;
         var c = m.FindObject<TCompartment>("C01").C;
         var at = new double[2];
         // Samples only when the simulated time is 10 or 24 h within 1e-9, so the output grid must
         // hit those times; a missed time leaves its entry at 0 and the comparison fails.
         m.Simulator.OutputEvent += (long i, OutType t, ref bool abort) => {
            if (Math.Abs(m.Sys.Tsim.Value - 10) < 1e-9) at[0] = c.Value;
            if (Math.Abs(m.Sys.Tsim.Value - 24) < 1e-9) at[1] = c.Value;
         };
         m.Run();
         return at;
      }

      /// <summary>
      /// Each dose of 100 into V = 10 starts at 10 and decays as e^(−0.1 t). At 10 h only the first
      /// dose counts: 10·e^(−1) ≈ 3.679. At 24 h the doses of 0 and 12 h add up: 0.907 + 3.012 ≈
      /// 3.919.
      /// </summary>
      static readonly double[] Expected = { 10 * Math.Exp(-1.0), 10 * Math.Exp(-2.4) + 10 * Math.Exp(-1.2) };

      static string TempDir() {
         // A GUID in the name gives each call its own folder.
         string dir = Path.Combine(Path.GetTempPath(), "edsim-" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(dir);
         return dir;
      }

      [Fact]
      public void XmlRoundTripSimulatesTheSame() {
         var m = Model();
         // AppXML carries application data through the model file, and the round trip must return
         // the same array.
         m.AppXML["App"] = Sysatro.Edsim.XmlLib.XmlTools.Serialize(new[] { 1, 2 });
         Assert.Equal(Expected, Curve(m), new Tolerance(1e-3));
         string file = Path.Combine(TempDir(), "model.xml");
         File.WriteAllText(file, m.GetXML());
         var back = TWorkModel.CreateFromXML(file);
         back.Build();
         Assert.Equal(Expected, Curve(back), new Tolerance(1e-3));
         Assert.Equal(new[] { 1, 2 }, Sysatro.Edsim.XmlLib.XmlTools.DeSerialize<int[]>(back.AppXML["App"]));
         // A missing file yields null rather than an exception.
         Assert.Null(TWorkModel.CreateFromXML(file + ".missing"));
      }

      [Fact]
      public void ScriptCompilesAtRunTimeAndSimulatesTheSame() {
         string file = Path.Combine(TempDir(), "Bolus.csh");
         File.WriteAllText(file, Model().GetCSH("Bolus"));
         Assert.True(TWorkModel.CompileCSH(file, out string errors), errors);
         // The compiled library lies beside the script, with the same name and a .dll extension.
         var m = TWorkModel.CreateFromDLL(Path.ChangeExtension(file, "dll"));
         m.Build();
         Assert.Equal(Expected, Curve(m), new Tolerance(1e-3));

         // a correlation is written as a C# literal whatever the culture's decimal separator
         var culture = System.Globalization.CultureInfo.CurrentCulture;
         try {
            // German culture formats 0.5 as 0,5, yet the script must still compile to 0.5; finally
            // restores the culture for later tests.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            var c = Model();
            c.SetCorrelation("C01.V", "E.k", 0.5);
            File.WriteAllText(file = Path.Combine(TempDir(), "Correlated.csh"), c.GetCSH("Correlated"));
         }
         finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
         Assert.True(TWorkModel.CompileCSH(file, out errors), errors);
         m = TWorkModel.CreateFromDLL(Path.ChangeExtension(file, "dll"));
         m.Build();
         Assert.Equal(0.5, m.GetCorrelation("C01.V", "E.k"));
      }

      [Fact]
      public void ObjectLibrarySourcesCompileIntoModObj() {
         string dir = TempDir();
         string src = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "SysatroEdsimModObj", "src");
         foreach (string f in Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories))
            File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
         Assert.True(TWorkModel.CompileCSH(dir, out string errors), errors);
         Assert.True(File.Exists(Path.Combine(dir, "ModObj.dll")));
      }

      [Fact]
      public void MergeAndCopyObjectStateGiveTheExpectedModel() {
         var m = Model();
         m.Merge(Model());
         // Merged objects take the M01_ prefix, so the second C01 becomes M01_C01.
         Assert.Contains("M01_C01", m.Objects.Keys);
         m.Rebuild();
         Assert.Equal(Expected, Curve(m), new Tolerance(1e-3));
         // The merged copy gets the same doses, so its last value, at 24 h, equals Expected[1].
         Assert.Equal(Expected[1], m.FindObject<TCompartment>("M01_C01").C.Value, 3);

         var src = m.FindObject<TElimination>("E");
         src.k.Value = 0.2;
         var copy = new TElimination();
         TWorkModel.CopyObjectState(src, copy);
         Assert.Equal(0.2, copy.k.Value);
      }

      [Fact]
      public void BadModelAndBadScriptEndInTheirErrors() {
         Assert.ThrowsAny<System.Xml.XmlException>(() => TWorkModel.CreateFromXMLString("not a model"));
         // An unknown object type fails the load, and the message names it.
         var ex = Assert.ThrowsAny<Exception>(() => TWorkModel.CreateFromXMLString("<TWorkModel><Objects><X type=\"TNothing\"/></Objects></TWorkModel>"));
         Assert.Contains("TNothing", ex.Message);
         string file = Path.Combine(TempDir(), "Broken.csh");
         File.WriteAllText(file, "namespace Sysatro.Edsim.Model { public class Broken : TWorkModel { } }");
         Assert.False(TWorkModel.CompileCSH(file, out string errors));
         Assert.Contains("Errors:", errors);
      }

      class Tolerance : System.Collections.Generic.IEqualityComparer<double> {
         readonly double tol;
         public Tolerance(double tol) { this.tol = tol; }
         public bool Equals(double a, double b) => Math.Abs(a - b) <= tol;
         /// <summary>
         /// A constant hash puts every value in one bucket, so only the tolerance in Equals
         /// decides.
         /// </summary>
         public int GetHashCode(double a) => 0;
      }
   }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Edsim.Tests {

   // Edsim.exe started as a user starts it, with a model file on its command line; the recent-files
   // list and the log in its data folder show what it did.
   public class ProgramTests {

      // Runs the program on the file until the data file named shows holds expect, or 90 s pass.
      static string Start(string data, string file, string shows, string expect) {
         string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin", "Edsim.exe"));
         var psi = new ProcessStartInfo("mono", "\"" + exe + "\" NOLOGO \"" + file + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) };
         psi.EnvironmentVariables["XDG_DATA_HOME"] = data;
         psi.EnvironmentVariables["MONO_IOMAP"] = "all";
         string found = Path.Combine(data, "Sysatro", shows);
         using (var p = Process.Start(psi)) {
            try {
               for (int i = 0; i < 900 && !(File.Exists(found) && File.ReadAllText(found).Contains(expect)); i++) Thread.Sleep(100);
               return File.Exists(found) ? File.ReadAllText(found) : "";
            } finally { p.Kill(); }
         }
      }

      static string Temp(string name) {
         return Path.Combine(Path.GetTempPath(), "edsim-" + Guid.NewGuid().ToString("N") + name);
      }

      static string ModelFile() {
         string edx = Temp(".edx");
         File.WriteAllText(edx, "<Edsim>" + DatManTests.Model("Amikacin") + "<Diagram/></Edsim>");
         return edx;
      }

      // The recent-files list records the opened model; once its file is gone, it drops out.
      [Fact]
      public void OpensTheModelFileGivenAtTheStart() {
         string data = Temp(""), first = ModelFile(), second = ModelFile();
         Assert.Contains(first, Start(data, first, "Edsim.mru", first));
         File.Delete(first);
         string mru = Start(data, second, "Edsim.mru", second);
         Assert.Contains(second, mru);
         Assert.DoesNotContain(first, mru);
      }

      [Fact]
      public void AModelFileThatDoesNotExistEndsInTheLog() {
         Assert.Contains("Could not find file", Start(Temp(""), Temp(".edx"), "Edsim.log", "Could not find file"));
      }
   }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Edsim.Tests {

   // Edsim.exe started as a user starts it, with a model file on its command line; the recent-files
   // list and the log in its data folder show what it did.
   public class ProgramTests {

      static string Start(string file, string shows) {
         string data = Path.Combine(Path.GetTempPath(), "edsim-" + Guid.NewGuid().ToString("N"));
         string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin", "Edsim.exe"));
         var psi = new ProcessStartInfo("mono", "\"" + exe + "\" NOLOGO \"" + file + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) };
         psi.EnvironmentVariables["XDG_DATA_HOME"] = data;
         psi.EnvironmentVariables["MONO_IOMAP"] = "all";
         string found = Path.Combine(data, "Sysatro", shows);
         using (var p = Process.Start(psi)) {
            try {
               for (int i = 0; i < 900 && !File.Exists(found); i++) Thread.Sleep(100);
               Thread.Sleep(500);
               return File.Exists(found) ? File.ReadAllText(found) : "";
            } finally { p.Kill(); }
         }
      }

      [Fact]
      public void OpensTheModelFileGivenAtTheStart() {
         string edx = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".edx");
         File.WriteAllText(edx, "<Edsim>" + DatManTests.Model("Amikacin") + "<Diagram/></Edsim>");
         Assert.Contains(edx, Start(edx, "Edsim.mru"));
      }

      [Fact]
      public void ABrokenModelFileEndsInTheLog() {
         string edx = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".edx");
         File.WriteAllText(edx, "<Edsim><junk/></Edsim>");
         Assert.Contains("Error", Start(edx, "Edsim.log"));
      }
   }
}

/*
 * Converts strings to and from a compact text form: Zip encodes the string as UTF-16 bytes, gzips
 * them and returns Base64, and UnZip reverses each step, so UnZip expects Zip output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace Sysatro.Edsim.DatLib {

  public static class Compress {

    public static string Zip(string s) {
      byte[] bytes = Encoding.Unicode.GetBytes(s);
      using (MemoryStream msi = new MemoryStream(bytes)) {
        using (MemoryStream mso = new MemoryStream()) {
          // The gzip stream is closed before mso.ToArray so its final block and footer are
          // written.
          using (GZipStream gs = new GZipStream(mso, CompressionMode.Compress)) {
            msi.CopyTo(gs);
          }
          return Convert.ToBase64String(mso.ToArray());
        }
      }
    }

    public static string UnZip(string s) {
      byte[] bytes = Convert.FromBase64String(s);
      using (MemoryStream msi = new MemoryStream(bytes)) {
        using (MemoryStream mso = new MemoryStream()) {
          using (GZipStream gs = new GZipStream(msi, CompressionMode.Decompress)) {
            gs.CopyTo(mso);
          }
          return Encoding.Unicode.GetString(mso.ToArray());
        }
      }
    }

  }
}

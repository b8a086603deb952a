using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Sysatro.Edsim.DatLib {

  /// <summary>
  /// Hashes of texts, as keys and as anonymous names.
  /// </summary>
  public static class Encryption {

    /// <summary>
    /// MD5 of the text as lower-case hex.
    /// </summary>
    public static string CalculateMD5Hash(string text) {
      using (var md5 = MD5.Create())
        return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
    }

    /// <summary>
    /// SHA-256 of the text as base64 that can stand in a file name ('-' and '_' for '+' and '/',
    /// no padding).
    /// </summary>
    public static string CalculateS64Hash(string text) {
      using (var sha = SHA256.Create())
        return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
  }
}

using System;

namespace Sysatro.Dorvoza.ImpXls
{
  /// <summary>
  /// progress callback for UI
  /// </summary>
  public delegate void Progress(int rec, int num, string msg);
}

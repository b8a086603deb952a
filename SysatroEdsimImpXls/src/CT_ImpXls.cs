using System;

namespace Sysatro.Edsim.ImpXls
{
  /// <summary>
  /// progress callback for UI
  /// </summary>
  public delegate void Progress(int rec, int num, string msg);
}

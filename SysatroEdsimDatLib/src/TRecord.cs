using System;
using System.Collections.Generic;

namespace Sysatro.Edsim.DatLib {

  /// <summary>
  /// One database row: field names (case-insensitive) to values, in the order they were added.
  /// </summary>
  public class TRecord : Dictionary<string, object> {
    public TRecord() : base(StringComparer.OrdinalIgnoreCase) { }
  }
}

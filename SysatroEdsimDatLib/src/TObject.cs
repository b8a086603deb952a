/*
 * Declares the store-mode choices and a status callback with optional data.
 */
using System.Data.SqlClient;

namespace Sysatro.Edsim.DatLib {
  public enum EStoreMode { Auto, Insert, Update }
  public delegate void StatusProc(object data = null);

}

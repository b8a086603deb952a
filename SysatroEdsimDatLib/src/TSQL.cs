/*
 * Builds SQL command text by concatenation; the filter is appended verbatim after a space, so it
 * must carry its own keyword such as WHERE, and insert and update emit one ? placeholder per
 * record entry, whose values must be bound in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sysatro.Edsim.DatLib {

  public static class TSQL {

    /// <summary>
    /// Slots: {0} field list, {1} table, {2} filter, {3} row limit; e.g. table T, no fields, limit
    /// 100 gives SELECT TOP 100 * FROM T.
    /// </summary>
    public static string SelectTOP = "SELECT TOP {3} {0} FROM {1} {2}";
    public static string SelectID = "SELECT NEWID()"; //SELECT Guid

    public static string SelectSQL(string table, string[] fields, string filter) {
      string vs = fields == null ? "*" : string.Join(",", fields);
      return "SELECT " + vs + " FROM " + table + " " + filter;
    }

    public static string SelectTopSQL(string table, string[] fields, string filter, int limit = 100) {
      string vs = fields == null ? "*" : string.Join(",", fields);
      return string.Format(SelectTOP, vs, table, filter, limit);
    }

    public static string DeleteSQL(string table, string filter) {
      return "DELETE FROM " + table + " " + filter;
    }

    public static string InsertSQL(string table, TRecord record) {
      IEnumerable<string> q = Enumerable.Repeat("?", record.Keys.Count);
      return "INSERT INTO " + table + " (" + string.Join(",", record.Keys) + ") VALUES (" + string.Join(",", q) + ")";
    }

    public static string UpdateSQL(string table, TRecord record, string filter) {
      IEnumerable<string> keys = record.Select(x => x.Key + " = ?");
      return "UPDATE " + table + " SET " + string.Join(",", keys) + " " + filter;
    }

  }
}

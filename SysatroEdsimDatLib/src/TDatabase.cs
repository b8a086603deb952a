using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;

namespace Sysatro.Edsim.DatLib {

  /// <summary>
  /// A database reached over ODBC. Every call opens the connection, runs one statement with its
  /// values as parameters, and closes it again; a failure leaves its message in Error and the call
  /// returns null.
  /// </summary>
  public class TDatabase {

    readonly string connect;

    /// <summary>
    /// Message of the last failure; null after a call that succeeded.
    /// </summary>
    public string Error { get; private set; }

    /// <summary>
    /// Text of the last statement; after Store, the INSERT or UPDATE it ran (not the re-reading
    /// SELECT), so that callers can tell an insert from an update.
    /// </summary>
    public string SQL { get; private set; }

    public TDatabase(string connect) {
      this.connect = connect;
      // The connection is opened once here, and the list of tables of the SQLite file read, so
      // that callers can test Error right away.
      Run(c => Command(c, "SELECT count(*) FROM sqlite_master", new object[0]).ExecuteScalar());
    }

    public TRecord QueryOne(string sql) {
      return QueryMany(sql)?.FirstOrDefault();
    }

    public List<TRecord> QueryMany(string sql) {
      return Query(sql);
    }

    public TRecord Select(string table, TRecord filter) {
      return Query(TSQL.SelectSQL(table, null, Where(filter, "=")), filter.Values.ToArray())?.FirstOrDefault();
    }

    /// <summary>
    /// Rows of a table or join; the filter applies only when filtered is set (as LIKE patterns).
    /// </summary>
    public List<TRecord> List(string table, TRecord filter = null, string order = null, bool filtered = false, int limit = 0, string[] fields = null) {
      bool use = filtered && filter != null && filter.Count > 0;
      string sql = TSQL.SelectSQL(table, fields, use ? Where(filter, "LIKE") : "");
      if (!string.IsNullOrEmpty(order)) sql += " ORDER BY " + order;
      if (limit > 0) sql += " LIMIT " + limit;
      return Query(sql, use ? filter.Values.ToArray() : new object[0]);
    }

    public void Delete(string table, TRecord rec) {
      var key = rec.First();
      Execute(TSQL.DeleteSQL(table, "WHERE " + key.Key + " = ?"), key.Value);
    }

    /// <summary>
    /// Inserts or updates the record; the key field is the first one when none is given. Returns
    /// the whole stored row.
    /// </summary>
    public TRecord Store(string table, TRecord rec, string keyField, EStoreMode mode) {
      if (keyField == null) keyField = rec.Keys.First();
      object key;
      rec.TryGetValue(keyField, out key);
      bool hasKey = key != null && key != DBNull.Value && !(key is ValueType && Convert.ToDouble(key) == 0);
      if (mode == EStoreMode.Auto)
        mode = hasKey && Select(table, new TRecord { { keyField, key } }) != null ? EStoreMode.Update : EStoreMode.Insert;
      string stored;
      if (mode == EStoreMode.Update) {
        var fields = new TRecord();
        foreach (var f in rec.Where(f => !string.Equals(f.Key, keyField, StringComparison.OrdinalIgnoreCase))) fields[f.Key] = f.Value;
        stored = TSQL.UpdateSQL(table, fields, "WHERE " + keyField + " = ?");
        if (Execute(stored, fields.Values.Concat(new[] { key }).ToArray()) == null) return null;
      }
      else {
        var fields = new TRecord();
        foreach (var f in rec.Where(f => hasKey || !string.Equals(f.Key, keyField, StringComparison.OrdinalIgnoreCase))) fields[f.Key] = f.Value;
        stored = TSQL.InsertSQL(table, fields);
        // The new key is asked on the same connection that inserted the row.
        object id = Run(c => {
          Command(c, stored, fields.Values.ToArray()).ExecuteNonQuery();
          return Command(c, "SELECT last_insert_rowid()", new object[0]).ExecuteScalar();
        });
        if (id == null) return null;
        if (!hasKey) key = id;
      }
      TRecord row = Select(table, new TRecord { { keyField, key } });
      SQL = stored;
      return row;
    }

    string Where(TRecord filter, string op) {
      return "WHERE " + string.Join(" AND ", filter.Keys.Select(k => k + " " + op + " ?"));
    }

    List<TRecord> Query(string sql, params object[] values) {
      return Run(c => {
        var rows = new List<TRecord>();
        using (var reader = Command(c, sql, values).ExecuteReader()) {
          while (reader.Read()) {
            var rec = new TRecord();
            // Joins repeat column names: the last one stands.
            for (int i = 0; i < reader.FieldCount; i++) rec[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(rec);
          }
        }
        return rows;
      });
    }

    object Execute(string sql, params object[] values) {
      return Run<object>(c => Command(c, sql, values).ExecuteNonQuery());
    }

    OdbcCommand Command(OdbcConnection c, string sql, object[] values) {
      SQL = sql;
      var cmd = new OdbcCommand(sql, c);
      foreach (object v in values) cmd.Parameters.AddWithValue("?", v ?? DBNull.Value);
      return cmd;
    }

    T Run<T>(Func<OdbcConnection, T> action) where T : class {
      try {
        using (var c = new OdbcConnection(connect)) {
          c.Open();
          T result = action(c);
          Error = null;
          return result;
        }
      }
      catch (Exception e) {
        Error = e.Message;
        return null;
      }
    }
  }
}

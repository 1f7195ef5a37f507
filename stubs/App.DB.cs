// Stand-in for the framework's data layer (MELDADEX.APP.DB): databases and scopes (Dapper on Npgsql in
// place of the retail SQL Server), records, table queries and their filters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Npgsql;

namespace MELDADEX.APP.DB
{
    public enum DataRecState { Unchanged = 0, New, Modified, Deleted }

    /// <summary>A record: its state, its change tracking and its flags (params), which are not stored.</summary>
    [Serializable]
    public abstract class dorBase
    {
        private int _params;

        public DataRecState RecState { get; set; }

        public bool HasChanges { get { return RecState != DataRecState.Unchanged; } }

        public void RegisterChange()
        {
            if (RecState == DataRecState.Unchanged)
                RecState = DataRecState.Modified;
        }

        public void AcceptChanges() { RecState = DataRecState.Unchanged; }

        public void SetParam(int n) { SetParam(n, true); }

        public void SetParam(int n, bool value) { _params = MELDADEX.APP.Common.BitEncoder.Set(_params, n, value); }

        public bool GetParam(int n) { return MELDADEX.APP.Common.BitEncoder.Get(_params, n); }
    }

    public interface IDatabaseContext
    {
        SqlDatabase Database { get; }
    }

    /// <summary>A database named by a SQL Server connection string, reached through Npgsql.</summary>
    public class SqlDatabase
    {
        private readonly string _connection;

        public SqlDatabase(string connection, string name)
        {
            _connection = ToNpgsql(connection);
        }

        /// <summary>Commits each command on its own.</summary>
        public SqlDatabaseScope DefaultScope { get { return new SqlDatabaseScope(_connection, true); } }

        /// <summary>With autoCommit false the scope holds a transaction that Commit ends and Dispose rolls back.</summary>
        public SqlDatabaseScope CreateScope(bool autoCommit) { return new SqlDatabaseScope(_connection, autoCommit); }

        internal static string ToNpgsql(string connection)
        {
            var sql = new SqlConnectionStringBuilder(connection);
            var npg = new NpgsqlConnectionStringBuilder();
            string[] source = (sql.DataSource ?? string.Empty).Split(',');
            npg.Host = source[0].Trim();
            if (source.Length > 1)
                npg.Port = int.Parse(source[1].Trim());
            npg.Database = sql.InitialCatalog;
            npg.Username = sql.UserID;
            npg.Password = sql.Password;
            return npg.ConnectionString;
        }
    }

    public class SqlDatabaseScope : IDisposable
    {
        private readonly string _connection;
        private NpgsqlConnection _conn;
        private NpgsqlTransaction _tran;

        internal SqlDatabaseScope(string connection, bool autoCommit)
        {
            _connection = connection;
            if (!autoCommit)
            {
                _conn = new NpgsqlConnection(connection);
                _conn.Open();
                _tran = _conn.BeginTransaction();
            }
        }

        private T Run<T>(Func<IDbConnection, T> command)
        {
            if (_conn != null)
                return command(_conn);
            using (var conn = new NpgsqlConnection(_connection))
                return command(conn);
        }

        public T[] Query<T>(string sql, object param = null)
        {
            return Run(c => c.Query<T>(sql, param, _tran).ToArray());
        }

        public T QueryFirstOrDefault<T>(string sql, object param = null)
        {
            return Run(c => c.QueryFirstOrDefault<T>(sql, param, _tran));
        }

        public int Execute(string sql, object param = null)
        {
            return Run(c => c.Execute(sql, param, _tran));
        }

        public T ExecuteScalar<T>(string sql, object param = null)
        {
            return Run(c => c.ExecuteScalar<T>(sql, param, _tran));
        }

        public void Commit()
        {
            if (_tran == null)
                return;
            _tran.Commit();
            _tran = null;
        }

        public void Dispose()
        {
            if (_tran != null)
                _tran.Rollback();
            _tran = null;
            if (_conn != null)
                _conn.Dispose();
            _conn = null;
        }
    }

    public static class Helper
    {
        /// <summary>True when the connection opens and the table exists.</summary>
        public static bool CheckConnection(string connection, string table)
        {
            try
            {
                return TableExists(new SqlDatabase(connection, null).DefaultScope, table);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TableExists(SqlDatabaseScope scope, string table)
        {
            return scope.ExecuteScalar<bool>("SELECT to_regclass(lower(@table)) IS NOT NULL", new { table });
        }
    }

    public class rrTable
    {
        public rrTable(string name, string key)
        {
            Name = name;
            Key = key;
        }

        public string Name { get; private set; }
        public string Key { get; private set; }
    }

    public static class TableSchema
    {
        public static rrTable Blank(string name) { return Blank(name, "ID"); }

        public static rrTable Blank(string name, string key) { return new rrTable(name, key); }
    }

    public enum rrTableColumnType { Physical }

    public class rrTableRelation
    {
        public rrTableRelation(string table, string column)
        {
            Table = table;
            Column = column;
        }

        public string Table { get; private set; }
        public string Column { get; private set; }
    }

    /// <summary>
    /// A column of a query's table; one with a relation is matched through the related table:
    /// the table's key is in the relation's column of the rows whose filter column matches.
    /// </summary>
    public class rrTableColumn
    {
        private string _filterColumn;
        private rrTableRelation _relation;

        public rrTableColumn(string name, string caption, rrTableColumnType type)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void AddRelation(string column, rrTableRelation relation)
        {
            _filterColumn = column;
            _relation = relation;
        }

        internal string Sql(rrTable table, string operation)
        {
            if (_relation == null)
                return Name + operation;
            return string.Format("{0} IN (SELECT {1} FROM {2} WHERE {3}{4})",
                table.Key, _relation.Column, _relation.Table, _filterColumn, operation);
        }
    }

    public enum rrFilterComparisionOperator { Equal, NotEqual, Less, Greater, Like }

    /// <summary>SQL conditions with their values beside the text.</summary>
    public class rrSqlConditions
    {
        public string Text;
        public Dictionary<string, object> Values = new Dictionary<string, object>();
    }

    public class rrFilterConditions
    {
        private static readonly string[] Operators = { " = ", " <> ", " < ", " > ", " LIKE " };
        private readonly rrTable _table;
        private readonly List<string> _text = new List<string>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public rrFilterConditions(rrTable table) { _table = table; }

        public void AddFilter(rrTableColumn column, rrFilterComparisionOperator op, object value)
        {
            string name = "f" + _values.Count;
            _values[name] = value;
            _text.Add(column.Sql(_table, Operators[(int)op] + "@" + name));
        }

        /// <summary>The conditions joined with OR when any is true, else with AND.</summary>
        public rrSqlConditions GetSqlConditions(bool any)
        {
            var rc = new rrSqlConditions();
            rc.Text = string.Join(any ? " OR " : " AND ", _text.Select(t => "(" + t + ")"));
            foreach (var v in _values)
                rc.Values[v.Key] = v.Value;
            return rc;
        }
    }

    public class rrTableQuery
    {
        public rrTableQuery(rrTable table) { Table = table; }

        public rrTable Table { get; private set; }

        public rrSqlConditions SystFilters { get; set; }

        /// <summary>" AND (filters)" for a WHERE clause, adding the filters' values; empty without filters.</summary>
        public string Where(IDictionary<string, object> values)
        {
            if (SystFilters == null || string.IsNullOrEmpty(SystFilters.Text))
                return string.Empty;
            foreach (var v in SystFilters.Values)
                values[v.Key] = v.Value;
            return " AND (" + SystFilters.Text + ")";
        }
    }
}

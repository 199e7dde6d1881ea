// Stand-in for the OLE DB provider and its SQL Server (System.Data.OleDb): Mono's OleDb is not
// implemented, so these classes hand the work to PostgreSQL through Npgsql. Only the members that the
// site calls. The T-SQL "SELECT [DISTINCT] TOP n ..." is rewritten to "... LIMIT n"; string "+" comes
// from stubs/sqlserver.sql. Compiled as source into project2016.dll (warning CS0436 is expected).
using System;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal NpgsqlConnection mConn;

        public OleDbConnection(string connectionString)
        {
            mConn = new NpgsqlConnection(connectionString);
        }

        public void Open()
        {
            mConn.Open();
        }

        public void Close()
        {
            mConn.Close();
        }

        public void Dispose()
        {
            mConn.Dispose();
        }
    }

    public class OleDbCommand : IDisposable
    {
        private NpgsqlCommand mCmd;

        public OleDbCommand(string sql, OleDbConnection conn)
        {
            mCmd = new NpgsqlCommand(FixSql(sql), conn.mConn);
        }

        // SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n
        internal static string FixSql(string sql)
        {
            Match mTop = Regex.Match(sql, @"^(\s*SELECT\s+(DISTINCT\s+)?)TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);

            if (!mTop.Success) return sql;

            return mTop.Groups[1].Value + sql.Substring(mTop.Length) + " LIMIT " + mTop.Groups[3].Value;
        }

        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new OleDbDataReader(mCmd.ExecuteReader(behavior));
        }

        public int ExecuteNonQuery()
        {
            return mCmd.ExecuteNonQuery();
        }

        public void Dispose()
        {
            mCmd.Dispose();
        }
    }

    public class OleDbDataReader
    {
        private NpgsqlDataReader mReader;

        internal OleDbDataReader(NpgsqlDataReader reader)
        {
            mReader = reader;
        }

        public bool HasRows
        {
            get { return mReader.HasRows; }
        }

        public object this[string name]
        {
            get { return mReader[name]; }
        }

        public object this[int i]
        {
            get { return mReader[i]; }
        }

        public bool Read()
        {
            return mReader.Read();
        }

        public void Close()
        {
            mReader.Close();
        }
    }

    public class OleDbDataAdapter
    {
        private NpgsqlDataAdapter mAdapter;

        public OleDbDataAdapter(string sql, OleDbConnection conn)
        {
            mAdapter = new NpgsqlDataAdapter(OleDbCommand.FixSql(sql), conn.mConn);
        }

        public int Fill(DataTable table)
        {
            return mAdapter.Fill(table);
        }
    }
}

// Replacement for the OLE DB data provider (System.Data.OleDb), whose Mono build throws
// "OleDb is not implemented". Only the members the view calls; it hands each command on to
// System.Data.SqlClient, after dropping the Provider entry of the connection string and turning
// the positional '?' marks into named parameters. Built into the main assembly off Windows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection
    {
        internal readonly SqlConnection SqlConnection;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            builder.Remove("Provider");
            SqlConnection = new SqlConnection(builder.ConnectionString);
        }

        public void Open() { OleDbException.Wrap(() => { SqlConnection.Open(); return 0; }); }

        public void Close() { SqlConnection.Close(); }
    }

    public sealed class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        /// <summary>OLE DB binds by position: the name is not used.</summary>
        public void AddWithValue(string parameterName, object value) { Values.Add(value); }
    }

    public sealed class OleDbCommand
    {
        private readonly string _commandText;

        public OleDbCommand(string commandText) : this(commandText, null) { }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            _commandText = commandText;
            Connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        public OleDbConnection Connection { get; set; }

        public OleDbParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery() { return OleDbException.Wrap(() => ToSqlCommand().ExecuteNonQuery()); }

        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new OleDbDataReader(OleDbException.Wrap(() => ToSqlCommand().ExecuteReader(behavior)));
        }

        /// <summary>The n-th '?' outside a quoted string becomes @p(n), bound to the n-th value.</summary>
        private SqlCommand ToSqlCommand()
        {
            SqlCommand cmd = new SqlCommand("", Connection.SqlConnection);
            StringBuilder sql = new StringBuilder();
            bool quoted = false;
            foreach (char c in _commandText)
            {
                if (c == '\'') quoted = !quoted;
                if (c != '?' || quoted)
                {
                    sql.Append(c);
                    continue;
                }
                string name = "@p" + cmd.Parameters.Count;
                sql.Append(name);
                cmd.Parameters.AddWithValue(name, Parameters.Values[cmd.Parameters.Count] ?? DBNull.Value);
            }
            cmd.CommandText = sql.ToString();
            return cmd;
        }
    }

    public sealed class OleDbDataReader
    {
        private readonly SqlDataReader _reader;

        internal OleDbDataReader(SqlDataReader reader) { _reader = reader; }

        public bool HasRows { get { return _reader.HasRows; } }

        public bool Read() { return OleDbException.Wrap(() => _reader.Read()); }

        public long GetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length)
        {
            return _reader.GetBytes(ordinal, dataIndex, buffer, bufferIndex, length);
        }

        public void Close() { _reader.Close(); }
    }

    /// <summary>What the provider raises when the server reports an error.</summary>
    public sealed class OleDbException : DbException
    {
        private OleDbException(SqlException e) : base(e.Message, e) { }

        internal static T Wrap<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqlException e)
            {
                throw new OleDbException(e);
            }
        }
    }
}

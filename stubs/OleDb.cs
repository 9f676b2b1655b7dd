// Stand-in for the Microsoft Jet OLE DB provider (System.Data.OleDb), which Mono does
// not implement and which does not exist off Windows. It is compiled into klconvert.exe,
// where it takes the place of System.Data's OleDb classes, and hands every call on to
// SQLite through Mono.Data.Sqlite. Only the members that klconvert calls are here.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		internal SqliteConnection con;

		public OleDbConnection(string connect_string)
		{
			DbConnectionStringBuilder jet = new DbConnectionStringBuilder();
			jet.ConnectionString = connect_string;
			object file;
			jet.TryGetValue("Data Source", out file);
			SqliteConnectionStringBuilder s = new SqliteConnectionStringBuilder();
			s.DataSource = (string)file;
			// As with Jet, a database that does not exist is not created.
			s.FailIfMissing = true;
			con = new SqliteConnection(s.ToString());
		}

		public void Open() { con.Open(); }

		public void Close() { con.Close(); }

		public OleDbTransaction BeginTransaction()
		{
			return new OleDbTransaction(con.BeginTransaction());
		}
	}

	public class OleDbTransaction
	{
		internal SqliteTransaction tx;

		internal OleDbTransaction(SqliteTransaction t) { tx = t; }

		public void Commit() { tx.Commit(); }
	}

	public class OleDbCommand
	{
		SqliteCommand cmd;
		OleDbConnection connection;
		OleDbTransaction transaction;
		OleDbParameterCollection parameters;

		public OleDbCommand(string qry, OleDbConnection con)
		{
			connection = con;
			// Jet's @@IDENTITY is the last autonumber inserted on this connection.
			cmd = new SqliteCommand(qry.Replace("@@IDENTITY", "last_insert_rowid()"), con.con);
			parameters = new OleDbParameterCollection(cmd.Parameters);
		}

		public OleDbParameterCollection Parameters { get { return parameters; } }

		public OleDbConnection Connection { get { return connection; } }

		public OleDbTransaction Transaction
		{
			get { return transaction; }
			set { transaction = value; cmd.Transaction = value.tx; }
		}

		public int ExecuteNonQuery() { return cmd.ExecuteNonQuery(); }

		public OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(cmd.ExecuteReader());
		}
	}

	public class OleDbParameterCollection
	{
		SqliteParameterCollection list;

		internal OleDbParameterCollection(SqliteParameterCollection l) { list = l; }

		public SqliteParameter Add(string name, OleDbType type, int size)
		{
			return Add(name, type);
		}

		// Jet binds the ? markers by position, so the parameters go in
		// unnamed, in the order they are added.
		public SqliteParameter Add(string name, OleDbType type)
		{
			SqliteParameter p = new SqliteParameter();
			list.Add(p);
			return p;
		}

		public void Clear() { list.Clear(); }
	}

	public class OleDbDataReader
	{
		SqliteDataReader r;

		internal OleDbDataReader(SqliteDataReader reader) { r = reader; }

		public bool Read() { return r.Read(); }

		public void Close() { r.Close(); }

		public bool IsClosed { get { return r.IsClosed; } }

		public bool IsDBNull(int i) { return r.IsDBNull(i); }

		public string GetString(int i) { return r.GetString(i); }

		public int GetInt32(int i) { return r.GetInt32(i); }

		public DateTime GetDateTime(int i) { return r.GetDateTime(i); }

		public double GetDouble(int i) { return r.GetDouble(i); }
	}
}

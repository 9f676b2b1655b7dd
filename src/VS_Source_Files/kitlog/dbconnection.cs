using System;
using System.Data;
using System.Data.OleDb;

namespace kitlogpro
{
	public class dbconnection
	{
		/// <summary>
		/// All fields are static, so every dbconnection instance shares one connection, one current
		/// command and one connected flag.
		/// </summary>
		static string database_file;
		static string connect_string = "Provider=Microsoft.Jet.OLEDB.4.0;";
		static OleDbConnection con = null;
		static OleDbCommand cmd = null;
		static bool connected = false;

		public dbconnection() {}
		public dbconnection(string db_file)
		{
			database_file = db_file;
			connect_string += "Data Source="+db_file+";";			
		}

		public string getDBFile()
		{
			return database_file;
		}

		public OleDbConnection get_connection() { return con; }

		public OleDbCommand get_command() { return cmd;}

		/// <summary>
		/// Opens the shared connection only once. While connected is set, later calls return true
		/// without reopening. Open failures propagate to the caller.
		/// </summary>
		public bool connect()
		{
			if(!connected)
			{
				con = new OleDbConnection(connect_string);

				try
				{
					con.Open();
					connected = true;
				} catch (Exception e)
				{
					throw e;
				}
			}
			return true;
		}

		/// <summary>
		/// Replaces the shared command and drops any parameters added to the previous one. A
		/// statement and its add_param calls must not be interleaved with another query.
		/// </summary>
		public bool set_non_qry(string qry)
		{
			cmd = new OleDbCommand(qry, con);

			return true;
		}

		/// <summary>
		/// OleDb binds parameters by position against the ? markers, not by name. The add_param
		/// calls must follow the marker order in the query.
		/// </summary>
		public bool add_param(string fld_name, OleDbType fld_type, int size, object fld_value)
		{
			cmd.Parameters.Add(fld_name, fld_type, size).Value = fld_value;
			return true;
		}

		public bool add_param(string fld_name, OleDbType fld_type, object fld_value)
		{
			cmd.Parameters.Add(fld_name, fld_type).Value = fld_value;
			return true;
		}

		/// <summary>
		/// Parameters are cleared on both success and failure so the command can be reused. On
		/// failure the shared connection is also closed before rethrowing.
		/// </summary>
		public bool execute_non_qry()
		{
			try
			{
				cmd.ExecuteNonQuery();
				cmd.Parameters.Clear();
			}
			catch(Exception e)
			{
				con.Close();
				cmd.Parameters.Clear();
				throw e;
			}
			return true;
		}

		/// <summary>
		/// Runs the current command in its own transaction and commits it before returning.
		/// </summary>
		public bool execute_transaction()
		{
			try
			{
				cmd.Transaction = con.BeginTransaction();
				cmd.ExecuteNonQuery();
				cmd.Parameters.Clear();
				cmd.Transaction.Commit();
			}
			catch(Exception e)
			{
				con.Close();
				throw e;
			}

			return true;
		}

		/// <summary>
		/// The caller must close the returned reader. The callers shown close each reader before
		/// issuing their next statement.
		/// </summary>
		public OleDbDataReader execute_reader()
		{
			try
			{
				return cmd.ExecuteReader();
			}
			catch(Exception e)
			{
				con.Close();
				cmd.Parameters.Clear();
				throw e;
			}
		}

		public bool close_db()
		{
			cmd.Connection.Close();
			connected = false;
			return true;
		}

		/*** Useful wrappers for the datareaders ***/

		/// <summary>
		/// Wrapper method that handles null returns from access
		/// It should be clear that for any fields that
		/// could return NULL values this method should
		/// be used.  I.e. MDB defaults to a NULL value for
		/// strings and int fields.
		/// </summary>
		public string setReaderString(ref OleDbDataReader r, int index)
		{
			// NULL becomes an empty string; other values are trimmed.
			string tmp = "";
			if(r.IsDBNull(index) == false) {
				tmp= r.GetString(index).Trim();
			}
			return tmp;
		}


		/// <summary>
		/// Returns the specified db field as a valid integer by handling null
		/// values and returning 0 in their place.
		/// </summary>
		/// <param name="r">The current data reader is passed since this method
		/// is more of a wrapper.</param>
		/// <param name="index">The indexed field in the data reader that
		/// should be set.
		/// </param>
		/// <returns>
		/// Returns the returned data reader value unless its null, the in which
		/// case a value of 0 is returned.  Its important to realize that this method
		/// can be nested inside any other method that expects an int function
		/// return type without problems.
		/// 
		/// All other wrapper methods for the OleDbDataReader work exactly the same
		/// way.
		/// </returns>
		public int setReaderInt(ref OleDbDataReader r, int index)
		{
			int tmp = 0;
			if(r.IsDBNull(index) == false) {
				tmp = r.GetInt32(index);
			}
			return tmp;
		}

		/// <summary>
		/// A NULL date yields the current time, not a fixed value.
		/// </summary>
		public DateTime setReaderDate(ref OleDbDataReader r, int index)
		{	 
			// Return now for default behavior
			DateTime tmp = System.DateTime.Now;
			if(r.IsDBNull(index) == false) {
				tmp = r.GetDateTime(index);
			}
			return tmp;
		}
		
		/// <summary>
		/// Wrapper method that handles NULL returns from MDB and
		/// returns 0 in its place.
		/// </summary>
		public double setReaderDouble(ref OleDbDataReader r, int index)
		{
			double tmp = 0.0;
			if(r.IsDBNull(index) == false) {
				tmp = r.GetDouble(index);
			}
			return tmp;
		}
	}
}

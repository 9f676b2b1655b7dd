using System;
using System.Collections.Specialized;
using System.Data.OleDb;

namespace klconvert
{
	public class ConverterUtilities
	{
		public ConverterUtilities()
		{
		}

		/// <summary>
		/// Create the hash table required by every importer.
		/// </summary>
		/// <param name="key_list"></param>
		/// <param name="val_list"></param>
		/// <returns>Hash table</returns>
		public static NameValueCollection setRow(ref string[] key_list, ref string[] val_list)
		{
			// Keys are lower-cased and trimmed so lookups use names like "n_number"; values are
			// trimmed too. val_list must be at least as long as key_list.
			NameValueCollection tmp = new NameValueCollection();
			for(int i=0; i<key_list.Length; i++)
			{
				string key = key_list[i].ToLower();
				key = key.Trim();
				tmp.Add(key, val_list[i].Trim());
			}

			return tmp;
		}

		/// <summary>
		/// Retrieves the last row id from the JET engine.
		/// This function works on the assumption that
		/// the last query was an INSERT.
		/// </summary>
		/// <returns>
		/// Returns a valid RowID or -1 on any error.
		/// </returns>
		public static int getInsertId(ref kitlogpro.dbconnection db)
		{
			// Must run right after the INSERT on the same connection, since @@IDENTITY reports
			// that connection's last generated id. A NULL result becomes 0.
			int row_id = -1;

			string qry = "SELECT @@IDENTITY AS rowid";
			db.set_non_qry(qry);

			OleDbDataReader r = null;

			try
			{
				r = db.execute_reader();
				if(r.Read()) {
					row_id = db.setReaderInt(ref r, 0);
				}
				r.Close();
			}
			catch(Exception)
			{
				if(r != null && r.IsClosed==false) { r.Close(); }
				return -1;
			}
			return row_id;
		}

		/// <summary>
		/// Unparseable text becomes 0. Parsing follows the current culture.
		/// </summary>
		public static double strToDouble(string str)
		{
			try
			{
				return Convert.ToDouble(str);
			}
			catch(Exception)
			{
				return 0;
			}
		}
	}
}

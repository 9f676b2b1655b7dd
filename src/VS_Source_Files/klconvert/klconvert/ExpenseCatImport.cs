using System;
using System.Data.OleDb;
using System.IO;

namespace klconvert
{
	/// <summary>
	/// Handles import of Expense_.TXT
	/// </summary>
	public class ExpenseCatImport
	{
		kitlogpro.dbconnection con;
		KitLogLogging.TraceLog logger = new KitLogLogging.TraceLog();
		public const string ImportFile = "Expense_.TXT";

		public ExpenseCatImport(ref kitlogpro.dbconnection db)
		{
			con = db;
		}

		/// <summary>
		/// Reads one category name per line after a header line. The first failed insert stops the
		/// import and makes the conversion exit with 1.
		/// </summary>
		public bool import()
		{
			logger.writeMsg("Starting expense category import");

			try
			{
				TextReader fh = new StreamReader(Converter.OldKlPath+ExpenseCatImport.ImportFile);
				string str = fh.ReadLine();
				// Skip first useless line
				str = fh.ReadLine();
				
				// Read Line Loop
				while(str != null)
				{
					// Lines are trimmed, so a blank line is stored as an empty name unless one
					// already exists.
					bool result = storeRow(str.Trim());
					if(result == false) {
						return false;
					}
					str = fh.ReadLine();
				} // While reading input
				logger.writeMsg("End expense category import");
				return true;
			}
			catch(System.Exception e)
			{
				logger.writeMsg("Exception in ExpenseCatImport.import: "+e.Message);
				throw e;
			}
		}

		private bool storeRow(string exp_cat)
		{
			// First make sure that the record does not exist:
			string qry = "SELECT COUNT(*) AS n FROM expense_categories "+
				"WHERE expense_category_name = ?";

			// Names already present are skipped, so rerunning the conversion adds no duplicate
			// categories.
			con.set_non_qry(qry);
			con.add_param("@expense_category_name", OleDbType.VarChar, 50, exp_cat);
			OleDbDataReader r1 = con.execute_reader();
			if(r1.Read())
			{
				int cnt = con.setReaderInt(ref r1, 0);
				if(cnt>0)
				{
					r1.Close();
					return true;
				}
			}
			// This covers both a failed Read and a zero count.
			if(r1.IsClosed==false) { r1.Close(); }

			qry = "INSERT INTO expense_categories (expense_category_name) VALUES (?)";
			con.set_non_qry(qry);
			con.add_param("@expense_category_name", OleDbType.VarChar, 50, exp_cat);
			try
			{
				con.execute_non_qry();
				return true;
			}
			catch(Exception e)
			{
				logger.writeMsg("Exception in ExpenseCatImport.storeRow: "+e.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns the expense_category_id for the specified name.
		/// </summary>
		/// <param name="c">
		/// Database connection object.
		/// </param>
		/// <param name="expense_name">
		/// Expense category name as entered in the export.
		/// </param>
		/// <returns>expense_category_id or -1 on failure</returns>
		public static int getExpenseCategoryId(ref kitlogpro.dbconnection c,
			string expense_name)
		{
			// No match, or any id of 0 or less, comes back as -1. Reader errors propagate.
			string qry = "SELECT expense_category_id FROM expense_categories "+
				"WHERE expense_category_name = ?";
			c.set_non_qry(qry);

			c.add_param("@expense_category_name", OleDbType.VarChar, 50, expense_name);
			OleDbDataReader expense_r = null;
			int cat_id = -1;
			expense_r = c.execute_reader();
			if(expense_r.Read())
			{
				cat_id = c.setReaderInt(ref expense_r, 0);
			}
			expense_r.Close();

			if(cat_id>0) {
				return cat_id;
			}
			
			//If we got here then the expense isn't found.
			return -1;
		}
	}
}

/*
 * Imports Expenses.TXT, a tab-separated file whose first line names the columns, into the expenses
 * table, adding one matching expense_line_item row per expense. Each data row becomes a name/value
 * map keyed by lower-cased header names. It is then linked to its kit through Converter.iProjects,
 * and to vendor and category ids looked up in the database.
 */
using System;
using System.Collections.Specialized;
using System.Data.OleDb;
using System.IO;

namespace klconvert
{
	public class ExpenseImport
	{
		public const string ImportFile = "Expenses.TXT";
		public static int emptyCategoryId = 0;
		kitlogpro.dbconnection con;
		KitLogLogging.TraceLog logger = new KitLogLogging.TraceLog();

		public ExpenseImport(ref kitlogpro.dbconnection db)
		{
			con = db;

			// Finds the id of the category named "None", which is used for rows with a blank
			// category; emptyCategoryId stays 0 if no such row exists, and being static it is set
			// by the last importer constructed.
			string qry = "SELECT expense_category_id FROM expense_categories "+
				"WHERE expense_category_name = ?";
			con.set_non_qry(qry);
			con.add_param("@expense_category_name", OleDbType.VarChar, 50, "None");
			OleDbDataReader r1 = con.execute_reader();
			if(r1.Read()) {
				emptyCategoryId = con.setReaderInt(ref r1, 0);
			}
			if(r1.IsClosed==false) { r1.Close(); }
		}

		public bool import()
		{
			int col_count = 0;

			try
			{
				TextReader fh = new StreamReader(Converter.OldKlPath + ImportFile);
				string str = fh.ReadLine();
				string[] key;
				// A header of ten characters or fewer is treated as an empty file and reported as
				// failure. A file with no lines makes ReadLine return null, so the Length call
				// throws and the catch also returns false.
				if(str.Length > 10)
				{
					key = str.Split(Converter.tab_char);
				}
				else
				{
					// Nothing to import, file likely empty
					return false;
				}
				col_count = key.Length;
				
				while(str != null)
				{
					str = fh.ReadLine();
					if(str != null)
					{
						string [] val = str.Split(Converter.tab_char);
						// Rows whose column count differs from the header are skipped without a
						// log entry.
						if(val.Length == col_count)
						{
							// A row that fails to store is logged inside storeRow and the loop
							// carries on.
							NameValueCollection row = ConverterUtilities.setRow(ref key, ref val);
							storeRow(ref row);
						}
					}
				} // While reading input
				return true;
			}
			catch(System.Exception e)
			{
				logger.writeMsg("Exception thrown in ExpenseImport.import: "+e.Message);
				return false;
			}
		}

		private bool storeRow(ref NameValueCollection row)
		{
			int kit_id;
			try
			{
				// When findRowID throws for an unknown n_number, the catch drops this row.
				kit_id = Converter.iProjects.findRowID(row["n_number"]);
			}
			catch(System.Exception)
			{
				logger.writeMsg("Couldnt find kit number for worklog with n_number: "+row["n_number"]);
				// We really should fatal, but it may screw up
				// legitimate worklogs ,so ignore for now.
				return false;
			}

			int vendor = VendorsImport.getVendorIdByName(ref con, row["vendor"]);
			int category = 0;
			// expense_catagory keeps the header's own spelling, since keys must match the
			// lower-cased header text exactly.
			if(row["expense_catagory"] == String.Empty) {
				category = emptyCategoryId;
			}
			else {
				category = ExpenseCatImport.getExpenseCategoryId(ref con,
					row["expense_catagory"]);
			}
			string qry = "INSERT INTO expenses "+
				"(expense_date, vendor_id, expense_category_id, "+
				"expense_description,  expense_total_cost, "+
				"expense_total_tax, expense_notes, plane_number_id) "+
				" VALUES (?,?,?,?,?,?,?,?)";
			
			// Parameters bind by position to the ? marks, so the add_param calls must follow the
			// column order of the INSERT.
			con.set_non_qry(qry);
			DateTime dt;
			if(DateTime.TryParse(row["expense_date"], out dt)) {
				con.add_param("@expense_date", OleDbType.DBTimeStamp, dt);
			}
			else {
				con.add_param("@expense_date", OleDbType.DBTimeStamp, System.DBNull.Value);
			}
			// A vendor id of zero or less means no vendor was found, and it is stored as NULL.
			if(vendor<=0) {
				con.add_param("@vendor_id", OleDbType.Integer, System.DBNull.Value);
			}
			else {
				con.add_param("@vendor_id", OleDbType.Integer, vendor);
			}
			con.add_param("@expense_category_id", OleDbType.Integer, category);
			con.add_param("@expense_description", OleDbType.VarChar, 30, row["expense_description"]);
			// strToDouble turns unparsable text into 0, so "12.50" gives 12.5 but an empty cost
			// gives 0.
			double cost = ConverterUtilities.strToDouble(row["expense_cost"]);
			con.add_param("@expense_total_cost", OleDbType.Double, cost);
			double tax = ConverterUtilities.strToDouble(row["expensetax"]);
			con.add_param("@expense_total_tax", OleDbType.Double, tax);
			// length 2048 taken from database schema
			con.add_param("@expense_notes", OleDbType.VarChar, 2048, row["expense_notes"]);
			con.add_param("@plane_number_id", OleDbType.Integer, kit_id);

			// for a little more accuracy the numbers are
			// charted again.  Since the invoices are entered
			// as lineitems and we support multiple taxes per
			// expense the taxes need to be recharted so that
			// there is no balancing problem in the UI for
			// each expense.
			int insert_id;
			try
			{
				con.execute_non_qry();
				// @@IDENTITY is read right after the insert on the same connection, before the
				// line item insert changes it.
				insert_id = ConverterUtilities.getInsertId(ref con);
				storeLineItem(insert_id, ref row);
			}
			catch(System.Exception e)
			{
				logger.writeMsg("Exeption thrown in ExpenseImport.storeRow: "+e.Message);
				return false;
			}
			return true;
		}

		private bool storeLineItem(int expense_id, ref NameValueCollection row)
		{
			string qry = "INSERT INTO expense_line_item "+
				"(expense_id, item_name,item_quantity,item_cost, item_tax) "+
				"VALUES (?,?,?,?,?)";
			con.set_non_qry(qry);
			con.add_param("@expense_id", OleDbType.Integer, expense_id);
			con.add_param("@item_name", OleDbType.VarChar, 30, row["expense_description"]);
			double count = ConverterUtilities.strToDouble(row["quantity"]);
			con.add_param("@item_quantity", OleDbType.Double, count);
			double cost = ConverterUtilities.strToDouble(row["expense_cost"]);
			con.add_param("@item_cost", OleDbType.Double, cost);
			double tax = ConverterUtilities.strToDouble(row["expensetax"]);
			con.add_param("@item_tax", OleDbType.Double, tax);
			con.execute_non_qry();
			return true;
		}
	}
}

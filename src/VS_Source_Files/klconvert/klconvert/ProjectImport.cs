using System;
using System.Data.OleDb;
using System.IO;
using System.Collections;
using System.Collections.Specialized;


namespace klconvert
{	
	public class ProjectImport
	{
		kitlogpro.dbconnection con;
		/// <summary>
		/// Parsed rows plus their ROW_ID, kept so findRowID can look them up by n_number during
		/// later imports.
		/// </summary>
		ArrayList projectRows;
		KitLogLogging.TraceLog logger = new KitLogLogging.TraceLog();
		public const string ImportFile = "Project.TXT";

		public ProjectImport(ref kitlogpro.dbconnection db)
		{
			con = db;
			projectRows = new ArrayList();
		}

		public bool import()
		{
			int col_count = 0;

			try
			{
				logger.writeMsg("project input: "+Converter.OldKlPath+ImportFile);
				TextReader fh = new StreamReader(Converter.OldKlPath+ImportFile);
				string str = fh.ReadLine();
				string[] key;
				// A header of 10 characters or fewer counts as an empty file and returns false.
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
						if(val.Length == col_count)
						{
							NameValueCollection row = ConverterUtilities.setRow(ref key, ref val);
							// The identity is read straight after the insert, before any other
							// statement replaces the shared command.
							storeRow(ref row);
							int rowid = ConverterUtilities.getInsertId(ref con);
							row.Add("ROW_ID", rowid.ToString());
							projectRows.Add(row);
						}
					}
				} // While reading input
				return true;
			}
			catch(System.Exception e)
			{
				logger.writeMsg("Exception in ProjectImport.import: "+e.Message);
				return false;
			}
		}

		private bool storeRow(ref NameValueCollection row)
		{
			string qry = "INSERT INTO projects (country, "+
				"owner_name, owner_address, owner_city, owner_state, owner_zip,"+
				"kit_manufacturer, kit_model, kit_serial_number, engine_type, "+
				"engine_model, horse_power, engine_serial_number, prop_manufacturer, "+
				"prop_model_number, prop_serial_number, prop_type, kit_reg_num)"+
				"VALUES "+
				"(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
			// Parameters bind by position and must match the column order in the INSERT.
			con.set_non_qry(qry);
			con.add_param("@country", OleDbType.VarChar, 50, row["country"]);
			con.add_param("@owner_name", OleDbType.VarChar, 50, row["owners_name"]);
			con.add_param("@owner_address", OleDbType.VarChar, 50, row["owners_address"]);
			con.add_param("@owner_city", OleDbType.VarChar, 50, row["owners_city"]);
			con.add_param("@owner_state", OleDbType.VarChar, 50, row["owners_state"]);
			con.add_param("@owner_zip", OleDbType.VarChar, 50, row["owners_zip"]);
			con.add_param("@kit_manufacturer", OleDbType.VarChar, 50, row["manufacture"]);
			con.add_param("@kit_model", OleDbType.VarChar, 50, row["model"]);
			con.add_param("@kit_serial_number", OleDbType.VarChar, 50, row["n_number"]);
			con.add_param("@engine_type", OleDbType.VarChar, 50, row["engine"]);
			con.add_param("@enging_model", OleDbType.VarChar, 50, row["engine_model"]);
			con.add_param("@horse_power", OleDbType.VarChar, 50, row["horse_power"]);
			con.add_param("@engine_serial_number", OleDbType.VarChar, row["engine_serial_number"]);
			con.add_param("@prop_manufacturer", OleDbType.VarChar, 50, row["prop_manufacture"]);
			con.add_param("@prop_model_number", OleDbType.VarChar, 50, row["prop_model_number"]);
			con.add_param("@prop_serial_number", OleDbType.VarChar, 50, row["prop_serial_number"]);
			// Only the exact text "Fixed Pitch" maps to "Fixed".
			switch(row["prop_type"])
			{
				case "Fixed Pitch":
					con.add_param("@prop_type", OleDbType.VarChar, 50, "Fixed");
					break;
				default:
					// Everything that isn't fixed according to the 2.0 interface
					// is Constant Pitch.
					con.add_param("@prop_type", OleDbType.VarChar, 50, "Constant Pitch");
					break;
			}
			// kit_reg_num falls back to n_number when serial_number is empty.
			if(row["serial_number"] == String.Empty)
			{
				con.add_param("@kit_reg_num", OleDbType.VarChar, 50, row["n_number"]);
			}
			else
			{
				con.add_param("@kit_reg_num", OleDbType.VarChar, 50, row["serial_number"]);
			}

			try
			{
				con.execute_transaction();
				logger.writeMsg("Stored row with serial"+row["serial_number"] +
					" n_number: "+row["n_number"]);
				return true;
			}
			catch(Exception e)
			{
				logger.writeMsg("Exception in ProjectImport.storeRow: "+e.Message);
				return false;
			}
		}

		/// <summary>
		/// This method returns a project row id associated with a registration number.
		/// </summary>
		/// <param name="serial_number">The kit serial number (also called N_number)</param>
		/// <returns>A integer representing the aircraft fleet id, or -1 on Failure.</returns>
		public int findRowID(string serial_number)
		{
			int rowid = -1;
			// Linear scan; with duplicate n_numbers the last matching row wins.
			for(int i=0; i<projectRows.Count; i++)
			{
				NameValueCollection nvc = (NameValueCollection)projectRows[i];
				if(nvc["n_number"].ToString()==serial_number)
				{
					rowid = Convert.ToInt32(nvc["ROW_ID"].ToString());
				}
			}
			
			// Thrown when no row matches, or when the stored ROW_ID is -1 from a failed id lookup.
			// ExpenseImport treats it as a missing kit and skips the row.
			if(rowid<0)
			{
				throw new Exception("Cant find project with serial number - "+serial_number);
			}
			return rowid;
		}
	}
}

/*
 * Imports vendor phone records from a tab-separated text file in the old data folder into
 * vendor_phones. import reads the header for column names and turns each matching line into a
 * name/value row. It resolves the vendor number to an id through the VendorsImport passed to the
 * constructor, maps the phone description to a one-letter code and inserts the row. Rows whose
 * vendor id lookup gives zero or less are skipped.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Collections.Specialized;
using System.Data.OleDb;
using KitLogLogging;

using kitlogpro;

namespace klconvert
{       
	public class VendorPhones	{
		public const string ImportFile = "Vendorph.TXT";
		private dbconnection            con;
		private TraceLog logger = new TraceLog();
		private ArrayList vendorIdList = null;
		private VendorsImport vi;

		public VendorPhones(ref dbconnection db, ref VendorsImport v)	{
			con = db;
			vendorIdList = v.getVendorIdList();
			vi = v;
		}

		public bool import() {
			int fcount=0;
			try {
				// A missing file counts as success, since there is nothing to import.
				if (!System.IO.File.Exists(Converter.OldKlPath+ImportFile)) {return true;}
				System.IO.TextReader tr = new StreamReader(Converter.OldKlPath+ImportFile);
				string line = tr.ReadLine();
				string[] cols;
				// The first line is the header; a header of 10 characters or fewer is rejected and
				// import returns false.
				if (line.Length >10) {cols = line.Split(Converter.tab_char);} 
				else {return false;}
				
				fcount = cols.Length;
				string[] databits;
				NameValueCollection row;
				int vendor_id;
				bool success;
				while (line !=null) {
					line = tr.ReadLine();
					if (line != null) {
						databits = line.Split(Converter.tab_char);
						// Lines whose field count differs from the header are skipped without a
						// log entry.
						if (databits.Length == fcount) {
							row = ConverterUtilities.setRow(ref cols,ref databits);
							vendor_id = vi.getVendorId(row["vendornumber"]);
							if (vendor_id > 0) {
								row["vendor_id"] = vendor_id.ToString();
								row["phone_type"]=phoneTypeConvert(row["phonedescription"]);

								success = storeRow(ref row);
								if (!success) {
									logger.writeMsg("Unable to store vendor phone for " + row["vendornumber"] + ":" + row["vendorname"]);
								}
							}
						}
					}
				}
				return true;
			}
			catch (System.Exception ee) {
                logger.writeMsg("Exception thrown in VendorPhones.import: " + ee.Message);
				return false;
			}
		}

		private bool storeRow(ref NameValueCollection row) {
			// Parameters are bound in the order of the ? placeholders, because OleDb matches them
			// by position, not by name.
			string q = "INSERT INTO  vendor_phones (vendor_id, vendor_contact_email, phone_description, " + 
				" phone_number, phone_extension, vendor_contact_name) VALUES (?,?,?,?,?,?)";
			con.set_non_qry(q);
			int vendor_id = Convert.ToInt32(row["vendor_id"]);
			con.add_param("@vendor_id",OleDbType.Integer,50,vendor_id);
			con.add_param("@vendor_contact_email",OleDbType.VarChar,128,row["vendorcontactemail"]);
			// phone_type holds the single-letter code from phoneTypeConvert, so a size of 1 is
			// enough.
			con.add_param("@phone_description",OleDbType.VarChar,1,row["phone_type"]);
			con.add_param("@phone_number",OleDbType.VarChar,50,row["phonenumber"]);
			con.add_param("@phone_extension",OleDbType.VarChar,8,row["extension"]);
			con.add_param("@vendor_contact_name",OleDbType.VarChar,50,row["vendorcontact"]);
			try {
				con.execute_non_qry();
			}
			catch (System.Exception ee) {
                logger.writeMsg("Exception thrown in VendorsPhones.storeRow: " + ee.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Maps the old description to V, C, P, F or O; any other text, including an empty one,
		/// also becomes O.
		/// </summary>
		private string phoneTypeConvert(string old_type) {
			string temp_type = "";
			switch(old_type) {
				case "Voice":
					temp_type = "V";
					break;
				case "Cell":
					temp_type = "C";
					break;
				case "Pager":
					temp_type = "P";
					break;
				case "Fax":
					temp_type = "F";
					break;
				case "Other":
					temp_type = "O"; 
					break;
				default:
					temp_type = "O";
					break;
			}
			return temp_type;
		}
	}
}

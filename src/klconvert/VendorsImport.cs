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
	/// <summary>
	/// Inserts vendors and keeps every parsed row in memory, tagged with its new vendor_id, so
	/// VendorPhones can look vendors up by vendor number.
	/// </summary>
	public class VendorsImport	{
		public const string ImportFile = "Vendors.TXT";
		private dbconnection            con;
		private ArrayList               vendorList;	
		private TraceLog logger = new TraceLog();

		public VendorsImport(ref dbconnection db)	{
			con = db;
			vendorList = new ArrayList();
		}

		public bool import() {
			int fcount=0;
			try {
				if (!System.IO.File.Exists(Converter.OldKlPath+ImportFile)) {return true;}
				System.IO.TextReader tr = new StreamReader(Converter.OldKlPath+ImportFile);
				string line = tr.ReadLine();
				string[] cols;
				if (line.Length >10) {cols = line.Split(Converter.tab_char);} 
				else {return false;}

				fcount = cols.Length;
				string[] databits;
				NameValueCollection row;
				int vendorId;
				while (line !=null) {
					line = tr.ReadLine();
					if (line != null) {
						databits = line.Split(Converter.tab_char);
						if (databits.Length == fcount) {
							row = ConverterUtilities.setRow(ref cols,ref databits);
							vendorId= storeRow(ref row);
							// storeRow returns -1 on failure and the row is still added to the
							// list. Lookups for that vendor then give -1.
							row["vendor_id"] = vendorId.ToString();
							vendorList.Add(row);
						}
					}
				}
				return true;
			}
			catch (System.Exception ee) {
                logger.writeMsg("Exception thrown in VendorsImport.import: " + ee.Message);
				return false;
			}
		}

		public ArrayList getVendorIdList() {
			return vendorList;
		}

		public int countVendorIdList() {
			return vendorList.Count;
		}

		/// <summary>
		/// Linear scan where the first match wins, so a duplicate vendor number always resolves to
		/// the earliest row. Returns -1 when nothing matches.
		/// </summary>
		public int getVendorId(string vendor_number) {

			for (int i=0;i<vendorList.Count;i++) {
				NameValueCollection nvc = (NameValueCollection)vendorList[i];
				if (nvc["vendornumber"] == vendor_number) {
				    return Convert.ToInt32(nvc["vendor_id"]);
				}
			}
			return -1;

		}

		/// <summary>
		/// Returns -1 when no row matches or the stored id is zero or negative. The reader is
		/// closed before returning.
		/// </summary>
		public static int getVendorIdByName(ref dbconnection c, string vendor_name) {
			string q = "SELECT vendor_id FROM vendors WHERE vendor_name = ?";
			c.set_non_qry(q);
			c.add_param("@vendor_name",OleDbType.VarChar,50,vendor_name);
			OleDbDataReader dr = null;
			int return_value = -1;
			dr = c.execute_reader();
			if(dr.Read()) {
				return_value = c.setReaderInt(ref dr,0);
			}
			if (!dr.IsClosed) {dr.Close();}
			if (return_value > 0) {
				return return_value;
			}
			return -1;
		}

		private int storeRow(ref NameValueCollection row) {
			int plane_number_id;
			try {
				// An exception here means no project matches n_number, and the vendor is not
				// inserted.
				plane_number_id = Converter.iProjects.findRowID(row["n_number"]);
			}
			catch (System.Exception) {
                logger.writeMsg("Couldnt find kit number for vendor: " + row["vendorname"] + " with serial_number: " + row["serial_number"]);
				return -1;
			}
			string q = "INSERT INTO  vendors (vendor_name,vendor_addr1,vendor_addr2,vendor_city," +
				"  vendor_state, vendor_zip, vendor_url,plane_number_id) VALUES (?,?,?,?,?,?,?,?)";
			con.set_non_qry(q);
			con.add_param("@vendor_name",OleDbType.VarChar,50,row["vendorname"]);
			con.add_param("@vendor_addr1",OleDbType.VarChar,50,row["vendoraddress1"]);
			con.add_param("@vendor_addr2",OleDbType.VarChar,50,row["vendoraddress2"]);
			con.add_param("@vendor_city",OleDbType.VarChar,50,row["vendorcity"]);
			con.add_param("@vendor_state",OleDbType.VarChar,50,row["vendorstate"]);
			con.add_param("@vendor_zip",OleDbType.VarChar,20,row["vendorzip"]);
			con.add_param("@vendor_url",OleDbType.VarChar,255,row["vendorwebsite"]);
			con.add_param("@plane_number_id",OleDbType.Integer,plane_number_id);



			try {
				con.execute_non_qry();
				// The new id is read straight after the insert. It becomes the key that later
				// phone rows are stored against.
				return ConverterUtilities.getInsertId(ref con);
			}
			catch (System.Exception ee) {
                logger.writeMsg("Exception thrown in VendorsImport.storeRow: " + ee.Message);
				return -1;
			}

		}

	}
}

/*
 * Imports Vendorit.TXT, a tab-separated file with a header row, into vendor_items, linking each
 * item to a vendor imported by the VendorsImport passed in. The old vendor number in each row is
 * mapped through that importer to the new vendor id, and rows without a match are skipped.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Specialized;


namespace klconvert
{
	public class VendorItems
	{
		kitlogpro.dbconnection con;
		ArrayList vendorIdList=null;
		VendorsImport vi;
		KitLogLogging.TraceLog logger = new KitLogLogging.TraceLog();
		public const string ImportFile = "Vendorit.TXT";

		public VendorItems(ref kitlogpro.dbconnection db, ref VendorsImport v)
		{
			con = db;
			vendorIdList = v.getVendorIdList();
			vi = v;
		}
		
		public bool import()
		{
			int col_count = 0;

			try
			{
				if(System.IO.File.Exists(Converter.OldKlPath+ImportFile)==false) {
					// This isn't and "error", but its certainly not a success either.
					return true;
				}

				TextReader fh = new StreamReader(Converter.OldKlPath+ImportFile);
				string str = fh.ReadLine();
				string[] key;
				// As in the expense import, a header of ten characters or fewer returns false.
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
					// Lines of five characters or fewer, such as blank trailing lines, are
					// ignored.
					if(str != null && str.Length > 5)
					{
						string [] val = str.Split(Converter.tab_char);
						if(val.Length == col_count)
						{
							NameValueCollection row = ConverterUtilities.setRow(ref key, ref val);
							int vendorid = vi.getVendorId(row["vendornumber"]);
							if(vendorid>0)
							{
								// The new id is stored back into the row as text and read again by
								// storeRow.
								row["vendor_id"] = vendorid.ToString();
								bool result = storeRow(ref row);
								// A failed item is logged with its vendor and item numbers, and
								// the loop goes on.
								if(!result) {
									logger.writeMsg("Unable to store vendor item for "+
										row["vendornumber"]+":"+row["itemnumber"]);
								}
							}
						}
					}
				}
				return true;
			}
			catch(System.Exception e)
			{
				logger.writeMsg("Exception thrown in VendorItems.import: "+e.Message);
				return false;
			}
		}

		private bool storeRow(ref NameValueCollection row)
		{
			string qry = "INSERT INTO vendor_items (vendor_item_notes, item_number, item_description, "+
				" item_price, vendor_id) VALUES (?,?,?,?,?)";

			con.set_non_qry(qry);
			// Max string length is taken from the actual db schema
			con.add_param("@vendor_item_notes", OleDbType.VarChar, 256, row["notes"]);
			con.add_param("@item_number", OleDbType.VarChar, 50, row["itemnumber"]);
			con.add_param("@item_description" , OleDbType.VarChar, 50, row["item"]);
			double val = ConverterUtilities.strToDouble(row["itemprice"]);
			con.add_param("@item_price", OleDbType.Double, val);
			// vendor_id holds the text form of the positive id set in import, so it parses back to
			// the same number.
			int vendor_id = Convert.ToInt32(row["vendor_id"]);
			con.add_param("@vendor_id", OleDbType.Integer, vendor_id);
			try
			{
				con.execute_non_qry();
			}
			catch(Exception e)
			{
				logger.writeMsg("Exception thrown in VendorItems.storeRow: "+e.Message);
				return false;
			}
			return true;
		}
	}
}

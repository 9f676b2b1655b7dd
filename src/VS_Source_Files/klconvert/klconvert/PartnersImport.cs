/*
 * Imports Partners.TXT into the partners table, one partner name per line after the header line,
 * which is read and discarded.
 */
using System;
using System.IO;
using System.Data.OleDb;

namespace klconvert
{
	public class PartnersImport
	{
		kitlogpro.dbconnection con;
		KitLogLogging.TraceLog logger = new KitLogLogging.TraceLog();
		public const string ImportFile = "Partners.TXT";

		public PartnersImport(ref kitlogpro.dbconnection db)
		{
			con = db;
		}
		
		public bool import()
		{
			try
			{
				// A missing file counts as success so the conversion continues.
				if(System.IO.File.Exists(Converter.OldKlPath+ImportFile)==false) {
					// This isn't and "error", but its certainly not a success either.
					return true;
				}

				TextReader fh = new StreamReader(Converter.OldKlPath+ImportFile);
				string str = fh.ReadLine();
				str = fh.ReadLine();
				bool result;
				while(str != null)
				{
					// The whole trimmed line is the name and is not split on tabs; the first
					// failed insert stops the import and returns false.
					result = storeRow(str.Trim());
					if(result==false) {
						return false;
					}
					str = fh.ReadLine();
				}
				return true;
			}
			catch(Exception e)
			{
				logger.writeMsg("Exception in PartnersImport.import: "+e.Message);
				// The exception is rethrown after logging, so the catch in Converter.Main ends the
				// run.
				throw e;
			}
		}

		private bool storeRow(string pname)
		{
			string qry = "INSERT INTO partners (partner_name) "+
				"VALUES (?)";
			con.set_non_qry(qry);

			con.add_param("@partner_name", OleDbType.VarChar, 50, pname);
			try
			{
				con.execute_non_qry();
				return true;
			}
			catch(System.Exception e)
			{
				logger.writeMsg("Unable to write partner record: "+e.Message);
				return false;
			}
		}
	}
}

/*
 * Runs the whole conversion: it takes the old data folder from the command line, opens the target
 * database named in the registry, and runs the importers in a fixed order on one shared
 * connection. Projects go first because later importers look up kits through the static iProjects.
 * Vendors come before vendor phones, items and expenses, which all resolve vendor ids. Progress
 * goes to klconvert.log, and the process returns 0 on success or 1 when a step fails or throws.
 */
using System;

namespace klconvert
{
	public class Converter
	{
		public static char[] tab_char = {'\t'};
		public static char[] path_sep = {'\\'};
		public static string db_file = "";
		public static kitlogpro.dbconnection dbcon;
		public static klconvert.ProjectImport iProjects;
		public static KitLogLogging.TraceLog logger;
		public static string OldKlPath = "";

		[STAThread]
		static int Main(string[] args)
		{
			logger = new KitLogLogging.TraceLog("klconvert.log",
				KitLogLogging.TraceLog.LOG_FILE);

			// Arguments are joined with single spaces, so a folder path the shell split at its
			// spaces is rebuilt; for the arguments "C:\Old" and "Data" the path becomes "C:\Old
			// Data".
			foreach(string a in args)
			{
				OldKlPath += a + " ";
			}

			OldKlPath = OldKlPath.TrimEnd();

			logger.writeMsg("Starting conversion with path: "+OldKlPath);
			// A trailing separator is added because every importer builds its file path as
			// OldKlPath plus a bare file name.
			if(!OldKlPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) {
				OldKlPath += System.IO.Path.DirectorySeparatorChar;
			}

			// Without the project export file nothing is imported and the database is never
			// opened.
			if(System.IO.File.Exists(OldKlPath + ProjectImport.ImportFile)==false) {
				logger.writeMsg("The main project export file DNE at: " + OldKlPath + ProjectImport.ImportFile);
				logger.close();
				return 1;
			}

			try
			{
				bool result = false;
				klconvert.klregistry kr = new klconvert.klregistry();
				db_file = kr.getDbFile();
				logger.writeMsg("Working 2.0 datbase: "+db_file);

				dbcon = new kitlogpro.dbconnection(db_file);
				dbcon.connect();

				logger.writeMsg("Starting project import");
				iProjects = new ProjectImport(ref dbcon);
				iProjects.import();
				logger.writeMsg("Ending project import");

				logger.writeMsg("Starting expense category import:");
				klconvert.ExpenseCatImport eci = new ExpenseCatImport(ref dbcon);
				result = eci.import();
				if(!result) {
					logger.writeMsg("Expense category returned failed result");
					logger.close();
					return 1;
				}
				logger.writeMsg("Expense category complete.");

				logger.writeMsg("Starting partners import:");
				klconvert.PartnersImport pi = new PartnersImport(ref dbcon);
				result = pi.import();
				if(!result) {
					logger.writeMsg("Partners import returned failed result");
					logger.close();
					dbcon.close_db();
					return 1;
				}
				logger.writeMsg("Partners import completed.");

				logger.writeMsg("Starting vendors import:");
				klconvert.VendorsImport vi = new VendorsImport(ref dbcon);
				result = vi.import();
				if(result==false) {
					logger.writeMsg("VendorsImport.import return failed result");
					logger.close();
					dbcon.close_db();
					return 1;
				}
				logger.writeMsg("Vendors import completed.");

				// Phones and items are attached to vendors from this run's id list, so both steps
				// are skipped when no vendors were imported.
				if(vi.countVendorIdList() > 0)
				{
					logger.writeMsg("Starting vendors contact import:");
					klconvert.VendorPhones vp = new VendorPhones(ref dbcon, ref vi);
					result = vp.import();
					if(!result) {
						logger.writeMsg("VendorPhones.import returned a failed result.");
						logger.close();
						dbcon.close_db();
						return 1;
					}
					logger.writeMsg("Vendors contact import completed.");

					logger.writeMsg("Starting vendor items import:");
					klconvert.VendorItems vit = new VendorItems(ref dbcon, ref vi);
					result = vit.import();
					if(!result) {
						logger.writeMsg("VendorItems.import returned a failed result.");
						logger.close();
						dbcon.close_db();
						return 1;
					}
					logger.writeMsg("Vendor item import complete.");
				}
				else {
					logger.writeMsg("Skipping vendorPhones and VendorItems, vendorid count is 0");
				}

				logger.writeMsg("Starting expense import:");
				klconvert.ExpenseImport ei = new ExpenseImport(ref dbcon);
				result = ei.import();
				// An expense failure is only logged, and the conversion goes on to the work logs.
				if(!result) {
					logger.writeMsg("ExpenseImport.import returned a failed result.");
				}
				logger.writeMsg("Expense import complete.");

				logger.writeMsg("Starting worklog import:");
				klconvert.WorkLogImport wli = new WorkLogImport(ref dbcon);
				result = wli.import();
				if(!result) {
					logger.writeMsg("WorkLogImport.import returned a failed result.");
					logger.close();
					dbcon.close_db();
					return 1;
				}
				logger.writeMsg("Worklog import complete.");

				logger.close();
				
				// Done with conversion.
				return 0;
			}
			catch (Exception e)
			{
				// Any exception from a step, including the one rethrown by the partner import,
				// ends the run here with code 1.
				logger.writeMsg("Exception in Converter.Main: "+e.Message);
				logger.close();
				return 1;
			}
		}
	}
}

/*
 * Runs the converter end to end and checks what it wrote. The Conversion fixture makes a temporary
 * folder, draws the sample picture if it is missing, and builds a database there with a bash
 * script. It then runs klconvert.exe under mono on tests/export and keeps the exit code and
 * klconvert.log. xUnit builds one Conversion for the ConverterTests class and shares it with every
 * fact, so those facts only read its results and query the database through rows and blob. The
 * failure test uses fresh folders and the static convert instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Mono.Data.Sqlite;
using Xunit;

namespace klconvert.Tests
{
	/// <summary>
	/// Converts tests/export once, as a user does: a database set up by stubs/kitlogpro2.sh
	/// in a registry of its own, then klconvert.exe under mono in a new working folder.
	/// </summary>
	public class Conversion
	{
		/// <summary>
		/// findRoot takes the parent of this source file's compile-time folder, e.g.
		/// /src/tests/ConverterTests.cs gives /src; root is declared before export so it is set
		/// first, since export is built from it.
		/// </summary>
		public static string root = findRoot();
		public static string export = Path.Combine(root, "tests", "export");
		public string dir;
		public string db_file;
		public int exitCode;
		public string log;

		public Conversion()
		{
			// The sample export's picture is drawn here rather than kept in git.
			string picture = Path.Combine(export, "wing.jpg");
			// The picture is only drawn when absent, as a blank 1000x500 JPEG, the size the work
			// log test expects to see scaled down.
			if(!File.Exists(picture)) {
				using(Bitmap b = new Bitmap(1000, 500)) {
					b.Save(picture, ImageFormat.Jpeg);
				}
			}
			dir = newFolder();
			db_file = Path.Combine(dir, "kitlog.db");
			// run gives both this script and the converter the same MONO_REGISTRY_PATH,
			// dir/registry, so both processes use the registry kept in this folder.
			run(dir, "bash", Path.Combine(root, "stubs", "kitlogpro2.sh"), db_file);
			exitCode = convert(dir, export);
			// ReadAllText throws if the converter left no log in its working folder, and then
			// every test in the class fails.
			log = File.ReadAllText(Path.Combine(dir, "klconvert.log"));
		}

		public static string newFolder()
		{
			// The "N" format gives 32 hex digits with no hyphens, so each call gets a folder of
			// its own.
			string d = Path.Combine(Path.GetTempPath(), "klconvert-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			return d;
		}

		/// <summary>Runs klconvert.exe in dir, with the registry kept in dir/registry.</summary>
		public static int convert(string dir, string export_folder = null)
		{
			return run(dir, "mono", typeof(Converter).Assembly.Location, export_folder);
		}

		static int run(string dir, string file, string program, string arg)
		{
			// Program and argument are each quoted so paths with spaces stay one argument; a null
			// arg adds nothing, e.g. convert(dir) passes just "\"<path to klconvert.exe>\"".
			ProcessStartInfo psi = new ProcessStartInfo(file, "\"" + program + "\"" + (arg == null ? "" : " \"" + arg + "\""));
			psi.WorkingDirectory = dir;
			psi.UseShellExecute = false;
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
			using(Process p = Process.Start(psi)) {
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		/// <summary>Each row of the query, its columns joined by '|'.</summary>
		public List<string> rows(string qry)
		{
			List<string> result = new List<string>();
			using(SqliteConnection c = new SqliteConnection("Data Source=" + db_file)) {
				c.Open();
				SqliteDataReader r = new SqliteCommand(qry, c).ExecuteReader();
				while(r.Read()) {
					string[] cols = new string[r.FieldCount];
					for(int i = 0; i < cols.Length; i++) {
						// Invariant culture keeps decimals as 24.5 in any locale, and a NULL
						// column (DBNull) becomes an empty string, giving the "||" gaps in the
						// expected rows.
						cols[i] = Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture);
					}
					result.Add(String.Join("|", cols));
				}
				r.Close();
			}
			return result;
		}

		public byte[] blob(string qry)
		{
			using(SqliteConnection c = new SqliteConnection("Data Source=" + db_file)) {
				c.Open();
				// The cast gives null when no row matches and throws when the value is not a blob.
				return (byte[])new SqliteCommand(qry, c).ExecuteScalar();
			}
		}

		static string findRoot([CallerFilePath] string file = "")
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), ".."));
		}
	}

	public class ConverterTests : IClassFixture<Conversion>
	{
		Conversion c;

		public ConverterTests(Conversion conversion)
		{
			c = conversion;
		}

		[Fact]
		public void convertsTheWholeExportIntoTheRegisteredDatabase()
		{
			Assert.Equal(0, c.exitCode);
			Assert.Contains("Working 2.0 datbase: " + c.db_file, c.log);
			Assert.Contains("Worklog import complete.", c.log);
		}

		[Fact]
		public void projectsMapPropTypeAndFallBackToNNumber()
		{
			// Each expected string lists the selected columns in order, joined by '|'.
			Assert.Equal(new[] { "1|N123AB|Fixed|N123AB", "2|N456CD|Constant Pitch|LIV-042" },
				c.rows("SELECT plane_number_id, kit_serial_number, prop_type, kit_reg_num FROM projects ORDER BY plane_number_id"));
		}

		[Fact]
		public void expenseCategoriesAreNotRepeated()
		{
			Assert.Equal(new[] { "None", "Engine", "Airframe" },
				c.rows("SELECT expense_category_name FROM expense_categories ORDER BY expense_category_id"));
		}

		[Fact]
		public void partnersAreImported()
		{
			Assert.Equal(new[] { "Alice Smith", "Bob Jones" },
				c.rows("SELECT partner_name FROM partners ORDER BY partner_id"));
		}

		[Fact]
		public void vendorsWithoutProjectAreSkippedWithTheirPhonesAndItemsKeepAnEmptyPrice()
		{
			Assert.Equal(new[] { "Aircraft Spruce|N123AB" },
				c.rows("SELECT vendor_name, kit_serial_number FROM vendors JOIN projects ON vendors.plane_number_id = projects.plane_number_id"));
			Assert.Equal(new[] { "Aircraft Spruce|V|877-477-7823|12|Jim", "Aircraft Spruce|O|951-372-9555||Sue" },
				c.rows("SELECT vendor_name, phone_description, phone_number, phone_extension, vendor_contact_name " +
					"FROM vendor_phones JOIN vendors ON vendor_phones.vendor_id = vendors.vendor_id ORDER BY phone_number"));
			Assert.Equal(new[] { "Aircraft Spruce|05-00000|AN960 washer|0|loose", "Aircraft Spruce|05-01500|AN3-5A bolt|0.35|pack of 10" },
				c.rows("SELECT vendor_name, item_number, item_description, item_price, vendor_item_notes " +
					"FROM vendor_items JOIN vendors ON vendor_items.vendor_id = vendors.vendor_id ORDER BY item_number"));
		}

		[Fact]
		public void expensesLinkVendorAndCategoryWithALineItemAndKeepAnEmptyDate()
		{
			// vendor 1 is Aircraft Spruce; Unknown Supply is NULL
			Assert.Equal(new[] { "N123AB|1|Engine|Gasket|1|3|0|1", "N123AB|1|Engine|Oil filter|2|24.5|1.5|0", "N456CD||None|Rivets|100|12|0|0" },
				c.rows("SELECT kit_serial_number, e.vendor_id, expense_category_name, item_name, item_quantity, item_cost, item_tax, expense_date IS NULL " +
					"FROM expenses e JOIN projects p ON e.plane_number_id = p.plane_number_id " +
					"JOIN expense_categories c ON e.expense_category_id = c.expense_category_id " +
					"JOIN expense_line_item i ON e.expense_id = i.expense_id ORDER BY e.expense_id"));
		}

		[Fact]
		public void workLogsStoreTheirPictureResizedAndKeepAnEmptyDateAndHours()
		{
			Assert.Equal(new[] { "N123AB|Alice Smith|Engine|Baffles||1|1|0", "N123AB|Bob Jones|Airframe|Right wing spar|Yes|0|1|3" },
				c.rows("SELECT kit_serial_number, partner_name, expense_category_name, short_description, picture_status, " +
					"date_of_work IS NULL, photo_2 IS NULL, number_of_hours " +
					"FROM work_logs w JOIN projects p ON w.plane_number_id = p.plane_number_id " +
					"JOIN partners ON w.partner_id = partners.partner_id " +
					"JOIN expense_categories c ON w.expense_category_id = c.expense_category_id ORDER BY work_log_id"));
			// tests/export/wing.jpg is 1000x500
			using(Image photo = Image.FromStream(new MemoryStream(c.blob("SELECT photo_1 FROM work_logs WHERE picture_status = 'Yes'")))) {
				// Width 1000 scaled to 700 keeps the 2:1 shape, so the height is 350.
				Assert.Equal(new Size(700, 350), photo.Size);
				Assert.Equal(ImageFormat.Jpeg, photo.RawFormat);
			}
			Assert.Contains("WorkLogImport.storeImage: giving up on /lost.jpg", c.log);
		}

		[Fact]
		public void noExportFolderMissingProjectFileOrDatabaseExitsOne()
		{
			string dir = Conversion.newFolder();
			// With no export folder argument the converter must still log the missing project file
			// and exit with 1.
			Assert.Equal(1, Conversion.convert(dir));
			Assert.Contains("The main project export file DNE at: ", File.ReadAllText(Path.Combine(dir, "klconvert.log")));

			// The empty new folder passed as the export folder has no Project.TXT, so the path in
			// the message names it.
			Assert.Equal(1, Conversion.convert(dir, dir));
			Assert.Contains("The main project export file DNE at: " + Path.Combine(dir, "Project.TXT"),
				File.ReadAllText(Path.Combine(dir, "klconvert.log")));

			// nothing registered in dir/registry
			Assert.Equal(1, Conversion.convert(dir, Conversion.export));
			// The real export is found here, but this folder's registry holds no database, so the
			// converter fails inside Main.
			Assert.Contains("Exception in Converter.Main: ", File.ReadAllText(Path.Combine(dir, "klconvert.log")));
		}
	}
}

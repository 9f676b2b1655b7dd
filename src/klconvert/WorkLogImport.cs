/*
 * Imports work log entries from a tab-separated text file into work_logs, then attaches up to
 * three pictures to each new row. import reads the header for column names and passes each
 * well-formed line to storeRow as a name/value row. storeRow resolves the project, partner and
 * expense category ids, inserts the record, and reads back the new id. It then passes that id in
 * the row to storeImage, which loads, resizes and stores each picture with an UPDATE. All steps
 * share one connection, and each query is set with set_non_qry before its parameters are added.
 */
using System;
using System.IO;
using System.Resources;
using System.Collections.Specialized;
using System.Data.OleDb;

using kitlogpro;
using KitLogLogging;

namespace klconvert
{       
	public class WorkLogImport	{
		public const string ImportFile = "Worklog.TXT";
		private dbconnection            con;
		private TraceLog logger = new TraceLog();
		public WorkLogImport(ref dbconnection c)	{
			con = c;
		}

		public bool import() {
			int fcount=0;
			try {
				// There is no existence check here, so a missing file raises an exception that the
				// catch turns into a false result.
				System.IO.TextReader tr = new StreamReader(Converter.OldKlPath+ImportFile);
				string line = tr.ReadLine();
				string[] cols;
				if (line.Length >10) {cols = line.Split(Converter.tab_char);} 
				else {return false;}

				fcount = cols.Length;
				string[] databits;
				NameValueCollection row;
				while (line !=null) {
					line = tr.ReadLine();
					if (line != null) {
						databits = line.Split(Converter.tab_char);
						// Lines with a different field count than the header are logged and
						// skipped.
						if (databits.Length == fcount) {
							row = ConverterUtilities.setRow(ref cols,ref databits);
							storeRow(ref row);
						}
						else {
							logger.writeMsg("WorkLog.import: bad line format: " + line + " -- ignoring");
						}
					}
				}
				return true;
			}
			catch (System.Exception ee) {
                logger.writeMsg("Exception thrown in WorkLogsImport.import: " + ee.Message);
				return false;
			}
		}

		private bool storeRow(ref NameValueCollection row) {
			int plane_number_id;
			try {
				// The project is found by its n_number; if this lookup throws, the whole entry is
				// skipped, pictures included.
				plane_number_id = Converter.iProjects.findRowID(row["n_number"]);
			}
			catch (System.Exception) {
                logger.writeMsg("Couldnt find kit number for worklog with serial_number: " + row["serial_number"]);
				return false;
			}
			string q = "INSERT INTO work_logs (comments, partner_id, expense_category_id, date_of_work, number_of_hours, " + 
				" short_description, caption_1, caption_2, caption_3, manual_ref_number, plane_number_id) VALUES (?,?,?,?,?,?,?,?,?,?,?)";
			// getPartnerId and getExpenseCategoryId give -1 when no row matches, and that value is
			// stored as is.
			int partner_id = getPartnerId(row["partnername"]);
			int expense_category_id = 0;
			// An empty category takes the id held in ExpenseImport.emptyCategoryId instead of a
			// name lookup.
			if (row["worklog_catagory"] == string.Empty) {
				expense_category_id = ExpenseImport.emptyCategoryId;
			}
			else {
				expense_category_id = getExpenseCategoryId(row["worklog_catagory"]);
			}
			con.set_non_qry(q);
			con.add_param("@comments",OleDbType.LongVarWChar,row["comments"]);
			con.add_param("@partner_id",OleDbType.Integer,partner_id);
			con.add_param("@expense_category_id",OleDbType.Integer,expense_category_id);
			DateTime d;
			// A date that does not parse is stored as NULL, so the insert still goes ahead.
			if (DateTime.TryParse(row["date_of_work"], out d)) {
				con.add_param("@date_of_work",OleDbType.Date,d);
			}
			else {
				con.add_param("@date_of_work",OleDbType.Date,System.DBNull.Value);
			}
			double num_hours = ConverterUtilities.strToDouble(row["number_of_hours"]);
			con.add_param("@number_of_hours",OleDbType.Double,num_hours);
			con.add_param("@short_description",OleDbType.VarChar,50,row["brief_description"]);
			con.add_param("@caption_1",OleDbType.VarChar,255,row["heading1"]);
			con.add_param("@caption_2",OleDbType.VarChar,255,row["heading2"]);
			con.add_param("@caption_3",OleDbType.VarChar,255,row["heading3"]);
			con.add_param("@manual_ref_number",OleDbType.VarChar,50,row["maunalrefnumber"]);

			con.add_param("@plane_number_id",OleDbType.Integer,plane_number_id);




			int id;
			try {
				con.execute_non_qry();
				// The new id is put into the row so storeImage can address the record just
				// inserted.
				id = ConverterUtilities.getInsertId(ref con);
				row["work_log_id"] = id.ToString();
				storeImage(ref row);
				return true;
			}
			catch (System.Exception ee) {
                logger.writeMsg("Exception thrown in WorkLogImport.storeRow: " + ee.Message);
				return false;
			}

		}

		private bool storeImage (ref NameValueCollection row) {
			MemoryStream  ms = null;

			// i runs from 1 to 3, reading the columns picture, picture2 and picture3 and writing
			// photo_1 to photo_3.
			for (int i=1;i<4;i++) {
				string picture = "picture";
				if (i>1) {picture = picture + i.ToString();}
				string def_dir = row["picturedefaultdirectory"];
				string[] dparts = def_dir.Split(Converter.path_sep);
				// Splits picturedefaultdirectory on Converter.path_sep and drops the last piece,
				// rejoining the rest with backslashes. For example, the pieces C:, kl, pics and x
				// become C:\kl\pics, and an empty value gives an empty directory.
				def_dir = String.Join("\\",dparts,0,dparts.Length-1);
				string old_klpath = Converter.OldKlPath;
				string pic_name = row[picture];
				if (pic_name != string.Empty) {

				string full_path_name ="";
				// A leading dot marks a path relative to the old data folder. The dot is removed
				// and the rest is tried under OldKlPath, then under the default directory; any
				// other name is used as a full path.
				if (pic_name[0] == '.') {
					
					pic_name = pic_name.Substring(1,pic_name.Length - 1);
					full_path_name = old_klpath+pic_name;
					if (!System.IO.File.Exists(full_path_name)) {
						full_path_name = def_dir+pic_name;
						if (!System.IO.File.Exists(full_path_name)) {
							logger.writeMsg("WorkLogImport.storeImage: giving up on " + pic_name);
							continue;
						}
					}
				}
				else {
					full_path_name = pic_name;
				}
				if ((full_path_name != null) && (full_path_name != string.Empty)) {
				if (! System.IO.File.Exists(full_path_name)) {
					logger.writeMsg("WorkLogImport.storeImage: unable to find picture file: " + full_path_name);
					continue;
				}
					try {
						System.IO.FileInfo fileInfo	= new System.IO.FileInfo(full_path_name);
						System.IO.Stream myStream = System.IO.File.OpenRead(full_path_name);

						byte[] buffer = new byte[fileInfo.Length];
						myStream.Read(buffer,0,(int)fileInfo.Length);
						// Rewinds the stream after the read so imageResize starts from the first
						// byte.
						myStream.Position = 0;
						System.Drawing.Bitmap map = ImageTools.imageResize(ref myStream,700,525);
						ms = new MemoryStream();
						// The resized bitmap is re-encoded as JPEG into ms, which the UPDATE below
						// stores as bytes.
						map.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
					}
					catch (System.Exception ee) {
						logger.writeMsg("Image conversion exception thrown in WorkLogImport.storeImage: " + ee.Message);
						// A picture that cannot be read or converted is logged, and the loop moves
						// on to the next one.
						continue;
					}
	

					try {
						byte[] imageBytes = ms.ToArray();
						string statement = "UPDATE work_logs SET picture_status=?, photo_" + i.ToString() + "=? WHERE work_log_id = ?";
						con.set_non_qry(statement);
						con.add_param("@picture_status",OleDbType.VarChar,3,"Yes");
						con.add_param("@photo_"+i.ToString(),OleDbType.Binary,(int)ms.Length,imageBytes);
						con.add_param("@work_log_id",OleDbType.Integer,row["work_log_id"]);
						con.execute_non_qry();
					}
					catch (System.Exception ee) {
						logger.writeMsg("Database store exception thrown in WorkLogImport.storeImage: " + ee.Message);
						// A database failure ends the loop, so later pictures for this entry are
						// not stored.
						return false;
					}
				}
				}
			
			}
			return true;
		}

		/// <summary>
		/// Returns the first matching partner id, or -1 if no partner has this exact name or the
		/// query throws.
		/// </summary>
		private int getPartnerId(string partner_name) {
			string q = "SELECT partner_id FROM partners WHERE partner_name = ?";
			con.set_non_qry(q);
			con.add_param("@partner_name",OleDbType.VarChar,50,partner_name);
			OleDbDataReader dr = null;
			int return_value = -1;
			try {
				dr = con.execute_reader();
				if(dr.Read()) {
					return_value = con.setReaderInt(ref dr,0);
				}
				dr.Close();
				return return_value;
			}
			catch (System.Exception ee) {
                logger.writeMsg("Exception thrown in WorkLogImport.getPartnerId: " + ee.Message);
				return -1;
			}
		}

		/// <summary>
		/// Follows the same pattern as getPartnerId, but looks up the expense category name.
		/// </summary>
		private int getExpenseCategoryId(string expense_name) {
			string q = "SELECT expense_category_id FROM expense_categories WHERE expense_category_name = ?";
			con.set_non_qry(q);
			con.add_param("@expense_category_name",OleDbType.VarChar,50,expense_name);
			OleDbDataReader dr = null;
			int return_value = -1;
			try {
				dr = con.execute_reader();
				if(dr.Read()) {
					return_value = con.setReaderInt(ref dr,0);
				}
				dr.Close();
				return return_value;
			}
			catch (System.Exception ee) {
                logger.writeMsg("Exception thrown in WorkLogImport.getExpenseCategoryId: " + ee.Message);
				return -1;
			}
		}

	}

}

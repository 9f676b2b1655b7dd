/*
 * Log messages go to a file opened by the first constructor or, when its path is empty, to the
 * console. The fields are static, so instances made with the blank constructor write to that same
 * file.
 */
using System;
using System.IO;

namespace KitLogLogging
{
	public class TraceLog
	{
		public const int LOG_FILE = 1;
		public const int LOG_CONSOLE = 2;
		static bool writeFile = true;
		static string traceLog;

		static TextWriter logWriter;

		public TraceLog(string logfile, int mode)
		{
			// An empty path sends every instance's output to the console instead of a file.
			if(logfile == String.Empty) {
				writeFile = false;
			}
			else {
				logWriter = new StreamWriter(logfile, false);
			}
			writeMsg("Log started on "+DateTime.Now.ToLongTimeString());
		}

		/**
		 * A default blank contructor.
		 */
		public TraceLog()
		{

		}

		public void writeMsg(string msg)
		{
			if(writeFile) {
				logWriter.WriteLine(msg);
			}
			else {
				System.Console.WriteLine(msg);
			}
		}

		public void close()
		{
			if(writeFile) {
				logWriter.Close();
			}
		}
	}
}

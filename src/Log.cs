/*
 * Writes a tab-separated text log to a new file in the log folder. Start picks an unused file name
 * and writes a header. Write and WriteException add entries under a lock and flush each one, and
 * Stop closes the file. Each method catches its own exceptions, so logging failures never reach
 * callers, and entries written before Start has opened a file are dropped.
 */
using System;
using System.IO;

namespace DriverLayer
{
	internal enum LogType
	{
		Info = 0,
		Error = 1
	}

	internal class Log
	{

		private const string LOG_FOLDER = "log";

		private static StreamWriter logFile;

		private static int logFileIndex = 0;

		public static void Start ()
		{
			try {
				// Initialize log
				Directory.CreateDirectory (LOG_FOLDER);
				// Raises the index until the name is free. For example, if today's .0 and .1 files
				// exist, the index ends at 2.
				while (File.Exists (logFilePathName ()))
					logFileIndex++;
				logFile = new StreamWriter (logFilePathName ());

				logFile.WriteLine ("Bitbrick Driver System Log");
				logFile.WriteLine ("Created at " + DateTime.Now.ToString ("dd MMM yyyy HH:mm:ss"));
				logFile.WriteLine ();
				logFile.WriteLine ("[Type]\t[Datetime]\t[Message]");
				logFile.Flush ();
			} catch (Exception) {

			}
		}

		public static void Stop ()
		{
			try {
				// Finalize Log
				logFile.Close ();
			} catch (Exception) {
			}
		}

		public static void Write (string msg, LogType type = LogType.Info)
		{
			try {
				if (logFile == null)
					return;
				lock (logFile) {
					logFile.WriteLine (type + "\t" + DateTime.Now.ToString ("HH:mm:ss") + "\t" + msg);
					logFile.Flush ();
				}
			} catch (Exception) {
			}
		}

		public static void WriteException (Exception e)
		{
			try {
				if (logFile == null)
					return;
				lock (logFile) {
					logFile.WriteLine ();
					logFile.WriteLine ("[Exception Details]");
					logFile.WriteLine (e.ToString ());
					logFile.WriteLine ();
					logFile.Flush ();
				}
			} catch (Exception) {

			}
		}

		static string logFilePathName ()
		{
			// The name is the folder, today's date as yyyyMMdd, the index, then .log, relative to
			// the current directory.
			return LOG_FOLDER + "/" + DateTime.Today.ToString ("yyyyMMdd") + "." + logFileIndex + ".log";
		}
	}
}

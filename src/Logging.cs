/*
 * Keeps one process-wide log: each message is formatted once, optionally with a local time stamp
 * in front, then sent to a log file, an in-memory buffer and the console, as each switch allows.
 * Errors also go to a second file that shares the log's name and time stamp but ends in .Error;
 * that file is opened only when the first error is written. SetFilename must run before
 * StartLogging or CleanupLogFiles, since both read the names it builds, unless StartLogging is
 * given a file name. EndLogging closes both writers and can delete older files that match the name
 * templates.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace IxviVex
{
	public static class Logging
	{
		public static string Filename {get; private set;}
		private static string FilenameTemplate { get; set; }
		private static string ErrorFilename {get; set;}
		private static string ErrorFilenameTemplate { get; set; }
		
		public static StringBuilder CurrentLog {get;set;}
		public static StringBuilder ErrorLog {get;set;}
		/// <summary>
		/// Wraps the error buffer in a minimal HTML page and turns each CRLF that AppendLine writes
		/// on Windows into a br tag; an empty or missing buffer gives an empty string, not an empty
		/// page.
		/// </summary>
		public static string ErrorAsHTML
		{
			get
			{
				if (ErrorLog != null && ErrorLog.Length > 0)
				{
					return "<html><body>" + ErrorLog.ToString().Replace("\r\n","<br>") + "</body></html>";
				}
				return "";
			}
		}
		/// <summary>
		/// A null ErrorLog makes the comparison false instead of throwing.
		/// </summary>
		public static bool hasErrors => ErrorLog?.Length > 0;
		public static bool WriteToConsole {get;set;} = false;
		/// <summary>
		/// Only read when a call passes null for its timestamped argument.
		/// </summary>
		public static bool? DefaultIncludeTimestamp {get;set;} = true;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static bool? _isNewFile = null;
		public static bool? isNewFile
		{
			get => _isNewFile;
			set => _isNewFile = value;
		}
		public static bool isLogging {get;set;} = false;
		public static bool storeCurrentLog {get;set;} = true;
		public static bool storeErrorLog {get;set;} = true;
		
		/// <summary>
		/// Example: C:\Logs\run.txt with the defaults gives run-&lt;date&gt;.&lt;time&gt;.txt and
		/// run-&lt;date&gt;.&lt;time&gt;.Error in C:\Logs, with templates run*.txt and run*.Error.
		/// DailyLogFiles keeps only the date, so calls on the same day share one name; addTimestamp
		/// false uses run.txt as given.
		/// </summary>
		public static void SetFilename(string filename, bool DailyLogFiles = false, bool addTimestamp = true)
		{
			var baseFilename = Path.GetFileNameWithoutExtension(filename);
			var extension = Path.GetExtension(filename);
			// A bare file name has no folder part, so it is taken from the current folder.
			var logFilePath = Path.GetDirectoryName(Path.GetFullPath(filename));
			if (!Directory.Exists(logFilePath))
				Directory.CreateDirectory(logFilePath);
			// allow for multiple loads on the same time stamp
			var timeStamp = addTimestamp ? (DailyLogFiles ? "-" + DateTime.Now.ToString("yyyMMdd") : "-" + DateTime.Now.ToString("yyyMMdd.HHmmssfff")) : string.Empty;
			FilenameTemplate = baseFilename + "*" + extension;
			Filename = logFilePath + "\\" + baseFilename + timeStamp + extension;
			// Setup the Error file
			ErrorFilenameTemplate = baseFilename + "*.Error";
			ErrorFilename = logFilePath + "\\" + baseFilename + timeStamp + ".Error";
			Console.WriteLine("Log file: " + Filename);
		}
		
		/// <summary>
		/// Ends any earlier session first, then starts new buffers and opens the main file with
		/// AutoFlush, so each write reaches disk at once. Without a name it uses whatever
		/// SetFilename last built.
		/// </summary>
		public static void StartLogging(string fileName = null, bool OverwriteFile = false)
		{
			if (!string.IsNullOrWhiteSpace(fileName))
				SetFilename(fileName);
			// clean up from any previous logging, closing its files
			EndLogging();
			CurrentLog = new StringBuilder();
			ErrorLog = new StringBuilder();
			// Make sure that the folder exists
			var logfile = new FileInfo(Filename);
			var logfilepath = logfile.DirectoryName;
			if (!Directory.Exists(logfilepath))
				Directory.CreateDirectory(logfilepath);
			isNewFile = !File.Exists(Filename) && OverwriteFile;
			// The second argument means append, so OverwriteFile truncates an existing file.
			wtr = new StreamWriter(Filename,!OverwriteFile);
			wtr.AutoFlush = true;
			isLogging = true;
		}
		
		/// <summary>
		/// Nulling the writers after closing them lets StartLogging and WriteError open them again
		/// later. A day count also runs CleanupLogFiles, after the files are closed.
		/// </summary>
		public static void EndLogging(int? CleanUpOlderThan = null)
		{
			if (wtr != null)
			{
				wtr.Close();
				wtr = null;
			}
			if (wtrError != null)
			{
				wtrError.Close();
				wtrError = null;
			}
			if (CleanUpOlderThan != null)
				CleanupLogFiles((int)CleanUpOlderThan);
			isLogging = false;
		}
		
		static StreamWriter wtr = null;
		static StreamWriter wtrError = null;
		
		public static void CleanupLogFiles(int OlderThanDays)
		{
			RemoveLogFiles(Filename,FilenameTemplate,OlderThanDays);
			RemoveLogFiles(ErrorFilename,ErrorFilenameTemplate,OlderThanDays);
		}
		
		/// <summary>
		/// Deletes files in the log's folder that match the wildcard template and were created
		/// before now minus OlderThanDays, by UTC creation time; 30 keeps the last 30 days. Files
		/// that fail to delete are skipped. Nothing happens until a template is set.
		/// </summary>
		private static void RemoveLogFiles(string currentLogFilename, string logFileNameTemplate, int OlderThanDays)
		{
			if (!string.IsNullOrWhiteSpace(logFileNameTemplate))
			{
				var logfile = new FileInfo(currentLogFilename);
				var logfilepath = logfile.DirectoryName;
				var logfilefolder = new DirectoryInfo(logfilepath);
				
				var fiLogFiles = logfilefolder.GetFiles(logFileNameTemplate,SearchOption.TopDirectoryOnly);
				var CleanUpDateTime = DateTime.UtcNow.AddDays(-1 * OlderThanDays);
				foreach (FileInfo fi in fiLogFiles)
				{
					if (fi.CreationTimeUtc < CleanUpDateTime)
					{
						// Attempt to delete...
						try{fi.Delete();}catch{}
					}
				}
			}
		}
		
		/// <summary>
		/// An explicit true or false wins, and null falls back to DefaultIncludeTimestamp.
		/// </summary>
		private static string formatText(string text, bool? timestamped)
		{
			if (timestamped == true || (timestamped == null && DefaultIncludeTimestamp == true))
				return DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + " -\t" + text;
			return text;
		}
		
		/// <summary>
		/// Opens the error file in append mode on first use, even outside StartLogging, as long as
		/// a name is set. The console copy gets a leading asterisk and no time stamp.
		/// </summary>
		public static void WriteError(string text, bool? timestamped = null)
		{
			// Seems some MacroLogging might not set the Error file... so
			if (wtrError == null && !string.IsNullOrWhiteSpace(ErrorFilename))
			{
				wtrError = new StreamWriter(ErrorFilename,true);
				wtrError.AutoFlush = true;
			}
			var newText = formatText(text,timestamped);
			if (storeErrorLog && ErrorLog != null)
				ErrorLog.AppendLine(newText);
			if (WriteToConsole)
				Console.Out.WriteLine("*" + text);
			if (wtrError != null)
				wtrError.WriteLine(newText);
		}

		/// <summary>
		/// Adds no line ending, so pieces of one line need timestamped false to avoid a stamp
		/// mid-line. The raw text is passed on to WriteError, which formats it again.
		/// </summary>
		public static void Write(string text, bool? timestamped = null, bool? isError = false)
		{
			var newText = formatText(text,timestamped);
			if (wtr != null)
				wtr.Write(newText);
			if (storeCurrentLog && CurrentLog != null)
				CurrentLog.Append(newText);
			if (isError == true)
				WriteError(text,timestamped);
			if (WriteToConsole)
				Console.Out.Write(text);
		}

		/// <summary>
		/// includeInCurrentLog keeps the line out of the memory buffer only.
		/// </summary>
		public static void WriteLine(string text, bool? timestamped = null, bool includeInCurrentLog = true, bool? isError = false)
		{
			var newText = formatText(text,timestamped);
			if (wtr != null)
				wtr.WriteLine(newText);
			if (storeCurrentLog && CurrentLog != null && includeInCurrentLog)
				CurrentLog.AppendLine(newText);
			if (isError == true)
				WriteError(text,timestamped);
			if (WriteToConsole)
				Console.Out.WriteLine(text);
		}

		public static void WriteLine()
		{
			WriteLine("",false,true,false);
		}
		
		/// <summary>
		/// Skips the error file, since WriteError is not called. The message already ends in a line
		/// break, so the file gets a blank line after it.
		/// </summary>
		public static void WriteLine(Exception ex, bool timestamped = true)
		{
			var text = InnerExceptionMessage(ex);
			var newText = formatText(text,timestamped);
			if (wtr != null)
				wtr.WriteLine(newText);
			if (storeCurrentLog && CurrentLog != null)
				CurrentLog.AppendLine(newText);
			if (storeErrorLog && ErrorLog != null)
				ErrorLog.AppendLine(newText);
			if (WriteToConsole)
				Console.Out.WriteLine(InnerExceptionMessage(ex));
		}

		/// <summary>
		/// No time stamp, so the marker can follow text written with Write on the same line.
		/// </summary>
		public static void Successful()
		{
			WriteLine(" - successful",false,true,false);
		}

		public static void Failed()
		{
			WriteLine(" - failed",false,true,false);
		}
		
		#region Exception Messages (and Recursive calling)

		public static string InnerExceptionMessage(Exception ex)
		{
			var sb = new StringBuilder();
			if (ex != null)
			{
				if (!string.IsNullOrWhiteSpace(ex.Message)) sb.AppendLine(ex.Message);

				if (ex.InnerException != null)
				{
					var innerMsg = InnerExceptionRecursive(ex.InnerException);
					if (!string.IsNullOrWhiteSpace(innerMsg)) sb.AppendLine(innerMsg);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Type names start at the second inner level. Example: outer A, inner B, then an
		/// IOException C gives A, B and "(System.IO.IOException) C" on separate lines.
		/// </summary>
		private static string InnerExceptionRecursive(Exception ex)
		{
			var sb = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(ex.Message)) sb.AppendLine(ex.Message);
			if (ex != null && ex.InnerException != null)
			{
				var innerMsg = InnerExceptionRecursive(ex.InnerException);
				if (!string.IsNullOrWhiteSpace(innerMsg)) sb.AppendLine("(" + ex.InnerException.GetType().ToString() + ") " + innerMsg);
			}

			return sb.ToString();
		}

		#endregion

	}
}

/*
 * Drives the static Logging class through several runs and reads the files each run leaves. A run
 * sets a file name, starts, writes, then calls EndLogging. Ordinary lines go to the run log and
 * CurrentLog, and errors go to a ".Error" file beside the log and to ErrorLog. EndLogging with a
 * day count deletes older logs that share the base name. Logging keeps its state statically, so
 * each test finishes one run before it starts the next.
 */
using System;
using System.IO;
using Xunit;

namespace IxviVex.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Matches the timestamp prefix: two, two and four digits joined by hyphens, a time, then "
        /// -" and a tab.
        /// </summary>
        const string Stamp = @"\d\d-\d\d-\d{4} \d\d:\d\d:\d\d -\t";

        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "logging-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void A_run_writes_its_log_and_its_errors()
        {
            Logging.SetFilename(Path.Combine(NewFolder(), "run.log"));
            Logging.StartLogging();
            // Write leaves the line open so that Successful appends " - successful" to it;
            // WriteLine with false writes no timestamp.
            Logging.Write("Importing");
            Logging.Successful();
            Logging.WriteLine("Row 2", false);
            Logging.WriteLine();
            // WriteError goes only to the error file and ErrorLog, which is why log[3] is Row 4;
            // the WriteLine with both flags true goes to both places.
            Logging.WriteError("Row 3 has no name");
            Logging.WriteLine("Row 4 is a duplicate", null, true, true);
            var ex = new Exception("Outer", new InvalidOperationException("Middle", new ArgumentException("Inner")));
            // An exception is logged as its message with a timestamp, then each inner message on
            // its own line, with only the innermost prefixed by its type in brackets.
            Logging.WriteLine(ex);
            Logging.Failed();
            Assert.True(Logging.isLogging && Logging.hasErrors);
            string html = Logging.ErrorAsHTML;
            Logging.EndLogging();
            Assert.False(Logging.isLogging);

            string[] log = File.ReadAllLines(Logging.Filename);
            Assert.Equal(File.ReadAllText(Logging.Filename), Logging.CurrentLog.ToString());
            Assert.Matches("^" + Stamp + "Importing - successful$", log[0]);
            Assert.Equal(new[] { "Row 2", "" }, new[] { log[1], log[2] });
            Assert.Matches("^" + Stamp + "Row 4 is a duplicate$", log[3]);
            Assert.Matches("^" + Stamp + "Outer$", log[4]);
            Assert.Equal(new[] { "Middle", "(System.ArgumentException) Inner" }, new[] { log[5], log[6] });
            Assert.Equal(" - failed", log[log.Length - 1]);
            string nl = Environment.NewLine;
            // InnerExceptionMessage joins the same three messages with newlines and ends with
            // three newlines.
            Assert.Equal("Outer" + nl + "Middle" + nl + "(System.ArgumentException) Inner" + nl + nl + nl, Logging.InnerExceptionMessage(ex));

            // The error file pairs with the run log and holds the timestamped errors written to it.
            string[] errors = File.ReadAllLines(Path.ChangeExtension(Logging.Filename, ".Error"));
            Assert.Equal(2, errors.Length);
            Assert.Matches("^" + Stamp + "Row 3 has no name$", errors[0]);
            Assert.Matches("^" + Stamp + "Row 4 is a duplicate$", errors[1]);
            Assert.Matches("^" + Stamp + "Row 3 has no name" + nl + Stamp + "Row 4 is a duplicate" + nl + Stamp + "Outer" + nl, Logging.ErrorLog.ToString());
            Assert.StartsWith("<html><body>", html);
            Assert.Contains("Row 3 has no name", html);
            Assert.EndsWith("</body></html>", html);
        }

        [Fact]
        public void Error_file_only_on_errors_and_cleanup_removes_older_logs_of_the_name()
        {
            string dir = NewFolder();
            // Both the creation and the last write time are backdated, so cleanup sees the same
            // age whichever time it reads.
            Func<string, int, string> file = (name, daysOld) =>
            {
                string path = Path.Combine(dir, name);
                File.WriteAllText(path, name);
                File.SetCreationTimeUtc(path, DateTime.UtcNow.AddDays(-daysOld));
                File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddDays(-daysOld));
                return path;
            };
            string oldLog = file("run-20000101.log", 40), oldError = file("run-20000101.Error", 40);
            string recentLog = file("run-20000102.log", 5), otherLog = file("other.log", 40);

            Logging.StartLogging(Path.Combine(dir, "run.log"));
            Logging.WriteLine("all good");
            Assert.False(Logging.hasErrors);
            Assert.Equal("", Logging.ErrorAsHTML);
            // EndLogging(30) deletes the 40-day-old run log but keeps the 5-day-old one and
            // other.log, which has another base name; a run without errors writes no error file.
            Logging.EndLogging(30);

            Assert.True(File.Exists(Logging.Filename));
            Assert.Empty(Directory.GetFiles(dir, "*.Error"));
            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(recentLog) && File.Exists(otherLog));

            // Each run of the day adds its errors to the day's error file.
            for (int run = 1; run <= 2; run++)
            {
                // With the true flag both runs use the same files, so the error file gathers one
                // line from each run.
                Logging.SetFilename(Path.Combine(dir, "daily.log"), true);
                Logging.StartLogging();
                Logging.WriteError("run " + run);
                Logging.EndLogging();
            }
            Assert.Equal(2, File.ReadAllLines(Path.ChangeExtension(Logging.Filename, ".Error")).Length);

            // A bare file name logs to the current folder.
            Logging.StartLogging("bare.log");
            Logging.EndLogging();
            Assert.True(File.Exists(Logging.Filename));
            File.Delete(Logging.Filename);
        }
    }
}

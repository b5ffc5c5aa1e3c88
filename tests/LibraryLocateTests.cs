/*
 * Tests how ActLibrary connects to a database and builds file and folder paths from three sources:
 * the database's supplemental files folder, the install folder held in the registry, and per-user
 * folders. The first test logs three sessions on to one fresh database: by name with a blank host,
 * by server with a password and a trailing flag, and by a .pad file path. It then wraps an
 * existing framework and checks that the last library built becomes the static instance. The test
 * writes a registry value under the local machine hive and puts it back in a finally block, so it
 * needs rights to write there. The other tests cover the not-logged-on error and how template
 * files are chosen.
 */
using System;
using System.IO;
using Act.Framework;
using Microsoft.Win32;
using Xunit;

namespace IxviVex.Tests
{
    public class LibraryLocateTests
    {
        [Fact]
        public void Library_connects_each_way_and_locates_its_files()
        {
            // A name built from a new GUID gives each run its own database, so the user count of
            // three checked below comes only from these sessions.
            string database = "locate-" + Guid.NewGuid();
            var byHost = new ActLibrary(database, "", "tester", null);
            var reflective = new ActLibrary(database, "server", "other", "pw", true);
            var byPad = new ActLibrary(Path.Combine(Path.GetTempPath(), database + ".pad"), "third", "");
            // Wrapping byHost's framework adds no session, so four libraries make only three
            // logons, and NumberOfLoggedInUsers is 3.
            var lib = new ActLibrary(byHost.actfwk);
            Assert.True(byHost.isLoggedIn() && reflective.isLoggedIn() && byPad.isLoggedIn() && lib.isLoggedIn());
            Assert.Equal("other", reflective.actfwk.CurrentUser.LoginName);
            // Building a library sets ActLibrary.instance, so the last one built, lib, is expected
            // there.
            Assert.Same(lib, ActLibrary.instance);
            Assert.Equal(3, lib.actDB.NumberOfLoggedInUsers);

            // The supplemental files folder of the database and the folders below it.
            string db = lib.actfwk.SupplementalFileManager.Workgroup.Path;
            // Each path helper is compared against the workgroup path reported by the framework,
            // so the helpers must stay in step with SupplementalFileManager.
            Assert.Equal(db, byPad.databasepath);
            Assert.Equal(db + @"\Layouts\", lib.layoutpath);
            Assert.Equal(db + @"\Dashboards\", lib.dashboardpath);
            Assert.Equal(db + @"\Sub\", lib.GetDatabaseFilesFolder("Sub"));
            Assert.Equal(db + @"\Templates\a.adt", lib.getTemplateFileName("a.adt"));
            Assert.Equal(db + @"\Attachments\c.pdf", lib.getAttachmentsFileName("c.pdf"));
            // The Reports folder is created here before the write, so the test relies on
            // getReportFileName only for the path.
            Directory.CreateDirectory(Path.Combine(db, "Reports"));
            File.WriteAllText(lib.getReportFileName("r.rep"), "report");
            Assert.Equal("report", File.ReadAllText(Path.Combine(db, "Reports", "r.rep")));
            File.WriteAllText(lib.getDBFilesFileName("f.txt"), "file");
            Assert.Equal("file", File.ReadAllText(Path.Combine(db, "f.txt")));

            // Act!'s install folder comes from the registry.
            string install = Path.Combine(Path.GetTempPath(), "act-install-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(install, "Plugins"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ACT\Install"))
            {
                // The old value is kept so the finally block can restore it; null means there was
                // none, and the value is deleted instead.
                object previous = key.GetValue("InstallPath");
                key.SetValue("InstallPath", install + @"\");
                try
                {
                    // lib was built before the value was set, yet installpath shows the new
                    // folder, so this path was not fixed when the library was built.
                    Assert.Equal(install + @"\", lib.installpath);
                    Assert.Equal(install + @"\Plugins\", lib.PluginsFolder);
                    Assert.Equal(install + @"\Tools\t.exe", lib.getToolsFileName("t.exe"));
                    // Only Plugins exists under the temporary install folder, so writing p.xml
                    // succeeds, while the Tools path is only compared.
                    File.WriteAllText(lib.getPluginsFileName("p.xml"), "<p/>");
                    Assert.True(File.Exists(Path.Combine(install, "Plugins", "p.xml")));
                }
                finally
                {
                    if (previous == null) key.DeleteValue("InstallPath", false); else key.SetValue("InstallPath", previous);
                }
            }

            // Per-user folders; characters not allowed in a file name are dropped.
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The static getAppDataFileName puts the file in an IxviVex folder under the roaming
            // application data folder, and the next assert shows that this folder exists
            // afterwards.
            Assert.Equal(appData + @"\IxviVex\s.xml", ActLibrary.getAppDataFileName("s.xml"));
            Assert.True(Directory.Exists(Path.Combine(appData, "IxviVex")));
            // The slash is dropped rather than treated as a separator, so "a/b.txt" becomes ab.txt
            // in the temp folder; the desktop helper on the next line does the same.
            Assert.Equal(Path.GetTempPath() + "ab.txt", ActLibrary.getTempFileName("a/b.txt"));
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\ab.csv", lib.getDesktopFileName("a/b.csv"));
        }

        [Fact]
        public void isLoggedIn_throws_when_not_logged_on()
        {
            // isLoggedIn throws NotLoggedOnException instead of returning false, both after LogOff
            // and when actfwk is null.
            ActLibrary lib = TestSupport.NewLibrary();
            lib.actfwk.LogOff();
            Assert.Throws<NotLoggedOnException>(() => lib.isLoggedIn());
            lib.actfwk = null;
            Assert.Throws<NotLoggedOnException>(() => lib.isLoggedIn());
        }

        [Fact]
        public void Template_exact_name_comes_back_else_the_newest_wildcard_match()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            string folder = Path.Combine(lib.databasepath, "Templates");
            Directory.CreateDirectory(folder);
            // make writes a file whose content is its own name and backdates its last write time
            // by daysOld days, so "newest" below is decided by these offsets.
            Action<string, int> make = (name, daysOld) =>
            {
                string path = Path.Combine(folder, name);
                File.WriteAllText(path, name);
                File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysOld));
            };
            make("Quote v1.docx", 3);
            make("Quote v3.docx", 1);
            make("Quote v2.docx", 2);
            make("Letter-old", 5);
            make("Letter-new", 4);

            // With no exact Quote.docx present, the three versions are 3, 1 and 2 days old, so the
            // 1-day-old "Quote v3.docx" wins whatever the name order.
            Assert.Equal(Path.Combine(folder, "Quote v3.docx"), lib.getTemplateFileName("Quote.docx", true));
            // A name with no extension also matches by prefix, and Letter-new at 4 days is newer
            // than Letter-old at 5.
            Assert.Equal(Path.Combine(folder, "Letter-new"), lib.getTemplateFileName("Letter", true));
            // No file matches Invoice, so the result is null rather than a path.
            Assert.Null(lib.getTemplateFileName("Invoice.docx", true));

            // An exact file is returned even when a wildcard match is newer.
            make("Quote.docx", 10);
            // Quote.docx is 10 days old, older than every version, yet the exact name still wins,
            // and the path is returned as templatepath plus the name.
            Assert.Equal(lib.templatepath + "Quote.docx", lib.getTemplateFileName("Quote.docx", true));
        }
    }
}

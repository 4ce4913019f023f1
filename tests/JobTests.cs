/*
 * Runs BradeRel.exe end to end against the stub update server and checks the files and updates log
 * each run leaves behind. The server fixture is shared by the whole class, while each test gets
 * its own app folder and updates.ini and serves under its own product letter (D, M, R or U), so
 * their files don't meet in the shared folder. Results are read back through UpdateList and
 * Update, which reread updates.ini on every call.
 */
using System;
using System.Globalization;
using System.IO;
using SelfUpdaterLib;
using VnlUtilsNET;
using Xunit;

namespace BradeRel.Tests
{
   public class JobTests : IClassFixture<StubServer>
   {
      private readonly StubServer stub;
      /// <summary>
      /// xUnit builds a new instance for each test, so this is a fresh folder every time.
      /// </summary>
      private readonly string app = Helpers.NewFolder();
      private readonly string updatesLog;

      public JobTests(StubServer stub)
      {
         this.stub = stub;
         updatesLog = Path.Combine(app, "updates.ini");
      }

      /// <summary>
      /// GetUpdate returns null for a name that was never recorded, so a missing section fails here
      /// with a null reference rather than an assert.
      /// </summary>
      private static void AssertDownloaded(string updatesLog, string name, string pidFileName)
      {
         Update u = UpdateList.GetUpdate(name, updatesLog);
         Assert.Equal(Update.UpdateStatus.Successful, u.Downloaded);
         Assert.EndsWith(pidFileName, u.PidFile);
         Assert.True(File.Exists(u.LogFile));
      }

      [Fact]
      public void TooFewArgumentsAreLoggedAsCriticalOnly()
      {
         string monthlyLog = Path.Combine(Path.GetDirectoryName(Helpers.Exe), "Logs", "BradeRelLog_"
            + new DateTimeFormatInfo().GetMonthName(DateTime.Now.Month) + "_" + DateTime.Now.Year + ".log");
         // Only text this run adds is checked, because the monthly log is appended to across runs.
         long before = File.Exists(monthlyLog) ? new FileInfo(monthlyLog).Length : 0;
         Helpers.RunBradeRel("d", updatesLog);
         string added = File.ReadAllText(monthlyLog).Substring((int)before);
         Assert.Contains("Critical", added);
         Assert.DoesNotContain("Starting", added);
         // Nothing is created in app: the updates log named on the command line is never written.
         Assert.Empty(Directory.GetFileSystemEntries(app));
      }

      [Fact]
      public void DownloadsTheAvailableRevisions()
      {
         string served = Path.Combine(stub.Folder, "D", "5", "2");
         // With CurrentRevision=12 from SelfUpdateIni, the AUV loop walks revisions 13 to 16 and
         // drops 14 as excluded, leaving 13, 15 and 16.
         Helpers.WriteFile(Path.Combine(served, "gver", "default.txt"), "[SelfUpdate]\nMaxRevision=16\nExcludeRevisions=14\n");
         foreach (string rev in new[] { "13", "14", "15" })
            Helpers.Package(Path.Combine(served, rev), rev + "pkg.ini", "app.bin", rev + ".pid");
         // A package that lists no files makes no folder: its pid file is still named.
         Helpers.Package(Path.Combine(served, "16"), "16pkg.ini");
         string ini = Helpers.SelfUpdateIni(app, "D", stub.Url, "");

         Helpers.RunBradeRel("d", updatesLog, ini);

         Assert.Equal("app.bin", File.ReadAllText(Path.Combine(app, "5", "2", "13", "app.bin")));
         Assert.Equal("app.bin", File.ReadAllText(Path.Combine(app, "5", "2", "15", "app.bin")));
         Assert.False(Directory.Exists(Path.Combine(app, "5", "2", "14")));
         AssertDownloaded(updatesLog, "5.2.13", "13.pid");
         AssertDownloaded(updatesLog, "5.2.15", "15.pid");
         AssertDownloaded(updatesLog, "5.2.16", "16.pid");
         Assert.Null(UpdateList.GetUpdate("5.2.14", updatesLog));
      }

      [Fact]
      public void FailingMirrorFallsBackAndAWrongSizedFileIsFetchedAgain()
      {
         string served = Path.Combine(stub.Folder, "M", "5", "2");
         Helpers.WriteFile(Path.Combine(served, "gver", "default.txt"), "[SelfUpdate]\nMaxRevision=13\n");
         Helpers.Package(Path.Combine(served, "13"), "13pkg.ini", "app.bin", "13.pid");
         string badMirror = stub.Url + "missing/";
         // extra is written ahead of the default sections, so a reader that takes the first match,
         // as IniUtils.ReadValue does, sees the failing URL1 and must fall back to URL2.
         string ini = Helpers.SelfUpdateIni(app, "M", stub.Url, "[AUV]\nURL1=" + badMirror + "\nURL2=" + stub.Url
            + "\n[PDS]\nURL1=" + badMirror + "\nURL2=" + stub.Url + "\n[DWS]\nURL1=" + badMirror + "\nURL2=" + stub.Url);
         // The package lists app.bin as 7 bytes, the length of its name; this longer copy fails
         // HasListedSize, so DownloadFiles deletes it and fetches it again.
         Helpers.WriteFile(Path.Combine(app, "5", "2", "13", "app.bin"), "an old, longer app.bin");

         Helpers.RunBradeRel("d", updatesLog, ini);

         Assert.Equal("app.bin", File.ReadAllText(Path.Combine(app, "5", "2", "13", "app.bin")));
         AssertDownloaded(updatesLog, "5.2.13", "13.pid");
      }

      [Fact]
      public void DownloadsTheRequiredUpdates()
      {
         foreach (string name in new[] { "A", "B" })
            Helpers.Package(Path.Combine(stub.Folder, "R", name), "pkg.ini", "setup.bin", name + ".pid");
         // A and B are served under R and C is not; after the run the list is expected to hold C
         // alone, without the empty entry or the downloaded A and B.
         string ini = Helpers.SelfUpdateIni(app, "R", stub.Url, "[SelfUpdate]\nRequiredUpdates=A;;B;C");
         // C is not served; its definition and files left from an earlier run don't make it downloaded.
         Helpers.Package(Path.Combine(app, "C"), "pkg.ini", "C.pid");

         Helpers.RunBradeRel("r", updatesLog, ini);

         Assert.Equal("setup.bin", File.ReadAllText(Path.Combine(app, "A", "setup.bin")));
         Assert.Equal("setup.bin", File.ReadAllText(Path.Combine(app, "B", "setup.bin")));
         AssertDownloaded(updatesLog, "A", "A.pid");
         AssertDownloaded(updatesLog, "B", "B.pid");
         // C is recorded, or Downloaded would throw on null, yet not as Successful.
         Assert.NotEqual(Update.UpdateStatus.Successful, UpdateList.GetUpdate("C", updatesLog).Downloaded);
         Assert.Equal("C", IniUtils.ReadValue("SelfUpdate", "RequiredUpdates", ini));
         Assert.Equal("5.2", IniUtils.ReadValue("Application", "Version", ini));
      }

      [Fact]
      public void UploadsOneUpdateLogARun()
      {
         string ini = Helpers.SelfUpdateIni(app, "U", stub.Url, "");
         string uploaded = Path.Combine(stub.Folder, "Logs", "Updates");
         foreach (string name in new[] { "first", "second" })
         {
            Helpers.WriteFile(Path.Combine(app, "Logs", name + ".log"), name + " log");
            // Each setter writes through at once, so updates.ini gets the section first and then
            // second, and UpdateList returns them in that file order.
            new Update(name, updatesLog).LogFile = Path.Combine(app, "Logs", name + ".log");
         }

         // A log server that can't be reached leaves the log to be uploaded on the next run.
         Helpers.RunBradeRel("u", updatesLog, Helpers.SelfUpdateIni(Helpers.NewFolder(), "U", stub.Url, "[LF]\nURL1=http://127.0.0.1:1/upload"));
         // Nothing listens on port 1 of loopback, so the upload fails and is recorded as Failed,
         // and the next run tries it again.
         Assert.Equal(Update.UpdateStatus.Failed, UpdateList.GetUpdate("first", updatesLog).LogFileUploaded);

         Helpers.RunBradeRel("u", updatesLog, ini);
         Assert.Equal("first log", File.ReadAllText(Path.Combine(uploaded, "first.log")));
         Assert.False(File.Exists(Path.Combine(uploaded, "second.log")));
         Update first = UpdateList.GetUpdate("first", updatesLog);
         Assert.Equal(Update.UpdateStatus.Successful, first.LogFileUploaded);
         // The date is stored in the "s" form, to the second, and read back with the invariant
         // culture.
         Assert.True(first.LogFileUploadedDate > DateTime.Now.AddHours(-1));

         Helpers.RunBradeRel("u", updatesLog, ini);
         Assert.Equal("second log", File.ReadAllText(Path.Combine(uploaded, "second.log")));

         Directory.Delete(uploaded, true);
         // Both logs are now Successful, so this run uploads nothing and the deleted folder is not
         // recreated.
         Helpers.RunBradeRel("u", updatesLog, ini);
         Assert.False(Directory.Exists(uploaded));
      }
   }
}

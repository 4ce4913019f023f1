/*
 * Exercises the ini, log and update-record classes directly in temporary folders, without the exe
 * or the stub server.
 */
using System;
using System.IO;
using System.Linq;
using SelfUpdaterLib;
using VnlUtilsNET;
using Xunit;

namespace BradeRel.Tests
{
   public class LibraryTests
   {
      [Fact]
      public void WriteValueKeepsTheRestOfTheFile()
      {
         string ini = Path.Combine(Helpers.NewFolder(), "a.ini");
         File.WriteAllText(ini, "[First]\nx=1\n\n[Second]\ny=2\n");
         // "first" matches [First] regardless of case; z has no line there, so it goes after x=1,
         // the section's last non-blank line, ahead of the blank line.
         IniUtils.WriteValue("first", "z", "3", ini);
         // Y matches the existing y line and replaces it, which is then written as Y=4.
         IniUtils.WriteValue("Second", "Y", "4", ini);
         // No [Third] exists, so its header and key are appended at the end of the file.
         IniUtils.WriteValue("Third", "w", "5", ini);
         Assert.Equal("1", IniUtils.ReadValue("First", "x", ini));
         Assert.Equal("3", IniUtils.ReadValue("First", "z", ini));
         Assert.Equal("4", IniUtils.ReadValue("Second", "y", ini));
         Assert.Equal("5", IniUtils.ReadValue("Third", "w", ini));
         Assert.Equal("", IniUtils.ReadValue("Second", "x", ini));
         Assert.Equal("", IniUtils.ReadValue("First", "x", ini + ".missing"));
      }

      [Fact]
      public void SetLogLevelDecidesWhichLinesTheLogKeeps()
      {
         string folder = Helpers.NewFolder();
         string ini = Path.Combine(folder, "selfupdate.ini");
         File.WriteAllText(ini, "[SelfUpdate]\nLogLevel=LOGGING_WARNING\n");
         string warningLog = Path.Combine(folder, "Logs", "warning.log");
         string defaultLog = Path.Combine(folder, "Logs", "default.log");
         foreach (string path in new[] { warningLog, defaultLog })
         {
            LogFile log = new LogFile(path, false, true);
            // The missing ini leaves the level at Info. In enum order LOGGING_WARNING is 2 and
            // Info is 3, and a line is kept when its level is at most the threshold, so the info
            // line is dropped from the warning log and the verbose line (4) from the default one.
            UpdateUtils.SetLogLevel(log, path == warningLog ? ini : ini + ".missing");
            log.Log(LogLevel.LOGGING_VERBOSE, "verbose line");
            log.Log(LogLevel.Info, "info line");
            log.Log(LogLevel.LOGGING_WARNING, "warning line");
            log.Close();
         }
         string warnings = File.ReadAllText(warningLog);
         Assert.DoesNotContain("info line", warnings);
         Assert.Contains("warning line", warnings);
         string defaults = File.ReadAllText(defaultLog);
         Assert.DoesNotContain("verbose line", defaults);
         Assert.Contains("info line", defaults);
      }

      [Fact]
      public void UpdateValuesSurviveIntoANewUpdateList()
      {
         string updatesLog = Path.Combine(Helpers.NewFolder(), "updates.ini");
         // Over a file that doesn't exist yet the list starts empty; Add writes Downloaded again
         // into the same section.
         UpdateList list = new UpdateList(updatesLog);
         Update u = new Update("5.2.13", updatesLog);
         u.LogFile = "13.log";
         u.Downloaded = Update.UpdateStatus.Successful;
         u.DownloadedDate = new DateTime(2026, 3, 5, 9, 7, 3);
         list.Add(u);
         new Update("A", updatesLog).Installed = Update.UpdateStatus.Pending;

         Update[] read = new UpdateList(updatesLog).ToArray();
         Assert.Equal(new[] { "5.2.13", "A" }, read.Select(r => r.Section));
         Assert.Equal("13.log", read[0].LogFile);
         Assert.Equal(Update.UpdateStatus.Successful, read[0].Downloaded);
         Assert.Equal(new DateTime(2026, 3, 5, 9, 7, 3), read[0].DownloadedDate);
         // A key never written reads as "", which Enum.TryParse rejects, leaving the enum's first
         // member, NotRecorded.
         Assert.Equal(Update.UpdateStatus.NotRecorded, read[0].LogFileUploaded);
         Assert.Equal(Update.UpdateStatus.Pending, UpdateList.GetUpdate("A", updatesLog).Installed);
         Assert.Null(UpdateList.GetUpdate("5.2.14", updatesLog));
      }
   }
}

/*
 * Entry point of the self-update client. The action chosen by a command-line letter is d for new
 * revisions, r for required updates and u for log upload. Every phase reads the self-update ini
 * and the updater's update-list file from fixed argument positions. The download phases ask a
 * service for what to fetch, get each package definition through the PDS object, and check or
 * download the files through the DWS object. Each outcome is recorded on an Update held in an
 * UpdateList. The static Log inherited from Loggable is shared state: it is closed and replaced by
 * a per-update log for each update handled, so later messages land in the last update's file.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using SelfUpdaterLib;
using VnlUtilsNET;

namespace BradeRel
{
   /// <summary>
   /// Utility built-in support for self-updating software that is the self-update client.
   /// </summary>
   class Program :Loggable
   {
       /// <summary>
       /// Windows Forms expects the main thread to run in a single-threaded apartment.
       /// </summary>
       [STAThread]
      static void Main()
      {
         // A fresh DateTimeFormatInfo is culture-invariant, so the month part of the log name is
         // always the English month name, e.g. "BradeRelLog_March_2024.log".
         DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
         // Application.StartupPath is the folder of the executable, so the monthly log sits in its
         // Logs subfolder.
         string exeDir = Application.StartupPath;
         // The log is opened before the try, so failures inside it, such as missing arguments, can
         // still be written.
         Log = new LogFile(Path.Combine(exeDir, @"Logs\BradeRelLog_" +
            dtfi.GetMonthName(DateTime.Now.Month) + "_" + DateTime.Now.Year.ToString() + ".log"), true, true);
         try
         {
            // The self-update ini sets the log level. Fewer than four arguments throws here and is
            // only logged.
            string selfUpdateIniFile = Environment.GetCommandLineArgs()[Constants.URL_INI_ELEMENT_ID];
            UpdateUtils.SetLogLevel(Log, selfUpdateIniFile);
            // Determine if we are in update-download or log-file-upload phase:
            string action = Environment.GetCommandLineArgs()[Constants.ACTION_ELEMENT_ID];
            // Any other letter runs no phase and just closes the log.
            if (action == "d") // d= Self-updater download; u= WebUtilToUpload
            {
               // Download available updates:
               DownloadUpdates();
            }
            else if (action == "u")
            {
               // Upload log files:
               UploadLogFiles();
            }
            else if (action == "r")
            {
               // Download any required updates:
               DownloadRequiredUpdates();
            }
            // After a download phase, Log is the last per-update log that phase opened, so that is
            // the file closed here.
            Log.Close();
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
         }
      }

      private static void DownloadRequiredUpdates()
      {
         try
         {
            Log.Log(LogLevel.Info, "Starting to check for required updates...\r\n");
            // Packages and per-update logs go under the folder of the updater's list file.
            string pkgBaseOutputPath =
               BradeRelUtils.GetPkgBaseOutputPath();
            string selfUpdateIniFile = Environment.GetCommandLineArgs()[Constants.URL_INI_ELEMENT_ID];
            // Entries may be separated by commas or semicolons; "5.2.37;5.2.40" gives two
            // versions.
            string requiredUpdates = IniUtils.ReadValue("SelfUpdate", "RequiredUpdates", selfUpdateIniFile);
            if (requiredUpdates.Length > 0)
            {
               string self_updates_log_file = Environment.GetCommandLineArgs()[Constants.UPDATER_INI_ELEMENT_ID];
               UpdateList ulr = new UpdateList(self_updates_log_file);
               string[] targetList = requiredUpdates.Split(",;".ToCharArray());
               foreach (string strVersion in targetList)
               {
                  // Empty pieces from doubled or trailing separators are skipped.
                  if (strVersion.Length > 0)
                  {
                     // A known update keeps its earlier log file, so repeated runs for the same
                     // version write to one log; a new one gets a name with the revision, computer
                     // ID and current time.
                     Update u = UpdateList.GetUpdate(strVersion, self_updates_log_file);
                     string logFile;
                     if (u == null)
                     {
                        // Begin: New update:
                        u = new Update(strVersion, self_updates_log_file);
                        logFile = Path.Combine(Path.Combine(pkgBaseOutputPath, "Logs"),
                           BradeRelUtils.GetRevisionLogFileName(selfUpdateIniFile, strVersion));
                        u.LogFile = logFile;
                     }
                     else
                     {
                        logFile = u.LogFile;
                     }
                     // Messages about this update go to its own log; the level from the ini is
                     // applied again to each new LogFile object.
                     Log.Close();
                     Log = new LogFile(logFile, false, true);
                     UpdateUtils.SetLogLevel(Log, selfUpdateIniFile);
                     // Check if we've already downloaded the available Update:
                     string pkgInfoFile;
                     VnlPDS pds = new VnlPDS();
                     // When no package definition is obtained, the update is skipped with no
                     // status change.
                     if (pds.GetPackageDefinitionForRequiredUpdate(pkgBaseOutputPath, strVersion,
                        selfUpdateIniFile, out pkgInfoFile))
                     {
                        VnlDWS dws = new VnlDWS();
                        // True means the package files are already present, so the download is
                        // skipped.
                        if (!dws.VerifyPackageFiles(pkgInfoFile, selfUpdateIniFile, pkgBaseOutputPath, strVersion))
                        {
                           // Download Update:
                           if (dws.DownloadAvailablePackage(pkgBaseOutputPath, selfUpdateIniFile, pkgInfoFile, strVersion))
                           {
                              u.Downloaded = Update.UpdateStatus.Successful;
                              u.DownloadedDate = DateTime.Now;
                              u.PidFile = BradeRelUtils.GetPkgPidFile(pkgBaseOutputPath, strVersion);

                              // Only a successful fresh download removes the version from
                              // RequiredUpdates, so a failed one stays listed and is tried again
                              // on the next "r" run; the already-verified branch leaves it listed
                              // too.
                              RemoveRequiredUpdateFromSettings(strVersion, selfUpdateIniFile);

                              u.Installed = Update.UpdateStatus.Pending;
                           }
                           else
                           {
                              u.Downloaded = Update.UpdateStatus.Failed;
                           }
                           // Both success and failure of a download are added to the list; the
                           // already-verified branch below is not added.
                           ulr.Add(u);
                        }
                        else
                        {
                           u.Downloaded = Update.UpdateStatus.Successful;
                           // The pid file is taken from the update's own folder, as on a download.
                           u.PidFile = BradeRelUtils.GetPkgPidFile(pkgBaseOutputPath, strVersion);
                        }
                     }
                  }
               }
            }
            Log.Log(LogLevel.Info, "Finished checking for required updates...\r\n\r\n\r\n");
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
         }
      }

      /// <summary>
      /// Rewrites the RequiredUpdates value without the given entry and without empty entries,
      /// joined with commas whatever the original separators were. Every matching copy is removed.
      /// </summary>
      private static void RemoveRequiredUpdateFromSettings(string requiredUpdate, string iniFile)
      {
         // Remove required update:
         string newRequiredUpdates = string.Empty;
         // Counts kept entries so a comma goes only between them, e.g. "5.2.37;;5.2.40,5.2.37"
         // without 5.2.37 becomes "5.2.40".
         int entriesWritten = 0;
         string requiredUpdates =
            IniUtils.ReadValue("SelfUpdate", "RequiredUpdates", iniFile);
         string[] targetList = requiredUpdates.Split(",;".ToCharArray());
         foreach (string update in targetList)
         {
            // The match is exact and case-sensitive with no trimming, so " 5.2.37" with a space is
            // kept.
            if (update.Length > 0 && update != requiredUpdate)
            {
               if (entriesWritten > 0)
                  newRequiredUpdates += ",";
               newRequiredUpdates += update;
               entriesWritten++;
            }
         }
         // The value is written back even when nothing was removed.
         IniUtils.WriteValue("SelfUpdate", "RequiredUpdates", newRequiredUpdates, iniFile);
      }

      private static void DownloadUpdates()
      {
         try
         {
            Log.Log(LogLevel.Info, "Starting to check for updates...\r\n");
            string pkgBaseOutputPath = BradeRelUtils.GetPkgBaseOutputPath();
            string selfUpdateIniFile = Environment.GetCommandLineArgs()[Constants.URL_INI_ELEMENT_ID];
            // Filled by the AUV call; a true result with the array still null processes nothing.
            int[] newRevisions = null;
            string self_updates_log_file = Environment.GetCommandLineArgs()[Constants.UPDATER_INI_ELEMENT_ID];
            string currentVersion = IniUtils.ReadValue("Application", "Version", selfUpdateIniFile);
            UpdateList ul = new UpdateList(self_updates_log_file);
            VnlAUV auv = new VnlAUV();
            if (auv.NewRevisionsExistForDownload(selfUpdateIniFile, true, self_updates_log_file, currentVersion,
               ref newRevisions))
            {
               if (newRevisions != null)
               {
                  for (int i = 0; i < newRevisions.Length; i++)
                  {
                     // Each revision number is appended to the current version, e.g. "5.2" and 37
                     // give "5.2.37", the key used in the update list.
                     string strVersion = currentVersion + "." + newRevisions[i].ToString();
                     Update u = UpdateList.GetUpdate(strVersion, self_updates_log_file);
                     string logFile;
                     if (u == null)
                     {
                        // Begin: New update:
                        u = new Update(strVersion, self_updates_log_file);
                        logFile = Path.Combine(Path.Combine(pkgBaseOutputPath, "Logs"),
                           BradeRelUtils.GetRevisionLogFileName(selfUpdateIniFile, strVersion));
                        u.LogFile = logFile;
                     }
                     else
                     {
                        logFile = u.LogFile;
                     }
                     Log.Close();
                     Log = new LogFile(logFile, false, true);
                     UpdateUtils.SetLogLevel(Log, selfUpdateIniFile);
                     // Check if we've already downloaded the available Update:
                     VnlPDS pds = new VnlPDS();
                     if (pds.GetPackageDefinitionForRevision(pkgBaseOutputPath, newRevisions[i], selfUpdateIniFile))
                     {
                        VnlDWS dws = new VnlDWS();
                        // The definition path is rebuilt from the revision by GetPkgDefIniPath,
                        // e.g. "<base>\Rev_37_Pkg.ini", rather than returned by the PDS call.
                        string pkgDefIni = BradeRelUtils.GetPkgDefIniPath(pkgBaseOutputPath, newRevisions[i]);
                        if (!dws.VerifyPackageFiles(pkgDefIni, selfUpdateIniFile, pkgBaseOutputPath, newRevisions[i]))
                        {
                           // Download Update:
                           if (dws.DownloadAvailablePackage(pkgBaseOutputPath, selfUpdateIniFile, pkgDefIni, newRevisions[i]))
                           {
                              u.Downloaded = Update.UpdateStatus.Successful;
                              u.DownloadedDate = DateTime.Now;
                              // This overload finds the pid file in the revision's folder or
                              // returns the expected "<revision>.pid" path there.
                              u.PidFile = BradeRelUtils.GetPkgPidFile(pkgBaseOutputPath, newRevisions[i], selfUpdateIniFile);
                           }
                           else
                           {
                              u.Downloaded = Update.UpdateStatus.Failed;
                           }
                           // Failed and successful downloads are both added; unlike the
                           // required-update phase, no install status is set here.
                           ul.Add(u);
                        }
                        else
                        {
                           // Files already present count as downloaded, but no DownloadedDate is
                           // set and the update is not added to the list.
                           u.Downloaded = Update.UpdateStatus.Successful;
                           u.PidFile = BradeRelUtils.GetPkgPidFile(pkgBaseOutputPath, newRevisions[i], selfUpdateIniFile);
                        }
                     }
                  }
               }
            }
            Log.Log(LogLevel.Info, "Finished checking for updates...\r\n\r\n\r\n");
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
         }
      }

      private static void UploadLogFiles()
      {
         try
         {
            Log.Log(LogLevel.Info, "Checking for log files to upload...\r\n");
            string selfUpdateIniFile = Environment.GetCommandLineArgs()[Constants.URL_INI_ELEMENT_ID];
            string self_updates_log_file = Environment.GetCommandLineArgs()[Constants.UPDATER_INI_ELEMENT_ID];
            GalleniaLogFileUploader lfu = new GalleniaLogFileUploader();
            string revision = "";
            string logFilePath = "";
            // At most one log is handled per run; the call fills in the revision and the path of
            // the log to send.
            if (lfu.LogNeedsUploading(self_updates_log_file, ref revision, ref logFilePath))
            {
               Update u = UpdateList.GetUpdate(revision, self_updates_log_file);
               // A revision with no record gets a new Update so the upload status has somewhere to
               // go.
               if (u == null)
                  u = new Update(revision, self_updates_log_file);
               // The upload target is read from the self-update ini; on failure only the status
               // changes, so a later "u" run can try the log again.
               if (lfu.UploadLogFile(selfUpdateIniFile, logFilePath))
               {
                  u.LogFileUploaded = Update.UpdateStatus.Successful;
                  u.LogFileUploadedDate = DateTime.Now;
               }
               else
               {
                  u.LogFileUploaded = Update.UpdateStatus.Failed;
               }
            }
            Log.Log(LogLevel.Info, "Finished checking for log files to upload...\r\n\r\n\r\n");
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
         }
      }
   }
}

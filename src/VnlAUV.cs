using System;
using System.IO;
using SelfUpdaterLib;
using VnlUtilsNET;

namespace BradeRel
{
   /// <summary>
   /// Asks the AUV server which revisions of the application's version are available.
   /// </summary>
   class VnlAUV : Loggable
   {
      /// <summary>
      /// Fetches the version's default.txt and appends to revisions each revision above the
      /// self-update ini's CurrentRevision up to MaxRevision that is not in ExcludeRevisions, nor,
      /// with skipDownloadedRevisions, recorded in the updates log as downloaded Successful.
      /// True when revisions holds any.
      /// </summary>
      public bool NewRevisionsExistForDownload(string urlIniFile, bool skipDownloadedRevisions, string updatesLogFile,
         string currentVersion, ref int[] revisions)
      {
         try
         {
            string defaultTxt = Path.Combine(BradeRelUtils.GetPkgBaseOutputPath(), "default.txt");
            if (!BradeRelUtils.DownloadWithRetries(tryNum => BradeRelUtils.GetURL(urlIniFile, true, false, false, 0, ref tryNum),
               urlIniFile, defaultTxt))
            {
               Log.Log(LogLevel.LOGGING_ERROR, "Could not get the available revisions\r\n");
               return false;
            }
            int maxRevision = BradeRelUtils.IfNullI(IniUtils.ReadValue(Constants.URL_INI_SECTION_SELF_UPDATE,
               Constants.URL_INI_KEY_MAX_REVISION, defaultTxt));
            string[] excluded = IniUtils.ReadValue(Constants.URL_INI_SECTION_SELF_UPDATE,
               Constants.URL_INI_KEY_EXCLUDE_REVISIONS, defaultTxt).Split(Constants.EXCL_DELIM.ToCharArray());
            // No copy is kept, so that the next run does not back it up.
            File.Delete(defaultTxt);
            int currentRevision = BradeRelUtils.IfNullI(IniUtils.ReadValue(Constants.URL_INI_SECTION_SELF_UPDATE,
               Constants.URL_INI_KEY_CURRENT_REVISION, urlIniFile));
            for (int revision = currentRevision + 1; revision <= maxRevision; revision++)
            {
               Update u = UpdateList.GetUpdate(currentVersion + "." + revision, updatesLogFile);
               if (Array.Exists(excluded, excludedRevision => BradeRelUtils.IfNullI(excludedRevision) == revision))
                  Log.Log(LogLevel.Info, "Revision " + revision + " is excluded\r\n");
               else if (skipDownloadedRevisions && u != null && u.Downloaded == Update.UpdateStatus.Successful)
                  Log.Log(LogLevel.Info, "Revision " + revision + " is already downloaded\r\n");
               else
                  revisions = BradeRelUtils.AddElementToArray(revisions, revision);
            }
            return revisions != null;
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            return false;
         }
      }
   }
}

using System.IO;
using VnlUtilsNET;

namespace BradeRel
{
   /// <summary>
   /// Fetches package definitions from the PDS server.
   /// </summary>
   class VnlPDS : Loggable
   {
      /// <summary>
      /// Fetches the revision's package definition to GetPkgDefIniPath; true when it arrived.
      /// </summary>
      public bool GetPackageDefinitionForRevision(string basePath, int revisionNum, string urlIniFile)
      {
         return BradeRelUtils.DownloadWithRetries(tryNum => BradeRelUtils.GetURL(urlIniFile, false, true, false, revisionNum, ref tryNum),
            urlIniFile, BradeRelUtils.GetPkgDefIniPath(basePath, revisionNum));
      }

      /// <summary>
      /// Fetches a required update's pkg.ini into its own folder under basePath, the local copy
      /// given back as pkgInfoFile; true when it arrived.
      /// </summary>
      public bool GetPackageDefinitionForRequiredUpdate(string basePath, string requiredUpdate, string urlIniFile, out string pkgInfoFile)
      {
         pkgInfoFile = Path.Combine(Path.Combine(basePath, requiredUpdate), Constants.PKG_INI_FILE);
         string[] pdsURLs = new SelfUpdateURL(urlIniFile).PdsURLs;
         return BradeRelUtils.DownloadWithRetries(
            tryNum => BradeRelUtils.GetRequiredUpdateURL(pdsURLs, urlIniFile, requiredUpdate, Constants.PKG_INI_FILE, tryNum),
            urlIniFile, pkgInfoFile);
      }
   }
}

using System;
using System.IO;
using VnlUtilsNET;

namespace BradeRel
{
   /// <summary>
   /// Checks and fetches from the DWS server the files that a package definition lists:
   /// [Package] NumFiles, [Files] SrcFile_i and Size_i (i from 1).
   /// </summary>
   class VnlDWS : Loggable
   {
      public bool VerifyPackageFiles(string pkgDefIni, string urlIniFile, string basePath, int revisionNum)
      {
         return VerifyFiles(pkgDefIni, GetPackageFolder(basePath, urlIniFile, revisionNum));
      }

      public bool VerifyPackageFiles(string pkgInfoFile, string urlIniFile, string basePath, string requiredUpdate)
      {
         return VerifyFiles(pkgInfoFile, Path.Combine(basePath, requiredUpdate));
      }

      public bool DownloadAvailablePackage(string basePath, string urlIniFile, string pkgDefIni, int revisionNum)
      {
         return DownloadFiles(pkgDefIni, urlIniFile, GetPackageFolder(basePath, urlIniFile, revisionNum),
            (fileName, tryNum) => BradeRelUtils.GetURL(urlIniFile, false, false, true, revisionNum, ref tryNum) + "/" + fileName);
      }

      public bool DownloadAvailablePackage(string basePath, string urlIniFile, string pkgInfoFile, string requiredUpdate)
      {
         string[] dwsURLs = new SelfUpdateURL(urlIniFile).DwsURLs;
         return DownloadFiles(pkgInfoFile, urlIniFile, Path.Combine(basePath, requiredUpdate),
            (fileName, tryNum) => BradeRelUtils.GetRequiredUpdateURL(dwsURLs, urlIniFile, requiredUpdate, fileName, tryNum));
      }

      /// <summary>
      /// The revision's package folder, basePath/Major/Minor/revision: the one GetPkgPidFile searches.
      /// </summary>
      private static string GetPackageFolder(string basePath, string urlIniFile, int revisionNum)
      {
         return Path.Combine(basePath, BradeRelUtils.GetAppendURLString(urlIniFile, false, false, true, false, revisionNum,
            Path.DirectorySeparatorChar.ToString()));
      }

      /// <summary>
      /// True when the definition lists files and each is in the folder at its listed size.
      /// </summary>
      private static bool VerifyFiles(string pkgDefIni, string pkgFolder)
      {
         int numFiles = GetNumFiles(pkgDefIni);
         for (int i = 1; i <= numFiles; i++)
         {
            if (!HasListedSize(pkgDefIni, pkgFolder, i))
               return false;
         }
         return numFiles > 0;
      }

      /// <summary>
      /// Fetches each listed file not yet in the folder at its size; true only when all are.
      /// </summary>
      private static bool DownloadFiles(string pkgDefIni, string urlIniFile, string pkgFolder, Func<string, int, string> fileURL)
      {
         bool allArrived = true;
         int numFiles = GetNumFiles(pkgDefIni);
         for (int i = 1; i <= numFiles; i++)
         {
            if (!HasListedSize(pkgDefIni, pkgFolder, i))
            {
               string fileName = IniUtils.ReadValue(Constants.PKG_INI_SECTION_FILES, Constants.PKG_INI_KEY_SRC_FILE + i, pkgDefIni);
               string targetFile = Path.Combine(pkgFolder, fileName);
               // A copy of the wrong size goes first, rather than being kept as a backup.
               if (File.Exists(targetFile))
                  File.Delete(targetFile);
               allArrived &= BradeRelUtils.DownloadWithRetries(tryNum => fileURL(fileName, tryNum), urlIniFile, targetFile)
                  && HasListedSize(pkgDefIni, pkgFolder, i);
            }
         }
         return allArrived;
      }

      private static int GetNumFiles(string pkgDefIni)
      {
         return BradeRelUtils.IfNullI(IniUtils.ReadValue(Constants.PKG_INI_SECTION_PACKAGE, Constants.PKG_INI_KEY_NUM_FILES, pkgDefIni));
      }

      private static bool HasListedSize(string pkgDefIni, string pkgFolder, int fileNum)
      {
         FileInfo file = new FileInfo(Path.Combine(pkgFolder,
            IniUtils.ReadValue(Constants.PKG_INI_SECTION_FILES, Constants.PKG_INI_KEY_SRC_FILE + fileNum, pkgDefIni)));
         long size = BradeRelUtils.IfNullL(IniUtils.ReadValue(Constants.PKG_INI_SECTION_FILES, Constants.PKG_INI_KEY_FILE_SIZE + fileNum, pkgDefIni));
         if (file.Exists && file.Length == size)
            return true;
         Log.Log(LogLevel.Info, file.FullName + " is missing or not " + size + " bytes\r\n");
         return false;
      }
   }
}

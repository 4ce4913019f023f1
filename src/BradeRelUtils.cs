/*
 * Static helpers for the updater. They parse numbers with a zero fallback, grow int arrays, and
 * build AUV, PDS and DWS URLs from the product and version kept in the ini. They also build
 * package, pid, log and backup paths under the folder of one command-line argument, and run a
 * child process. Most methods catch every exception, log it at Critical and return an empty
 * string, zero, false or a fixed fallback instead of throwing. GetURL and the revision-based
 * GetPkgPidFile reuse GetAppendURLString for the version part of the path. GetRevisionLogFileName
 * chains through GetComputerID, GenerateHTTPID, CleanStringForFileName and GetRandomNumber.
 */
using System;
using System.IO;
using VnlUtilsNET;
using System.Diagnostics;

namespace BradeRel
{
   /// <summary>
   /// Utilities for building update URLs, package paths and file names.
   /// </summary>
   class BradeRelUtils : Loggable
   {
      public static int IfNullI(string value)
      {
         try
         {
            // Convert.ToInt16 limits the result to -32768..32767, so "40000" overflows and the
            // catch turns it into 0, as it does text that is not a number; a null string converts
            // to 0 without throwing.
            return Convert.ToInt16(value);
         }
         catch
         {
            return 0;
         }
      }

      public static long IfNullL(string value)
      {
         try
         {
            // The same as IfNullI but with the full Int64 range; null, non-numeric or out-of-range
            // text gives 0.
            return Convert.ToInt64(value);
         }
         catch
         {
            return 0;
         }
      }

      public static int[] AddElementToArray(int[] array, int value)
      {
         try
         {
            int num = 1;
            // A null array is treated as empty, so the result then holds just the new value.
            if (array != null)
               num = array.Length + 1;
            // A new array is always allocated and the input is left unchanged; e.g. {4,7} plus 9
            // gives a fresh {4,7,9}.
            int[] newarray = new int[num];
            if (array != null)
               Array.Copy(array, newarray, num - 1);
            newarray[num - 1] = value;
            return newarray;
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            // On failure the caller gets back the original array, which may be null.
            return array;
         }
      }

      public static string GetURL(string urlIniFile, bool isAUV, bool isPDS, bool isDWS, int revisionNum, ref int numURL)
      {
         string url;

         try
         {
            // numURL is a caller-held counter of which mirror to try: zero or less starts at URL1,
            // and each later call moves on to the next URLn key.
            if (numURL <= 0)
               numURL = 1;
            else
               numURL++;
            string prefix="";
            // The flags are checked in order AUV, PDS, DWS, so the first true one picks the ini
            // section; with none set the section name is empty.
            if (isAUV)
               prefix = "AUV";
            else if (isPDS)
               prefix = "PDS";
            else if (isDWS)
               prefix = "DWS";
            url = IniUtils.ReadValue(prefix, "URL" + numURL, urlIniFile);
            // A missing URLn past the first falls back to URL1, but numURL keeps its advanced
            // value; a missing URL1 leaves url empty, so the result starts with "/".
            if (url.Length == 0 && numURL > 1)
               url = IniUtils.ReadValue(prefix, "URL" + 1, urlIniFile);
            string appendStr = GetAppendURLString(urlIniFile, isAUV, isPDS, isDWS, true, revisionNum, "/");
            url = url.TrimEnd("/".ToCharArray());
            appendStr = appendStr.TrimStart("/".ToCharArray());
            Log.Log(LogLevel.Info, "GetURL returning: " + url + "/" + appendStr + "\r\n");
            url = url + "/" + appendStr;
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            url = "";
         }
         return url;
      }

      /// <summary>
      /// The URL of a required update's file on the tryNum-th (from 0) of the given mirrors that
      /// are set, taken in turn: mirror/Product/requiredUpdate/fileName.
      /// </summary>
      public static string GetRequiredUpdateURL(string[] urls, string urlIniFile, string requiredUpdate, string fileName, int tryNum)
      {
         // Null slots are dropped so tryNum cycles over set mirrors only, e.g. {a, null, c} with
         // tryNum 3 gives mirrors {a, c} and index 3 % 2 = 1, so c. With no entry set, the modulo
         // divides by zero and the exception reaches the caller.
         string[] mirrors = Array.FindAll(urls, url => url != null);
         return mirrors[tryNum % mirrors.Length].TrimEnd("/".ToCharArray()) + "/"
            + IniUtils.ReadValue("SelfUpdate", "Product", urlIniFile) + "/" + requiredUpdate + "/" + fileName;
      }

      /// <summary>
      /// Downloads with GalleniaFileDownloader, up to NUM_DOWNLOAD_RETRIES tries; urlForTry gives
      /// the URL of each try (from 0), so that each can go to the next mirror.
      /// </summary>
      public static bool DownloadWithRetries(Func<int, string> urlForTry, string urlIniFile, string targetFilePath)
      {
         try
         {
            // One downloader object is reused for every try.
            GalleniaFileDownloader downloader = new GalleniaFileDownloader();
            // Tries stop at the first success; an exception from urlForTry or DownloadFile ends
            // all remaining tries through the catch.
            for (int tryNum = 0; tryNum < Constants.NUM_DOWNLOAD_RETRIES; tryNum++)
            {
               if (downloader.DownloadFile(urlForTry(tryNum), urlIniFile, targetFilePath))
                  return true;
            }
            // Reached only after every try has returned false.
            Log.Log(LogLevel.LOGGING_ERROR, "Could not download " + targetFilePath + "\r\n");
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
         }
         return false;
      }

      public static string GetAppendURLString(string urlIniFile, bool isAUV, bool isPDS, bool isDWS, bool addProduct, int revisionNum, string folderDelim)
      {
         string urlStr;

         try
         {
            string productName = IniUtils.ReadValue("SelfUpdate", "Product", urlIniFile);
            string currentVersion = IniUtils.ReadValue("Application", "Version", urlIniFile);
            // The version is split on dots and only its first two parts are used, e.g. "5.2" gives
            // 5 and 2; a version without a dot makes index 1 throw, and the catch returns "".
            string versionFirst = currentVersion.Split(".".ToCharArray())[0];
            string versionSecond = currentVersion.Split(".".ToCharArray())[1];
            urlStr = String.Empty;
            // An empty delimiter falls back to "/".
            if (folderDelim == "")
               folderDelim = "/";
            if (isAUV)
            {
               if (addProduct)
                  urlStr = productName + folderDelim;
               // With product "P", version 5.2 and "/", this gives "P/5/2/gver/default.txt".
               urlStr = urlStr + versionFirst + folderDelim + versionSecond + folderDelim + "gver" + folderDelim + "default.txt";
            }
            else if (isPDS)
            {
               if (addProduct)
                  urlStr = productName + folderDelim;
               // For revision 37 this gives "P/5/2/37/37pkg.ini", the revision appearing both as
               // folder and file prefix.
               urlStr = urlStr + versionFirst + folderDelim + versionSecond + folderDelim + revisionNum + folderDelim
                  + revisionNum + "pkg.ini";
            }
            else if (isDWS)
            {
               if (addProduct)
                  urlStr = productName + folderDelim;
               // The DWS form is just the revision folder, e.g. "P/5/2/37". If no flag is set, the
               // result stays String.Empty.
               urlStr = urlStr + versionFirst + folderDelim + versionSecond + folderDelim + revisionNum;
            }
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            urlStr = "";
         }
         return urlStr;
      }

      public static string GetPkgDefIniPath(string basePath, int revisionNum)
      {
         try
         {
            // The folder comes from GetPkgBaseOutputPath, e.g. revision 37 gives "<that
            // folder>\Rev_37_Pkg.ini".
            return Path.Combine(GetPkgBaseOutputPath(), GetPkgDefFileName(revisionNum));
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            return "";
         }
      }

      public static string GetPkgBaseOutputPath()
      {
         try
         {
            // The folder holding the file named by the command-line argument at
            // UPDATER_INI_ELEMENT_ID; index 0 of GetCommandLineArgs is the program itself. A bare
            // file name yields an empty directory, making later combined paths relative.
            return Path.GetDirectoryName(Environment.GetCommandLineArgs()[Constants.UPDATER_INI_ELEMENT_ID]);
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            // A missing argument throws IndexOutOfRangeException and lands here with the fixed
            // fallback folder.
            return "C:\\ProgramData";
         }
      }

      public static string GetPkgDefFileName(int revisionNum)
      {
         try
         {
            return "Rev_" + revisionNum +"_Pkg.ini";
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            return "";
         }
      }

      public static string GetBackupName(string path)
      {
         string backupName;
         try
         {
            // The parts are not zero-padded and run day, month, year, 24-hour hour, minute,
            // second, so 14:07:09 adds "14.7.9" before ".bak".
            backupName = path + "_" + DateTime.Now.Day + "."
               + DateTime.Now.Month + "." + DateTime.Now.Year + "."
               + DateTime.Now.Hour + "." + DateTime.Now.Minute + "."
               + DateTime.Now.Second + ".bak";
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            backupName = "";
         }
         return backupName;
      }

      public static string GetPkgPidFile(string basePath, string requiredUpdate)
      {
         string pidFile;

         try
         {
            // Get Install folder:
            string pkgInstallDir = Path.Combine(basePath, requiredUpdate); 
            // Find the *.pid file in the installer directory:
            foreach (string file in Directory.GetFiles(pkgInstallDir))
            {
               // EndsWith is case-sensitive, so ".PID" files are not matched; the first match in
               // GetFiles order wins.
               if (file.EndsWith(".pid"))
               {
                  return file;
               }
            }
            // An existing folder with no .pid file gives an empty string; a missing folder throws,
            // is logged, and also gives empty.
            pidFile = String.Empty;
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            pidFile = String.Empty;
         }
         return pidFile;
      }

      public static string GetPkgPidFile(string basePath, int revisionNum, string urlIniFile)
      {
         string pidFile;

         try
         {
            // Get install folder:
            string pkgInstallDir = Path.Combine(GetPkgBaseOutputPath(),
               GetAppendURLString(urlIniFile, false, false, true, false, revisionNum, "\\"));
            // Find the *.pid file in the installer directory:
            if (Directory.Exists(pkgInstallDir))
            {
               // The folder is base\<major>\<minor>\<revision>, the DWS form of GetAppendURLString
               // without product and with backslashes.
               foreach (string file in Directory.GetFiles(pkgInstallDir))
               {
                  if (file.EndsWith(".pid"))
                  {
                     return file;
                  }
               }
            }
            // When no .pid file is found, the expected path "<folder>\<revision>.pid" is returned
            // whether or not that file exists, e.g. revision 37 gives "...\5\2\37\37.pid".
            pidFile = Path.Combine(Path.Combine(GetPkgBaseOutputPath(), GetAppendURLString(urlIniFile, false, false, true, false, revisionNum, "\\")), revisionNum + ".pid");
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            pidFile = "";
         }
         return pidFile;
      }

      public static string GetRevisionLogFileName(string urlIniFile, string revision)
      {
         string fileName;

         try
         {
            // DateTime.Now.ToString follows the current culture, so the cleaning step removes
            // separators such as ":" and "/" that cannot appear in a file name; a time part
            // "14:07:09" becomes "14_07_09".
            fileName = revision + "_" + GetComputerID(urlIniFile) + "_"
               + CleanStringForFileName(DateTime.Now.ToString()) + ".log";
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            // On failure the name falls back to just the revision plus ".log".
            fileName = revision + ".log";
         }
         return fileName;
      }

      public static string GetComputerID(string urlIniFile)
      {
         try
         {
            string workstationID = IniUtils.ReadValue("HTTPClient", "HTTPID", urlIniFile);
            // With no HTTPID in the ini a new one is generated; it is not written back here, so
            // each such call returns a different ID.
            if (workstationID == "")
            {
               workstationID = GenerateHTTPID();
            }
            return workstationID;
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            return "";
         }
      }

      private static string GenerateHTTPID()
      {
         try
         {
            // A computer name "MY-PC" gives "WEBMYPC" followed by the eight-digit number.
            return "WEB" + CleanStringForFileName(System.Windows.Forms.SystemInformation.ComputerName) + GetRandomNumber();
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            return "";
         }
      }

      private static string CleanStringForFileName(string fileName)
      {
         // The two arrays pair up by index. Underscores are removed first, so only underscores
         // made by later replacements survive; "a_b c:d-e" becomes "ab c:d-e", then "ab_c:d-e",
         // "ab_c:de", "ab_c_de".
         string[] cleanUpCharArray = { "_", " ", "-", "+", "$", ":", "/", "\\" };
         string[] cleanUpReplaceArray = { "", "_", "", "", "", "_", "_", "_" };
         try
         {
            for (int i = 0; i < cleanUpCharArray.Length; i++)
            {
               fileName = fileName.Replace(cleanUpCharArray[i], cleanUpReplaceArray[i]);
            }
            return fileName;
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            // A null input throws inside the loop and is returned as null.
            return fileName;
         }
      }

      private static string GetRandomNumber()
      {
         string randNum;
         try
         {
            // The upper bound of Next is exclusive, so the value lies in 10000000..99999998 and
            // always has eight digits.
            randNum = new Random().Next(10000000, 99999999).ToString();
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            randNum = "1234678";
         }
         return randNum;
      }

      /// <summary>
      /// Blocks until the child exits; no window is shown and start failures are only logged.
      /// True when the child started and exited with 0.
      /// </summary>
      public static bool RunExe(string file, string arg)
      {
         try
         {
            using (Process p = new Process())
            {
               p.StartInfo.FileName = file;
               p.StartInfo.Arguments = arg;
               // Shell execution must be off for CreateNoWindow to take effect; file is then
               // started directly as an executable rather than through a file association.
               p.StartInfo.UseShellExecute = false;
               p.StartInfo.CreateNoWindow = true;
               p.Start();
               p.WaitForExit();
               // ExitCode is read inside the using block, before the Process is disposed.
               return p.ExitCode == 0;
            }
         }
         catch (Exception ex)
         {
            Log.Log(LogLevel.Critical, "Error (" + ex.Source + "): " + ex.Message + "\r\n");
            return false;
         }
      }
   }
}

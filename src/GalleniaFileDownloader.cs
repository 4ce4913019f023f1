using System;
using SelfUpdaterLib;
using System.IO;
using System.Text;
using VnlUtilsNET;
using System.Windows.Forms;

namespace BradeRel
{
    //This class downloads a file by running the external downloader configured in download.ini.
    //The file is only downloaded; installing it is left to an administrator.

    class GalleniaFileDownloader: VnlUtilsNET.Loggable 
    {
        /// <summary>
        /// Returns false rather than throwing on any failure; urlIniFile is not read here.
        /// </summary>
        public bool DownloadFile(string fileURL, string urlIniFile, string targetFilePath)
        {
            try
            {
                // A null path throws here and is caught below, returning false like an empty path.
                if (targetFilePath.Length > 0)
                {
                    Log.Log(LogLevel.LOGGING_VERBOSE, "DownloadFile - targetFilePath=" + targetFilePath + "\r\n");
                    Log.Log(LogLevel.LOGGING_VERBOSE, "DownloadFile - fileURL=" + fileURL + "\r\n");
                    string directory = Path.GetDirectoryName(targetFilePath);
                    string fileName = Path.GetFileName(targetFilePath);

                    //Make sure the target directory exists; back up an existing file
                    if (!Directory.Exists(directory))
                    {
                        Log.Log(LogLevel.LOGGING_VERBOSE, "DownloadFile - creating folder " + directory + "\r\n");
                        Directory.CreateDirectory(directory);
                    }
                    else if (File.Exists(targetFilePath))
                    {
                        //Backup the file we are updating
                        Log.Log(LogLevel.LOGGING_VERBOSE, "DownloadFile - backing up " + targetFilePath + "\r\n");
                        // Backup happens only when the folder already existed; a newly created
                        // folder cannot hold an old copy. The file is moved aside, so that only a
                        // new download passes the check below.
                        File.Move(targetFilePath, BradeRelUtils.GetBackupName(targetFilePath));
                    }
                    //Build the command to run the downloader
                    string iniPath = Path.Combine(Application.StartupPath, "download.ini");
                    string downloadOptions = IniUtils.ReadValue("Options", "CmdLine", iniPath);
                    // CmdLine is a format string: {0} becomes the target path and {1} the escaped
                    // URL, so a template without those placeholders drops them and braces in it
                    // must be doubled.
                    downloadOptions = string.Format(downloadOptions, targetFilePath, EscapeUrlForCommandLine(fileURL));
                    string downloadEXE = IniUtils.ReadValue("Options", "Exe", iniPath);
                    // In Exe, {0} is the application folder and {1} the Windows system folder,
                    // letting the ini point at a downloader in either place.
                    downloadEXE = string.Format(downloadEXE, Application.StartupPath, Environment.GetFolderPath(Environment.SpecialFolder.System));

                    //Run the downloader to download the file
                    BradeRelUtils.RunExe(downloadEXE, downloadOptions);

                    //Verify the file is downloaded
                    return VerifyFileDownloaded(targetFilePath);
                }
                else
                {
                    Log.Log(LogLevel.LOGGING_ERROR, "DownloadFile - targetFilePath length is 0 for URL " + fileURL + "\r\n");
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Log(LogLevel.LOGGING_WARNING, "Error (" + e.Source + "): " + e.Message + "\r\n");
                return false;
            }
        }

        //Percent-encodes quotes, whitespace and control characters so the URL stays a single argument.
        private static string EscapeUrlForCommandLine(string url)
        {
            StringBuilder sb = new StringBuilder(url.Length);
            foreach (char c in url)
            {
                // For example a space becomes %20 and a quote %22, while other characters pass
                // unchanged.
                if (c == '"' || char.IsWhiteSpace(c) || char.IsControl(c))
                {
                    sb.Append(Uri.EscapeDataString(c.ToString()));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        //This method just checks to see if the file exists.
        //It does no error checking to see if the file is complete.
        private static bool VerifyFileDownloaded(string targetFilePath)
        {
            try
            {
                bool rval = File.Exists(targetFilePath);
                Log.Log(LogLevel.LOGGING_VERBOSE, "VerifyFileDownloaded returning " + rval + "\r\n");
                return rval;
            }
            catch (Exception e)
            {
                Log.Log(LogLevel.LOGGING_WARNING, "Error (" + e.Source + "): " + e.Message + "\r\n");
                return false;
            }
        }
    }
}

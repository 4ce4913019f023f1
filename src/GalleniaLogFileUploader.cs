using System;
using System.IO;
using SelfUpdaterLib;
using VnlUtilsNET;
using System.Windows.Forms;

namespace BradeRel
{
    //This class uploads a log file to an HTTP server via the external upload
    //program configured in upload.ini.
	class GalleniaLogFileUploader: VnlUtilsNET.Loggable
	{
        //This checks the update list to see if there are any log files
        //for a program that has been updated that have not been uploaded. Once it finds
        //one it returns the path to the log file to be uploaded and also the revision number.
        public bool LogNeedsUploading(string updateIniFile, ref string revision, ref string logFilePath)
        {
            try
            {
                UpdateList updateList = new UpdateList(updateIniFile);

                foreach (Update update in updateList)
                {
                    // Logs are picked in update list order, one per call, so the caller repeats
                    // the call to reach later ones; a log already uploaded Successful is passed over.
                    if (update.LogFile != "" && update.LogFileUploaded != Update.UpdateStatus.Successful)
                    {
                        // The section name is returned as the revision.
                        revision = update.Section;
                        logFilePath = update.LogFile;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Log.Log(LogLevel.LOGGING_WARNING, "Error (" + e.Source + "): " + e.Message + "\r\n");
                return false;
            }
         }

        //This just builds the upload command and launches it so the log file is uploaded.
        public bool UploadLogFile(string urlIniFile, string logFilePath)
        {
            try
            {
                //Only the first upload URL from the ini file is used
                string logFileServer = IniUtils.ReadValue("LF", "URL1", urlIniFile);
                string httpID = BradeRelUtils.GetComputerID(urlIniFile);
                string securityKey = IniUtils.ReadValue("HTTPClient", "SecurityKey", urlIniFile);
                //Make sure neither the server nor the file to upload are missing
                if (logFilePath != "" && logFileServer != "")
                {
                    //Upload the file to logFileServer.
                    return HTTPPostFile(Directory.GetParent(urlIniFile).ToString(), httpID, logFileServer, logFilePath, Path.GetFileName(logFilePath), securityKey, Directory.GetParent(logFilePath).ToString(), "Logs\\Updates");
                }
                return false;
            }
            catch (Exception e)
            {
                Log.Log(LogLevel.LOGGING_WARNING, "Error (" + e.Source + "): " + e.Message + "\r\n");
                return false;
            }
		}

        // Use the configured upload program to upload a file
        private bool HTTPPostFile(string uploadExeLoc, string HTTPID, string HTTPServer, string postFilePath, string postFileName, string securityKey, string pathToPostFrom, string subFolder)
        {
            try
            {
                // The security key travels in the query string, so it is masked in the logged copy
                // below.
                string postURL = HTTPServer + "?HTTPID=" + Uri.EscapeDataString(HTTPID.ToUpper()) + "&FN=" + Uri.EscapeDataString(postFileName) + 
                    "&ID=" + Uri.EscapeDataString(securityKey) + "&SF=" + Uri.EscapeDataString(subFolder);
                string loggedURL = HTTPServer + "?HTTPID=" + Uri.EscapeDataString(HTTPID.ToUpper()) + "&FN=" + Uri.EscapeDataString(postFileName) +
                    "&ID=***&SF=" + Uri.EscapeDataString(subFolder);
                Log.Log(LogLevel.LOGGING_VERBOSE, "URL for post: " + loggedURL);
                string iniPath = Path.Combine(Application.StartupPath, "upload.ini");
                string uploadOptions = IniUtils.ReadValue("Options", "CmdLine", iniPath);
                // In CmdLine, {0} is the full local file path and {1} the post URL; literal braces
                // must be doubled.
                uploadOptions = string.Format(uploadOptions, Path.Combine(pathToPostFrom, postFileName), postURL);
                string uploadEXE = IniUtils.ReadValue("Options", "Exe", iniPath);
                // As with the downloader, {0} is the application folder and {1} the system folder.
                uploadEXE = string.Format(uploadEXE, Application.StartupPath, Environment.GetFolderPath(Environment.SpecialFolder.System));
                return BradeRelUtils.RunExe(uploadEXE, uploadOptions);
            }
            catch
            {
                return false;
            }
        }
	}
}

using System;
using System.Globalization;
using VnlUtilsNET;

namespace SelfUpdaterLib
{
   /// <summary>
   /// One update recorded in the updates log file, an ini file with one section per update. Each
   /// value is read from that section and written to it as soon as it is set.
   /// </summary>
   public class Update
   {
      /// <summary>
      /// NotRecorded is what a value never set reads as.
      /// </summary>
      public enum UpdateStatus
      {
         NotRecorded,
         Successful,
         Failed,
         Pending,
         UPTODATE
      }

      private string updatesLogFile;

      public Update(string name, string updatesLogFile)
      {
         Section = name;
         this.updatesLogFile = updatesLogFile;
      }

      public string Section { get; private set; }

      public string LogFile
      {
         get { return Read("LogFile"); }
         set { Write("LogFile", value); }
      }

      public string PidFile
      {
         get { return Read("PidFile"); }
         set { Write("PidFile", value); }
      }

      public UpdateStatus Downloaded
      {
         get { return ReadStatus("Downloaded"); }
         set { Write("Downloaded", value.ToString()); }
      }

      public UpdateStatus Installed
      {
         get { return ReadStatus("Installed"); }
         set { Write("Installed", value.ToString()); }
      }

      public UpdateStatus LogFileUploaded
      {
         get { return ReadStatus("LogFileUploaded"); }
         set { Write("LogFileUploaded", value.ToString()); }
      }

      public DateTime DownloadedDate
      {
         get { return ReadDate("DownloadedDate"); }
         set { Write("DownloadedDate", value.ToString("s")); }
      }

      public DateTime LogFileUploadedDate
      {
         get { return ReadDate("LogFileUploadedDate"); }
         set { Write("LogFileUploadedDate", value.ToString("s")); }
      }

      private string Read(string key)
      {
         return IniUtils.ReadValue(Section, key, updatesLogFile);
      }

      private void Write(string key, string value)
      {
         IniUtils.WriteValue(Section, key, value, updatesLogFile);
      }

      private UpdateStatus ReadStatus(string key)
      {
         UpdateStatus status;
         Enum.TryParse(Read(key), out status);
         return status;
      }

      private DateTime ReadDate(string key)
      {
         DateTime date;
         DateTime.TryParse(Read(key), CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
         return date;
      }
   }
}

using System;
using System.IO;

namespace VnlUtilsNET
{
   /// <summary>
   /// A text log: each line carries the time and its level, and only lines at or above Level
   /// are written.
   /// </summary>
   public class LogFile
   {
      private StreamWriter writer;

      /// <summary>
      /// The threshold; lines less severe than it are dropped.
      /// </summary>
      public LogLevel Level = LogLevel.Info;

      /// <summary>
      /// Creates the log's folder. append keeps what the file already holds (the monthly log);
      /// autoFlush writes each line at once, so a run that ends without Close still leaves it.
      /// </summary>
      public LogFile(string path, bool append, bool autoFlush)
      {
         Directory.CreateDirectory(Path.GetDirectoryName(path));
         writer = new StreamWriter(path, append);
         writer.AutoFlush = autoFlush;
      }

      public void Log(LogLevel level, string text)
      {
         if (level <= Level)
         {
            writer.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + ": " + text
               + (text.EndsWith("\n") ? "" : "\r\n"));
         }
      }

      public void Close()
      {
         writer.Close();
      }
   }
}

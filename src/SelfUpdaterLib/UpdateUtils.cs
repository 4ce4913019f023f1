using System;
using VnlUtilsNET;

namespace SelfUpdaterLib
{
   public static class UpdateUtils
   {
      /// <summary>
      /// Sets the log's threshold from [SelfUpdate] LogLevel of the self-update ini, a LogLevel
      /// name such as Info or LOGGING_VERBOSE; Info when it is absent or unknown.
      /// </summary>
      public static void SetLogLevel(LogFile log, string iniFile)
      {
         LogLevel level;
         if (!Enum.TryParse(IniUtils.ReadValue("SelfUpdate", "LogLevel", iniFile), true, out level))
            level = LogLevel.Info;
         log.Level = level;
      }
   }
}

namespace VnlUtilsNET
{
   /// <summary>
   /// Log levels, most severe first: a log keeps the lines at or above its threshold.
   /// </summary>
   public enum LogLevel
   {
      Critical,
      LOGGING_ERROR,
      LOGGING_WARNING,
      Info,
      LOGGING_VERBOSE
   }
}

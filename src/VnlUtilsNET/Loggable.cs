namespace VnlUtilsNET
{
   /// <summary>
   /// Base class of every class that logs: they all share the one log that Program opens.
   /// </summary>
   public class Loggable
   {
      public static LogFile Log;
   }
}

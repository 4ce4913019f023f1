using System.Collections;
using System.Collections.Generic;
using VnlUtilsNET;

namespace SelfUpdaterLib
{
   /// <summary>
   /// The updates recorded in an updates log file, in file order; a missing file is an empty list.
   /// </summary>
   public class UpdateList : IEnumerable<Update>
   {
      private List<Update> updates = new List<Update>();
      private string updatesLogFile;

      public UpdateList(string updatesLogFile)
      {
         this.updatesLogFile = updatesLogFile;
         foreach (string section in IniUtils.ReadSectionNames(updatesLogFile))
            updates.Add(new Update(section, updatesLogFile));
      }

      /// <summary>
      /// Records the update, with its download status, in this list's file.
      /// </summary>
      public void Add(Update update)
      {
         updates.Add(update);
         IniUtils.WriteValue(update.Section, "Downloaded", update.Downloaded.ToString(), updatesLogFile);
      }

      /// <summary>
      /// The update recorded under that name, or null.
      /// </summary>
      public static Update GetUpdate(string name, string updatesLogFile)
      {
         foreach (Update update in new UpdateList(updatesLogFile))
         {
            if (string.Equals(update.Section, name, System.StringComparison.OrdinalIgnoreCase))
               return update;
         }
         return null;
      }

      public IEnumerator<Update> GetEnumerator()
      {
         return updates.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }
}

using System;
using System.Collections.Generic;
using System.IO;

namespace VnlUtilsNET
{
   /// <summary>
   /// Reads and writes "key=value" lines under "[Section]" headers; section and key names are
   /// matched without regard to case.
   /// </summary>
   public static class IniUtils
   {
      /// <summary>
      /// The trimmed value, or "" when the file, section or key is missing.
      /// </summary>
      public static string ReadValue(string section, string key, string file)
      {
         if (!File.Exists(file))
            return "";
         string currentSection = null;
         foreach (string line in File.ReadAllLines(file))
         {
            currentSection = SectionName(line) ?? currentSection;
            if (SameName(currentSection, section) && SameName(KeyName(line), key))
               return line.Substring(line.IndexOf('=') + 1).Trim();
         }
         return "";
      }

      /// <summary>
      /// Sets the key, adding the file, section or key as needed; the rest of the file is kept.
      /// </summary>
      public static void WriteValue(string section, string key, string value, string file)
      {
         List<string> lines = new List<string>();
         if (File.Exists(file))
            lines.AddRange(File.ReadAllLines(file));
         string currentSection = null;
         int keyLine = -1;
         // Where a new key goes: after the last entry of the section.
         int insertAt = -1;
         for (int i = 0; i < lines.Count; i++)
         {
            currentSection = SectionName(lines[i]) ?? currentSection;
            if (!SameName(currentSection, section))
               continue;
            if (keyLine < 0 && SameName(KeyName(lines[i]), key))
               keyLine = i;
            if (lines[i].Trim().Length > 0)
               insertAt = i + 1;
         }
         if (keyLine >= 0)
            lines[keyLine] = key + "=" + value;
         else
         {
            if (insertAt < 0)
            {
               lines.Add("[" + section + "]");
               insertAt = lines.Count;
            }
            lines.Insert(insertAt, key + "=" + value);
         }
         File.WriteAllLines(file, lines.ToArray());
      }

      /// <summary>
      /// The names of the file's sections in file order; none when the file is missing.
      /// </summary>
      internal static List<string> ReadSectionNames(string file)
      {
         List<string> sections = new List<string>();
         if (File.Exists(file))
         {
            foreach (string line in File.ReadAllLines(file))
            {
               if (SectionName(line) != null)
                  sections.Add(SectionName(line));
            }
         }
         return sections;
      }

      private static string SectionName(string line)
      {
         string t = line.Trim();
         return t.StartsWith("[") && t.EndsWith("]") ? t.Substring(1, t.Length - 2).Trim() : null;
      }

      private static string KeyName(string line)
      {
         int equals = line.IndexOf('=');
         return equals > 0 && SectionName(line) == null ? line.Substring(0, equals).Trim() : null;
      }

      private static bool SameName(string a, string b)
      {
         return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
      }
   }
}

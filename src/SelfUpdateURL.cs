using VnlUtilsNET;

namespace BradeRel
{
   /// <summary>
   /// Holds up to three URLs per service; unset slots stay null, so callers must skip null entries.
   /// </summary>
   public class SelfUpdateURL
   {
      private const int maxUrls = 3;
      // AUV:
      string[] auvUrls = new string[maxUrls];
      // DWS:
      string[] dwsUrls = new string[maxUrls];
      // PDS:
      string[] pdsUrls = new string[maxUrls];

      /// <summary>
      /// Reads the AUV, PDS and DWS URL(s) from the given ini file.
      /// </summary>
      /// <param name="iniFile">Path of the ini file holding the URLs.</param>
      public SelfUpdateURL(string iniFile)
      {
         // A missing ini file leaves all three arrays full of nulls rather than throwing.
         if (System.IO.File.Exists(iniFile))
         {
            // Read AUV Url:
            string url;
            for (int i=0; i<maxUrls; i++)
            {
               // Keys are 1-based (URL1..URL3) while the array is 0-based, so a gap in the ini
               // leaves a null at that index.
               url = IniUtils.ReadValue("AUV", "URL" + (i+1), iniFile);
               if (url.Length > 0)
               {
                  auvUrls[i] = url;
               }
            }
            // PDS:
            for (int i = 0; i < maxUrls; i++)
            {
               url = IniUtils.ReadValue("PDS", "URL" + (i + 1), iniFile);
               if (url.Length > 0)
               {
                  pdsUrls[i] = url;
               }
            }
            // DWS:
            for (int i = 0; i < maxUrls; i++)
            {
               url = IniUtils.ReadValue("DWS", "URL" + (i + 1), iniFile);
               if (url.Length > 0)
               {
                  dwsUrls[i] = url;
               }
            }
         }
      }

      /// <summary>
      /// The array itself is returned, so callers can change the stored URLs.
      /// </summary>
      public string[] AuvURLs
      { get { return auvUrls; } }

      public string[] PdsURLs
      { get { return pdsUrls; } }

      public string[] DwsURLs
      { get { return dwsUrls; } }
   }
}

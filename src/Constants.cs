/*
 * Holds the fixed names, delimiters, flags, limits and action codes that other code refers to by
 * name instead of repeating the literal values.
 */
using System;
using System.Runtime.InteropServices;

namespace BradeRel
{
    
    /// <summary>
    /// ComVisible(false) keeps this type out of COM type information even when the assembly as a
    /// whole is exposed to COM.
    /// </summary>
    [ComVisible(false)]
	public class Constants
	{
		/// <summary>
		/// Holds a single double-quote character.
		/// </summary>
		public const string QUOTE = "\"";
		public const string PKG_INI_FILE = "pkg.ini";

		/// <summary>
		/// Has the same text as INI_SECTION_OPTIONS, so both constants name an "Options" section.
		/// </summary>
		public const string PKG_INI_SECTION_GENERAL_OPTIONS = "Options";
		public const string PKG_INI_SECTION_PACKAGE = "Package";
		public const string PKG_INI_SECTION_FILES = "Files";

		public const string PKG_INI_KEY_FILE_DELIM = "FileDelim";
		public const string PKG_INI_KEY_REVISION = "Revision";
		public const string PKG_INI_KEY_NUM_FILES = "NumFiles";
		public const string PKG_INI_KEY_NUM_PKG_FILES = "NumPkgFiles";
		/// <summary>
		/// These six key names end in an underscore, unlike the count keys above, so they read as
		/// prefixes rather than whole key names.
		/// </summary>
		public const string PKG_INI_KEY_SRC_FILE = "SrcFile_";
		public const string PKG_INI_KEY_TGT_FILES = "TgtFiles_";
		public const string PKG_INI_KEY_FILE_SIZE = "Size_";
		public const string PKG_INI_KEY_MODIFIED_DATE = "ModDate_";
		public const string PKG_INI_KEY_PKG_FILE = "PkgFile_";
		public const string PKG_INI_KEY_DO_UNPKG_FILE = "UnpkgFile_";

		public const string URL_INI_SECTION_SELF_UPDATE = "SelfUpdate";
		public const string URL_INI_SECTION_APPLICATION = "Application";

		public const string URL_INI_KEY_VERSION = "Version";
		public const string URL_INI_KEY_PRODUCT = "Product";
        
		public const string URL_INI_KEY_CURRENT_REVISION = "CurrentRevision";
		public const string URL_INI_KEY_MAX_REVISION = "MaxRevision";
		public const string URL_INI_KEY_EXCLUDE_REVISIONS = "ExcludeRevisions";
		public const string URL_INI_KEY_REQUIRED_UPDATES = "RequiredUpdates";

		public const string URL_INI_SECTION_AUV = "AUV";
		public const string URL_INI_SECTION_PDS = "PDS";
		public const string URL_INI_SECTION_DWS = "DWS";
		public const string URL_INI_SECTION_LOG_FILE = "LF";
		public const string URL_INI_KEY_URL = "URL";
        
		public const string URL_INI_SECTION_HTTP_CLIENT = "HTTPClient";
		public const string URL_INI_KEY_HTTP_ID = "HTTPID";
		public const string URL_INI_KEY_SECURITY_KEY = "SecurityKey";

		public const string INI_FILE_DOWNLOAD_SETTINGS = "download.ini";
		public const string INI_FILE_UPLOAD_SETTINGS = "upload.ini";
		public const string INI_SECTION_OPTIONS = "Options";
		public const string INI_KEY_EXE = "Exe";
		public const string INI_KEY_CMD_LINE = "CmdLine";

		/// <summary>
		/// URL paths use a forward slash while file system paths use a backslash, so the two
		/// separators are not interchangeable.
		/// </summary>
		public const string URL_FOLDER_DELIM = "/";
		public const string FILE_SYS_FOLDER_DELIM = "\\";
		public const int NUM_DOWNLOAD_RETRIES = 5;

		public const string EXCL_DELIM = ",";
		public const int SECONDS_MOD_FILE_DIFF = 5;
		/// <summary>
		/// The flags are lowercase words, not booleans.
		/// </summary>
		public const string FLAG_YES = "yes";
		public const string FLAG_NO = "no";

		// action constants
		public const int ACTION_ELEMENT_ID = 1;
		/// <summary>
		/// With ACTION_ELEMENT_ID above, the ids 1, 2 and 3 are distinct, so each element can be
		/// told apart by number alone.
		/// </summary>
		public const int UPDATER_INI_ELEMENT_ID = 2;
		public const int URL_INI_ELEMENT_ID = 3;
		/// <summary>
		/// Action codes are single lowercase letters, each different from the others.
		/// </summary>
		public const string ACTION_DOWNLOAD = "d";
		public const string ACTION_UPLOAD = "u";
		public const string ACTION_REQUIRED = "r";
       
		public const string LOG_FILE_FOLDER_NAME = "Logs";
       
		public const string HTTP_ID_DEFAULT_PREFIX = "WEB";
	}
}

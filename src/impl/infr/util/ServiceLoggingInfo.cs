/*
 * Collects service-logging settings from name/value properties under "Logging.": an on/off switch,
 * a folder choice, and a rotation size and backup count. Unknown names and numbers that fail to
 * parse are ignored, so the defaults of off, 2 MB and three backups stay. The folder is resolved
 * lazily: unless "temp" or "home" was chosen, the first call to loggingFilePath picks a Talrotro
 * log folder under the temp path if it exists, or else the temp path itself, and keeps that
 * answer.
 */
namespace Talrotrolp.Bravelor.impl.infr.util
{
    using System;
    using System.IO;
    using Path = System.IO.Path;

    internal class ServiceLoggingInfo
    {
        private const int    MB = 1024 * 1024; // 1 MB
        private const string NameStart = "Logging.";
        private const string FilePath = "FilePath";
        private const string FolderTalrotro = "talrotro";
        private const string FolderTemp = "temp";
        private const string FolderHome = "home";
        private const string Rotation = "Rotation.";
        private const string Enabled = "Enabled";  
        private const string LogFileSize = "LogFileSize";
        private const string MaxNumBackups = "MaxNumBackups";

        private bool    d_serviceLoggingEnabled = false;
        private string  d_loggingFilePath = null;
        private int     d_rotationLogFileSize = 2 * MB;
        private int     d_rotationMaxNumBackups = 3;

        public void setPropery(string name, string value)
        {
            // Check if this is a logging property
            if (!name.StartsWith(NameStart)) {
                return;
            }

            // For "Logging.Rotation.MaxNumBackups" this leaves "Rotation.MaxNumBackups", and the
            // rotation prefix is stripped below; names are matched case-sensitively with
            // CompareTo.
            string propertyName = name.Substring(NameStart.Length);

            // Enabled
            if (propertyName.CompareTo(Enabled) == 0) {
                setServiceLoggingEnabled(value);
                return;
            }

            // FilePath            
            if (propertyName.CompareTo(FilePath) == 0)
            {
                setLoggingFilePath(value);
                return;
            }

            // Rotation
            if (propertyName.StartsWith(Rotation)) {
                propertyName = propertyName.Substring(Rotation.Length);
                
                // LogFileSize
                if (propertyName.CompareTo(LogFileSize) == 0) {
                    setRotationLogFileSize(value);
                    return;
                }

                // MaxNumBackups
                if (propertyName.CompareTo(MaxNumBackups) == 0) {
                    setRotationMaxNumBackups(value);
                    return;
                }
            }
        }

        private void setLoggingFilePath(string value)
        {
            // "talrotro" leaves the path null so loggingFilePath() resolves it lazily; unrecognised
            // values likewise leave the path unchanged.
            if(value.CompareTo(FolderTalrotro) == 0)
            {
                return;
            }

            if (value.CompareTo(FolderTemp) == 0)
            {
                d_loggingFilePath = getTempFolder();
                return;
            }

            if (value.CompareTo(FolderHome) == 0)
            {
                d_loggingFilePath = getHomeFolder();
                return;
            }
        }

        private static string getTalrotroFolder()
        {
            // With a temp path that ends in a separator, the candidate is that path plus
            // "Talrotro", a separator and "Log".
            String folderPath = getTempFolder();

            String talrotroPath =
                    folderPath + "Talrotro" + Path.DirectorySeparatorChar + "Log";

            DirectoryInfo logFolder = new DirectoryInfo(talrotroPath);

            // The existing folder is returned with a trailing separator, the same form as the temp
            // path returned otherwise.
            if (logFolder.Exists) {
                return talrotroPath + Path.DirectorySeparatorChar;
            }
            else {
                return folderPath;
            }
        }

        private static string getTempFolder()
        {
            string folderPath = Path.GetTempPath();

            // An empty string stands for no folder; because it is not null, loggingFilePath will
            // not try to resolve the path again.
            if (null == folderPath) {
                return "";
            }

            if (0 == folderPath.Length) {
                return "";
            }

            // Makes sure of a trailing separator so that a file name can be appended directly.
            if (folderPath[folderPath.Length - 1] != Path.DirectorySeparatorChar) {
                folderPath += Path.DirectorySeparatorChar;
            }

            return folderPath;
        }

        private static string getHomeFolder()
        {
            // The home folder comes from the USERPROFILE environment variable; where that is unset
            // or empty, the path becomes "".
            string folderPath = Environment.GetEnvironmentVariable("USERPROFILE");

            if (null == folderPath) {
                return "";
            }

            if (0 == folderPath.Length) {
                return "";
            }

            if (folderPath[folderPath.Length - 1] != Path.DirectorySeparatorChar) {
                folderPath += Path.DirectorySeparatorChar;
            }

            return folderPath;
        }
               
        private void setServiceLoggingEnabled(string enabled)
        {
            // Only the exact text "true" turns logging on; "True", "1" or any other value turns it
            // off.
            d_serviceLoggingEnabled = (enabled.CompareTo("true") == 0) ? 
                                           true : false;

        }
        private void setRotationLogFileSize(string fileSize)
        {
            try {
                // "5MB" gives 5 × 1048576 = 5242880 bytes, while a plain number such as "500000"
                // is taken as bytes; a value that fails to parse leaves the previous size.
                if (fileSize.EndsWith("MB")) {
                    d_rotationLogFileSize = MB * Int32.Parse(fileSize.Substring(0,fileSize.IndexOf("MB")));
                } else {
                    d_rotationLogFileSize = Int32.Parse(fileSize);
                }
            }
            catch (Exception) {}
        }

        private void setRotationMaxNumBackups(string backupNum)
        {
            try {
                // A non-numeric value keeps the previous count.
                d_rotationMaxNumBackups = Int32.Parse(backupNum);
            }
            catch (Exception) {}
        }

        public bool serviceLoggingEnabled()
        {
            return d_serviceLoggingEnabled;
        }        
        
        public int rotationLogFileSize()
        {
            return d_rotationLogFileSize;
        }        

        public int rotationMaxNumBackups()
        {
            return d_rotationMaxNumBackups;
        }

        public string loggingFilePath()
        {
            // The path is resolved once and cached, so a log folder created after the first call
            // is not picked up.
            if (null == d_loggingFilePath)
            {
                d_loggingFilePath = getTalrotroFolder();
            }

            return d_loggingFilePath;
        }
    }
}

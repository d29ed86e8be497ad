/*
 * Describes one database file in a shared per-machine data folder and resolves that folder once.
 * UserDataPath reads a registry value on first use, falls back to a folder under the common
 * application data path, and caches the answer for the process. CheckPath creates the folder when
 * needed. Each instance holds only a full file path, and Name, Exists and IsValid are worked out
 * from it each time they are read.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace MobileNfcReader.Gui.Models
{
    /// <summary>
    /// Constants of a local MobileNfcReader installation.
    /// </summary>
    public class Installation
    {
        /// <summary>
        /// Fallback value pointing to the user documents folder of this installation.
        /// </summary>
        public static string DEFAULT_USER_DATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valnemex", App.ApplicationPath);
        /// <summary>
        /// The default name of a new installation.
        /// </summary>
        public static string DEFAULTNAME = "Default";
        /// <summary>
        /// The database file extension.
        /// </summary>
        public static string SUFFIX = ".sqlite";
        /// <summary>
        /// The user document folder containing databases of this installation.
        /// </summary>
        public static string UserDataPath
        {
            get
            {
                if (BackingFieldUserDataPath == null)
                {
                    // The default is assigned before the lookup, so any failure below still leaves
                    // a usable path.
                    BackingFieldUserDataPath = DEFAULT_USER_DATA_PATH;
                    try
                    {
                        // GetValue returns null when the key is missing and the given default when
                        // only the value is missing; a non-string value is ignored, and any
                        // exception keeps the default already assigned.
                        var result = Microsoft.Win32.Registry.GetValue(string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\valnemex\{0}", App.ApplicationPath), "UserDataPath", DEFAULT_USER_DATA_PATH);
                        if (result != null && result is string)
                            BackingFieldUserDataPath = (string)result;
                    }
                    catch
                    {
                        //keep default, if an error occurs
                    }
                }
                return BackingFieldUserDataPath;
            }
        }
        private static string BackingFieldUserDataPath = null;
        /// <summary>
        /// Checks the user document folder exists. Tries to create it if it doesn't.
        /// </summary>
        /// <returns>False if the folder is not ready.</returns>
        public static bool CheckPath()
        {
            // Returns true when the folder already exists or was created; any error while creating
            // it yields false instead of an exception.
            if (!Directory.Exists(UserDataPath))
            {
                try
                {
                    Directory.CreateDirectory(UserDataPath);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The database path of this installation. Does not have to exist. Contains database name.
        /// </summary>
        public string InstallationPath { get; private set; }
        /// <summary>The installation name. The database file name without suffix.</summary>
        public string Name { get { return Path.GetFileNameWithoutExtension(InstallationPath); } }
        /// <summary>True if the datbase exists.</summary>
        public bool Exists
        {
            get
            {
                return File.Exists(InstallationPath);
            }
        }
        /// <summary>
        /// Specifies whether this is a valid installation folder. The file name can point to a disrupting database.
        /// </summary>
        public bool IsValid
        {
            get
            {
                //filename can refer to a disrupting database, if none of these hold
                if (Path.GetExtension(InstallationPath) != SUFFIX) return false;
                // This is an exact string match, so a file directly inside the data folder passes,
                // while one in a subfolder or under a path spelled differently, for example with a
                // trailing separator, fails.
                if (Path.GetDirectoryName(InstallationPath) != UserDataPath) return false;
                return true;
            }
        }
        /// <summary>
        /// Creates a local default installation.
        /// </summary>
        public Installation()
        {
            // For a data folder D, the default installation is D\Default.sqlite.
            InstallationPath = Path.Combine(UserDataPath, DEFAULTNAME + SUFFIX);
        }
        /// <summary>
        /// Creates a new local installation with given file name.
        /// </summary>
        /// <param name="installationPath">A full path.</param>
        public Installation(string installationPath)
        {
            // The path is taken as given; IsValid tells whether it lies in the data folder with
            // the right suffix.
            InstallationPath = installationPath;
        }
        // Use name for visual identification.
        public override string ToString()
        {
            return Name;
        }
    }
}

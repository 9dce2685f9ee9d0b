/*
 * Stores and reloads the last raw input text of a named reader in one file under the raw data
 * directory, reporting failures through the inherited logging.
 */
using System;
using System.IO;

using CYRORIO.Plugin.Commands;

using CYRORIO.Plugins.CommonDefines;

namespace CYRORIO.Root
{
    public class RawSaver : Common
    {
        public string Path { get; internal set; }
        /// <summary>
        /// The file name is the reader name plus "_raw_.txt", e.g. "A" gives "A_raw_.txt" inside
        /// CommonPaths.RawDir.
        /// </summary>
        public RawSaver(Common parent, string readerName) : base(parent)
        {
            Path = System.IO.Path.Combine(CommonPaths.RawDir, readerName + "_raw_.txt");

        }

        /// <summary>
        /// Overwrites any earlier content; returns false and logs when the write fails.
        /// </summary>
        public bool Save(string lastInitialData)
        {
            try
            {
                File.WriteAllText(Path, lastInitialData);
                return true;
            }
            catch (Exception ex)
            { 
                Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Returns null when the file does not exist or cannot be read.
        /// </summary>
        public string Load()
        {
            string result = null;
            try
            {
                if (File.Exists(Path))
                {
                    result = File.ReadAllText(Path);
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
            return result;
        }
    }
}

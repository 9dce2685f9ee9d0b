/*
 * Returns the total size in bytes of the files directly inside /private/var/vm, not counting
 * subdirectories. Files that can't be measured are skipped, and any failure to list the directory
 * returns 0, the same result as an empty folder.
 */
using System.IO;

namespace CYRORIO.macOS.Common
{
    public class VirtualMemoryReader
    {
        public long Read()
        {
            try
            {
                string[] files = Directory.GetFiles("/private/var/vm");
                long sizesFiles = 0;
                foreach (string file in files)
                {
                    try
                    {
                        long len = new FileInfo(file).Length;
                        sizesFiles += len;
                    }
                    catch
                    {
                        continue;
                    }
                }
                return sizesFiles;
            }
            catch { }
            return 0;
        }
    }
}

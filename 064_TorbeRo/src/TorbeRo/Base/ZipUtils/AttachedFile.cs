/*
 * Describes a file to be added to an archive or attachment: its source path, the entry name used
 * inside, defaulting to the file's own name, its modification time and whether it is deleted
 * afterwards.
 */
using System;
using System.IO;

namespace TorbeRo.Base.ZipUtils
{
    public class AttachedFile
    {
        public AttachedFile(string fullPath, string nameInAttachment = null, bool deleteAfterSending = false)
        {
            FullPath = fullPath;
            // The last write time is read from disk once, here; later changes to the file are not
            // reflected, and the other constructor takes the time from the caller instead.
            ModifiedDate = (new FileInfo(fullPath)).LastWriteTime;
            EntryName = nameInAttachment ?? Path.GetFileName(fullPath);
            DeleteAfterSending = deleteAfterSending;
        }

        public AttachedFile(string fullPath, DateTime modifiedDate, string nameInAttachment = null, bool deleteAfterSending = false)
        {
            FullPath = fullPath;
            ModifiedDate = modifiedDate;
            EntryName = nameInAttachment ?? Path.GetFileName(fullPath);
            DeleteAfterSending = deleteAfterSending;
        }

        public string FullPath { get; set; }

        public string EntryName { get; set; }

        public DateTime ModifiedDate { get; set; }

        public bool DeleteAfterSending { get; set; }
        public bool IncludeProductInBeginning { get; set; }
    }
}

using System.IO.Compression;

namespace CYRORIO.Utils.Helpers.Zip;

public static class ZipHelper
{
    public static byte[] CreateZipData(IEnumerable<string> paths, long maxSize = 0)
    {
        // Filter directory path and wildcard then create entries at the end
        return CreateZipData(paths.OrderBy(x => x).Distinct().Select(c =>
        {
            string directory = c.Contains('*') ? Path.GetFileName(Path.GetDirectoryName(c)) : Path.GetFileName(c);
            // Paths yielding no name, such as a root or a trailing separator, are dropped here
            // instead of failing later.
            return string.IsNullOrWhiteSpace(directory) ? null : new FileZipEntry(directory, c);
        }).Where(c => c != null), maxSize);
    }
    
    public static void CreateZipFile(string filePath , IEnumerable<string> paths, long maxSize = 0)
    {
        IEnumerable<FileZipEntry> entries = paths.OrderBy(x => x).Distinct().Select(c =>
        {
            string directory = c.Contains('*') ? Path.GetFileName(Path.GetDirectoryName(c)) : Path.GetFileName(c);
            return string.IsNullOrWhiteSpace(directory) ? null : new FileZipEntry(directory, c);
        }).Where(c => c != null);
        
        CreateZipFile(filePath, entries, maxSize);
    }

    /// <summary>
    /// When size is greater than maxSize the entries exceeding it are removed
    /// </summary>
    /// <param name="entries">Entries to add</param>
    /// <param name="maxSize">Max size for zipped data</param>
    /// <returns>Zip data</returns>
    public static byte[] CreateZipData(IEnumerable<BaseZipEntry> entries, long maxSize = 0)
    {
        using MemoryStream memoryStream = new();
            
        // leaveOpen is true so the stream survives disposal of the archive, which must be disposed
        // first to write the central directory.
        using (ZipArchive archive = new(memoryStream, ZipArchiveMode.Create, true))
        {
            AddEntriesToArchive(archive, entries);
        }
        
        // if the archive is greater than max size we remove entries
        if( maxSize > 0 && memoryStream.Position > maxSize)
        {
            // Applies only when maxSize is positive; zero or a negative value means no cap.
            TruncateStreamToMaxSize(memoryStream, maxSize);
        }
        
        memoryStream.Close();

        // ToArray still works after Close on a MemoryStream, returning everything written.
        return memoryStream.ToArray();
    }

    public static DataZipEntry[] UnZipData(byte[] data)
    {
        List<DataZipEntry> entries = new();
        
        using MemoryStream memoryStream = new MemoryStream(data);
        using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Read, false))
        {
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                using MemoryStream entryStream = new MemoryStream();
                
                // Reads the whole entry into memory, so large archives cost memory equal to their
                // uncompressed size.
                entry.Open().CopyTo(entryStream);
                
                // FullName keeps folder prefixes such as "logs/a.txt" as the entry name.
                entries.Add(new DataZipEntry(entry.FullName, entryStream.ToArray()));
            }
        }
        
        return entries.ToArray();
    }
    
    public static void CreateZipFile(string filePath, IEnumerable<BaseZipEntry> entries, long maxSize = 0)
    {
        using FileStream fileStream = new FileStream(filePath, FileMode.Create);
            
        // Uses the same leaveOpen reasoning as CreateZipData so the truncation pass can reopen the
        // file stream.
        using (ZipArchive archive = new ZipArchive(fileStream, ZipArchiveMode.Create, true))
        {
            AddEntriesToArchive(archive, entries);
        }

        // if the file is greater than max size we remove entries
        if( maxSize > 0 && fileStream.Position > maxSize)
        {
            TruncateStreamToMaxSize(fileStream, maxSize);
        }
        
        fileStream.Close();
    }

    private static void AddEntriesToArchive(ZipArchive archive, IEnumerable<BaseZipEntry> entries)
    {
        foreach (BaseZipEntry zipEntry in entries)
        {
            // files
            if(zipEntry is FileZipEntry fileEntry)
            {
                string fileEntryPath = fileEntry.Path;
                // Only the part after ';' is a file path; the part before it is the entry name.
                string[] fileEntryPathSplit = fileEntryPath.Split(';');

                if (fileEntryPathSplit.Length > 1)
                {
                    fileEntryPath = fileEntryPathSplit[1];
                }
                
                // if the path is an existing file we create a single entry
                if (File.Exists(Path.GetFullPath(fileEntryPath)))
                {
                    // An existing file becomes one entry; anything else is treated as a folder or
                    // a wildcard pattern.
                    AddFileToZipEntry(archive, fileEntry);
                    continue;
                }
                
                // if the file not exist we assume that a wildcard is used and we create multiples entries if necessary
                AddFiles(archive, fileEntry);
            }

            // data entries
            if(zipEntry is DataZipEntry dataEntry)
            {
                using MemoryStream source = new(dataEntry.Data);
                
                // Duplicate names are not checked; ZipArchive in create mode accepts them as
                // separate entries.
                Stream entryStream = archive.CreateEntry(dataEntry.Name).Open();

                source.CopyTo(entryStream);
                
                entryStream.Dispose();
            }
        }
    }

    /// <summary>
    /// Add all files in folder corresponding to wildcards 
    /// </summary>
    /// <param name="archive">Zip archive</param> 
    /// <param name="fileEntry">File entry to add</param>
    private static void AddFiles(ZipArchive archive, FileZipEntry fileEntry)
    {
        string[] pathSplit = fileEntry.Path.Split(';');
        string path = pathSplit.Length > 1 ? pathSplit[1] : pathSplit[0];
        string filePattern = SearchPattern.NotPresent;
      
        if (path.Contains('*'))
        {
            filePattern = Path.GetFileName(path);
            path = Path.GetDirectoryName(path);
        }

        if (path == null)
        {
            // A wildcard with no folder part, such as "*.log", searches the current working
            // directory.
            path = string.Empty;
        }
        
        // Searches only the top folder, not subfolders; a missing folder throws out of this
        // method.
        foreach (string file in Directory.GetFiles(path, filePattern))
        {
            AddFileToZipEntry(archive, new FileZipEntry(fileEntry.Name + Separator.Slash + Path.GetFileName(file), file));
        }
    }
    
    /// <summary>
    /// Add a single file to the zip archive
    /// </summary>
    /// <param name="archive">Zip archive</param> 
    /// <param name="fileEntry">File entry to add</param>
    private static void AddFileToZipEntry(ZipArchive archive, FileZipEntry fileEntry)
    {
        // Errors such as a locked or vanished file are swallowed and that file is just left out.
        try
        {
            string name = fileEntry.Name;
            string path = fileEntry.Path;
            string[] split = path.Split(';');
            
            // This permit to specify the entry name with the path. ex: 
            // logs/log.txt;mylogs/log.txt
            if (split.Length > 1)
            {
                name = split[0];
                path = split[1];
            }
            
            using FileStream source = new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            // Reads the file before creating the entry, so a file that cannot be opened leaves no
            // empty entry.
            using Stream entryStream = archive.CreateEntry(name).Open();

            source.CopyTo(entryStream);
        }
        catch { }
    }
    
    /// <summary>
    /// If the zip file is greater than max size we delete the complete entries until the max size is respected
    /// </summary>
    /// <param name="stream">Zip archive stream</param>
    /// <param name="zipMaxSize">Zip archive max size</param>
    private static void TruncateStreamToMaxSize(Stream stream, long zipMaxSize)
    {
        // Update mode needs to read the archive written so far from its start.
        stream.Position = 0;
        
        using ZipArchive zipArchive = new(stream, ZipArchiveMode.Update, true);
        
        long size = 0;
        List<ZipArchiveEntry> entriesToDelete = new();

        foreach (ZipArchiveEntry entry in zipArchive.Entries)
        {
            // Counts compressed sizes in archive order; once the running sum passes the cap, every
            // later entry is removed, not just the one that crossed it. Caps 100 and entries 60,
            // 50, 10 keep only the first.
            size += entry.CompressedLength;
            
            // Sizes exclude headers and the central directory, so the final archive can still
            // exceed the cap slightly.
            if(size > zipMaxSize)
            {
                entriesToDelete.Add(entry);
            }
        }
        
        foreach (ZipArchiveEntry entry in entriesToDelete)
        {
            // Deletes after the loop, because deleting while enumerating Entries would change the
            // collection being enumerated.
            entry.Delete();
        }
    }
}

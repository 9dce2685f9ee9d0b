/*
 * Adds allow-FullControl access rules for the built-in Administrators, built-in Users and
 * LocalSystem accounts to a folder's or file's Windows ACL. Each grant method reads the current
 * security descriptor, appends the cached rules and writes the descriptor back, so existing
 * entries stay in place. The rule lists are built lazily on first use from the same SID list and
 * reused afterwards.
 */
using System.Security.AccessControl;
using System.Security.Principal;

namespace CYRORIO.Utils.Helpers;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class WinFileSystem : IFileSystem
{
    private const string TAG = "WinFileSystem";
    
    private List<FileSystemAccessRule> _directoryAccessRules;
    private List<FileSystemAccessRule> _fileAccessRules;
    /// <summary>
    /// Lists the SIDs that receive full control. Both rule lists are built from it, so changing it
    /// changes folder and file grants alike.
    /// </summary>
    private readonly List<WellKnownSidType> _wellKnownSidTypes;
        
    public WinFileSystem()
    {
            
        _wellKnownSidTypes =
        [
            WellKnownSidType.BuiltinAdministratorsSid,
            WellKnownSidType.BuiltinUsersSid,
            WellKnownSidType.LocalSystemSid
        ];
    }

    public void GrantFullAccessToFolder(string path)
    {
        DirectoryInfo directoryInfo = new(path);
        // Get the DirectorySecurity object that represents the current
        // security settings.
        DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();

        // AddAccessRule merges a rule with an existing compatible entry for the same SID, so
        // calling this twice does not duplicate entries.
        foreach (FileSystemAccessRule directoryAccessRule in DirectoryAccessRules)
        {
            directorySecurity.AddAccessRule(directoryAccessRule);
        }

        // Sets the security on folder
        directoryInfo.SetAccessControl(directorySecurity);
    }
        
    public void GrantFullAccessToFile(string path)
    {
        FileInfo fileInfo = new(path);
        // Get the FileSecurity object that represents the current
        // security settings.
        FileSecurity fileSecurity = fileInfo.GetAccessControl();

        foreach (FileSystemAccessRule fileAccessRule in FileAccessRules)
        {
            fileSecurity.AddAccessRule(fileAccessRule);
        }

        // Sets the security on file
        fileInfo.SetAccessControl(fileSecurity);
    }

    /// <summary>
    /// Built on first access and cached in the field for later calls.
    /// </summary>
    private List<FileSystemAccessRule> DirectoryAccessRules => _directoryAccessRules ??= WellKnownDirectorySidTypeAccessRules();

    private List<FileSystemAccessRule> FileAccessRules => _fileAccessRules ??= WellKnownFileSidTypeAccessRules();
        
    private List<FileSystemAccessRule> WellKnownDirectorySidTypeAccessRules()
    {
        List<FileSystemAccessRule> accessRules = new(_wellKnownSidTypes.Count);
            
        foreach (WellKnownSidType wellKnownSidType in  _wellKnownSidTypes)
        {
            // ContainerInherit and ObjectInherit make subfolders and files below the folder
            // inherit full control, and PropagationFlags.None keeps the rule on the folder itself
            // as well.
            FileSystemAccessRule directoryAccessRule = new(new SecurityIdentifier(wellKnownSidType, null), FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,AccessControlType.Allow);
            accessRules.Add(directoryAccessRule);
        }

        return accessRules;
    }
        
    private List<FileSystemAccessRule> WellKnownFileSidTypeAccessRules()
    {
        List<FileSystemAccessRule> accessRules = new(_wellKnownSidTypes.Count);
            
        foreach (WellKnownSidType wellKnownSidType in  _wellKnownSidTypes)
        {
            // A file cannot pass rights on, so this rule carries no inheritance flags.
            FileSystemAccessRule directoryAccessRule = new(new SecurityIdentifier(wellKnownSidType, null), FileSystemRights.FullControl, AccessControlType.Allow);
            accessRules.Add(directoryAccessRule);
        }

        return accessRules;
    }
}

using System;

namespace CYRORIO.Plugin.Software.WinGet
{
    /// <summary>
    /// One catalogue lookup: SearchText is the input, and the other properties describe the match.
    /// Nothing here ties Found to the string properties, so Publisher, Description, Name, Id and
    /// Version stay null unless the code that runs the search sets them. Check Found before reading
    /// them. Version is text taken from the package manifest and is not parsed, so compare versions
    /// as strings only with care.
    /// </summary>
    public class SoftwareWinGetDetailInfo
    {

        /// <summary>
        /// OUTPUT PROPERTIES
        /// </summary>

        /// <summary>
        /// Is software found via WinGet (Updated)
        /// </summary>
        public bool Found { get; set; }


        /// <summary>
        /// INPUT PROPERTIES
        /// </summary>

        /// <summary>
        /// Text to search
        /// </summary>
        public string SearchText { get; set; }


        /// <summary>
        /// OUTPUT PROPERTIES
        /// </summary>
        
        /// <summary>
        /// This is the name of the publisher of the application/package.
        /// </summary>
        public string Publisher { get; set; }

        /// <summary>
        /// This is a short description of the application/package. This description was taken from the manifest that was used when the package was uploaded to the winget-pkgs repository.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// This is the Name of the application/package.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// This is the primary ID of the application/package: The PackageIdentifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// This is the latest version of the application/package available in the winget-pkgs repository. This version info was taken from the manifest that was used when the package was uploaded to the repository, so it might not actually be the latest version the application that still works.
        /// </summary>
        public string Version { get; set; }





    }
}

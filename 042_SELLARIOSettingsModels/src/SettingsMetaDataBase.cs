/*
 * Base storage metadata: a path, a last-modified time and an MD5 string.
 */
using System;

namespace SELLARIO.Settings.Models
{
    public class SettingsMetaDataBase
    {
        public string Path { get; set; }

        public DateTime LastModified { get; set; }

        public string Md5 { get; set; }
    }
}

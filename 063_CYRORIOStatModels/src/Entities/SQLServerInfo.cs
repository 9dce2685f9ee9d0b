/*
 * Models a SQL Server instance and its error log files for indexing, tagged with StatType
 * "sqlserver". SQLServerInfo holds the server name, the version and a list of SQLErrorLogFileInfo
 * entries. Each entry repeats the server name and adds an archive number, a timestamp, a size and
 * a file name.
 */
using Nest;
using CYRORIO.Stat.Models.Attributes;
using System;
using System.Collections.Generic;

namespace CYRORIO.Stat.Models.Entities
{
    [StatType("sqlserver", true)]
    public class SQLServerInfo
    {
        private string serverName = default;
        private string versionNumber = default;

        /// <summary>
        /// Starts as an empty list, so callers can add entries without a null check unless the
        /// setter is later given null.
        /// </summary>
        private List<SQLErrorLogFileInfo> sqlErrorLogFileInfo = new List<SQLErrorLogFileInfo>();

        [PropertyName("ServerName"), Keyword(Normalizer = "lowercase")]
        public string ServerName { get => serverName; set => serverName = value; }

        [PropertyName("VersionNumber"), Keyword(Normalizer = "lowercase")]
        public string VersionNumber { get => versionNumber; set => versionNumber = value; }

        /// <summary>
        /// Nested mapping indexes each log entry as its own hidden document, so one query can
        /// require several conditions on the same entry, such as a given Name together with a given
        /// LogFileSize.
        /// </summary>
        [Nested,PropertyName("SQLErrorLogFileInfo")]
        public List<SQLErrorLogFileInfo> SQLErrorLogFileInfo { get => sqlErrorLogFileInfo; set => sqlErrorLogFileInfo = value; }
    }

    public class SQLErrorLogFileInfo
    {
        private uint archiveNumber = default;
        private string serverName= default;
        private DateTime lastModified= default;
        private uint logFileSize= default;
        private string name= default;

        /// <summary>
        /// ArchiveNumber is also a uint, so it uses the same long mapping as LogFileSize.
        /// </summary>
        [Number(NumberType.Long, Name = "ArchiveNumber")]
        public uint ArchiveNumber { get => archiveNumber; set => archiveNumber = value; }

        [PropertyName("ServerName"), Keyword(Normalizer = "lowercase")]
        public string ServerName { get => serverName; set => serverName = value; }

        /// <summary>
        /// strict_date_optional_time takes an ISO 8601 date with an optional time part. An unset
        /// value is DateTime.MinValue, whose year is 0001.
        /// </summary>
        [Date(Name ="LastModified",Format = "strict_date_optional_time")]
        public DateTime LastModified { get => lastModified; set => lastModified = value; }

        /// <summary>
        /// Mapped as long because the field is uint; sizes above int.MaxValue, 2147483647, would fall
        /// outside an integer mapping's range.
        /// </summary>
        [Number(NumberType.Long, Name = "LogFileSize")]
        public uint LogFileSize { get => logFileSize; set => logFileSize = value; }

        [PropertyName("Name"), Keyword(Normalizer = "lowercase")]
        public string Name { get => name; set => name = value; }
    }
}

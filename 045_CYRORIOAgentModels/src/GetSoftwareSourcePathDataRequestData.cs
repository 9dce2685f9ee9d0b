/*
 * Looks up a software source by an optional SourceGuid and a Hash string.
 */
using System;

namespace CYRORIO.Agent.Models
{
    public class GetSoftwareSourcePathDataRequestData: BaseRequestData
    {
        public Guid? SourceGuid { get; set; }
        public string Hash { get; set; }
    }
}

/*
 * Groups string arrays of scopes and roles with five boolean switches. Every flag defaults to
 * false, and both arrays stay null until they are assigned.
 */
using System;

namespace CYRORIO.Agent.Models
{
    public class PrivateData
    {
        public String[] Scopes { get; set; }
        public string[] Roles { get; set; }
        public bool ReadOnly { get; set; }
        public bool ActiveCommand { get; set; }
        public bool PSCommand { get; set; }
        public bool GroupTaskCommand { get; set; }
        public bool RmAccess { get; set; }
    }
}

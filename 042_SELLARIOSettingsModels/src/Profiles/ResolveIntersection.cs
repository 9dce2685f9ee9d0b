/*
 * Names a computer and the profile ids to exclude from it.
 */
using System;
using System.Collections.Generic;

namespace SELLARIO.Settings.Models.Profiles
{
    public class ResolveIntersection
    {
        public string Hid { get; set; }

        public IEnumerable<Guid> ExcludedProfiles { get; set; }
    }
}

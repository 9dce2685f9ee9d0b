/*
 * Pairs a data object with a hash string computed from it; DRYEnvelop.Create fills both.
 */
using System.Reflection;

namespace CYRORIO.DataProvider
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class DRY
    {
        public string Hash { get; set; }
        public object Data { get; set; }
    }
}

/*
 * Exposes a dynamically typed result as IPluginTaskResult by forwarding each member to the
 * same-named member of the wrapped object at run time. A missing member or wrong type fails only
 * when accessed.
 */
using CYRORIO.Plugin.Base.Interfaces;

namespace CYRORIO.Plugin.Manager.Models
{
    public class DynamicPluginTaskResult : IPluginTaskResult
    {
        public DynamicPluginTaskResult(dynamic result)
        {
            this.result = result;
        }

        private readonly dynamic result;

        public Guid Guid => result.Guid;

        public DateTime Time => result.Time;

        public Guid? StorageGuid => result.StorageGuid;

        public string AuditText => result.AuditText;

        public dynamic Data => result.Data;

        public bool IsDataEmpty()
        {
            return result.IsDataEmpty();
        }

        public string GetParameter(string key)
        {
            return result.GetParameter(key);
        }
    }
}

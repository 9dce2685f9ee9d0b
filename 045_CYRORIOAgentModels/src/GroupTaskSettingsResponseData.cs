/*
 * Returns an array of Control group task descriptors and a ValidGroupTasks flag, plus error
 * fields.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class GroupTaskSettingsResponseData: ErrorResponseData
    {
        public Control.Models.GroupTaskDescriptor[] GroupTasks { get; set; }
        public bool ValidGroupTasks { get; set; }
    }
}

/*
 * Requests private data for one group task, identified by GroupTaskGuid.
 */
using System;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class GetGroupTaskPrivateDataRequestData: BaseRequestData
    {
        public Guid GroupTaskGuid { get; set; }
    }
}

/*
 * Pairs an instance id with a RawData payload for MessagePack, which serializes both under the
 * explicit string keys InstanceId and RawData.
 */
using System;
using MessagePack;
using CYRORIO.Stat.Models.Raw;

namespace CYRORIO.Agent.Models
{
    [MessagePackObject(false)]
    public class TaskData
    {
        public TaskData(Guid instanceId, RawData rawData)
        {
            InstanceId = instanceId;
            RawData = rawData;
        }

        [Key("InstanceId")]
        public Guid InstanceId { get; private set; }

        [Key("RawData")]
        public RawData RawData { get; private set; }
    }
}

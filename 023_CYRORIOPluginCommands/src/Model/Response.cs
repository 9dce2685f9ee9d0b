/*
 * The result of a command: a status defaulting to "Response", the originating command, free-form
 * Data that starts as an empty list, and named records. Find returns the first top-level record
 * matching the name case-insensitively, or null. SetData returns the same instance so calls chain.
 */
using System;
using System.Collections.Generic;

namespace CYRORIO.Plugin.Commands.Model
{
    [Serializable]
    public class Response
    {
        public string Status { get; set; } = "Response";

        public Command Command { get; set; }

        public object Data { get; set; } = new List<object>();

        public List<Record> Records { get; set; } = new List<Record>();

        public Record Find(string recordName)
        {
            foreach (var rec in Records)
                if (recordName.Equals(rec.Name, StringComparison.InvariantCultureIgnoreCase))
                    return rec;
            return null;
        }

        public Response SetData(object data)
        {
            Data = data;
            return this;
        }
    }
}

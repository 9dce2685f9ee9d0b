/*
 * Serializable base for output objects, carrying lists of errors and warnings and a Result string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TorbeRo.Base.CommandLine
{
    [DataContract]
    [System.Reflection.Obfuscation]
    public class OutputObjectBase
    {
        [DataMember]
        public List<string> Errors = new List<string>();

        [DataMember]
        public string Result { get; set; }

        [DataMember]
        public List<string> Warnings = new List<string>();

        /// <summary>
        /// Result starts as an empty string rather than null; Clear resets it the same way without
        /// touching either list.
        /// </summary>
        public OutputObjectBase()
        {
            this.Result = string.Empty;
        }

        public virtual void Clear()
        {
            this.Result = string.Empty;
        }
    }
}

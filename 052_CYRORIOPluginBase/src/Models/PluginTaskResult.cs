/*
 * Holds the output of one task run with its metadata: each instance gets a fresh Guid and a UTC
 * creation Time, and Actual starts true, so PluginTaskBase.RegisterResult treats it as current
 * unless a task sets it false. IsDataEmpty decides whether Data carries anything.
 */
using CYRORIO.Plugin.Base.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;

namespace CYRORIO.Plugin.Base.Models
{
    public class PluginTaskResult : IPluginTaskResult
    {
        #region Constructor
        /// <summary>
        /// This constructor is reachable only through the data constructor, so every result gets
        /// its Guid and Time set.
        /// </summary>
        private PluginTaskResult()
        {
            Guid = Guid.NewGuid();
            Time = DateTime.UtcNow;
        }

        public PluginTaskResult(object data) : this()
        {
            Data = data;
        }
        #endregion

        #region IPluginTaskResult Configuration
        private Guid guid;
        public Guid Guid
        {
            get { return guid; }
            set { guid = value; }
        }

        private DateTime time;
        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }

        private Guid? storageGuid;
        public Guid? StorageGuid
        {
            get { return storageGuid; }
            set { storageGuid = value; }
        }

        private string auditText;
        public string AuditText
        {
            get { return auditText; }
            set { auditText = value; }
        }

        private object dataValue;
        public object Data
        {
            get { return dataValue; }
            set { dataValue = value; }
        }

        private bool actual = true;
        public bool Actual
        {
            get { return actual; }
            set { actual = value; }
        }
        #endregion

        /// <summary>
        /// Null Data is empty. An IEnumerable is empty when its enumerator yields no first element,
        /// so an empty string or list counts as empty while "abc" does not. Any other non-null
        /// object, such as 0, is not empty.
        /// </summary>
        public virtual bool IsDataEmpty()
        {
            if (Data == null)
            {
                return true;
            }
            else
            {
                IEnumerable data = (Data as IEnumerable);
                if (data != null)
                {
                    if (!data.GetEnumerator().MoveNext()) // IEnumerable has no Any() !!!
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}

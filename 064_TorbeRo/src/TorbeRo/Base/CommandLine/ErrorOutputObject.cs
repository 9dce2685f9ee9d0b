/*
 * Accumulates error and warning strings in the serializable lists inherited from the base output
 * object.
 */
using System.Runtime.Serialization;

namespace TorbeRo.Base.CommandLine
{
    [DataContract]
    [System.Reflection.Obfuscation]
    public class ErrorOutputObject : OutputObjectBase
    {
        public void AddErrorNotification(string message)
        {
            Errors.Add(message);
        }

        public void AddWarningNotification(string message)
        {
            Warnings.Add(message);
        }

        /// <summary>
        /// Empties Errors and resets Result through the base, but leaves Warnings as they are.
        /// </summary>
        public override void Clear()
        {
            Errors.Clear();
            base.Clear();
        }
    }
}

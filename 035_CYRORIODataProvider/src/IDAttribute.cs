using System;

namespace CYRORIO.DataProvider
{
    /// <summary>
    /// Id attribute for mapping external names to command parameter names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class IDAttribute : Attribute
    {
        /// <summary>
        /// Instantiate IDAttribute.
        /// </summary>
        /// <param name="Name">Parameter name.</param>
        public IDAttribute(string Name)
        {
            // The lookup against command parameters ignores case.
            this.Name = Name;
        }

        /// <summary>
        /// Gets parameter name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Parameter description.
        /// </summary>
        public string Description;
    }
}

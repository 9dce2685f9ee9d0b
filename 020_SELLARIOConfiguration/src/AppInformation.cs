using System;

namespace SELLARIO.Configuration
{
    /// <summary>
    /// Information  about application
    /// </summary>
    public class AppInformation
    {
        /// <summary>
        /// Application type. Identify application. Example: OrderProcessing
        /// </summary>
        public string Type { get; set; } = "";

        /// <summary>
        /// Application version
        /// </summary>
        public string Version { get; set; } = "";

        /// <summary>
        /// Machine name
        /// </summary>
        public string HostName { get; set; } = "";

        /// <summary>
        /// Application environment. Example: production, stage, dev1, ..devN
        /// </summary>
        public string EnvironmentName { get; set; } = "";
    }
}

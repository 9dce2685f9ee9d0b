namespace CYRORIO.Plugin.Base.Models
{
    /// <summary>
    /// Data used to contain information of a plugin, its data will be shared with the host during processing
    /// Pay attention to the values in this class because it should match with the plugin dll assembly info (Name, Version and so on)
    /// </summary>
    public class PluginData
    {
        /// <summary>
        /// Create a new instance with the plugin data
        /// </summary>
        /// <param name="id">Unique guid that will be used to identify the plugin</param>
        /// <param name="name">Name of the plugin that will be used</param>
        /// <param name="version">Version of the plugin, should match the assembly file version</param>
        /// <param name="description">Description of the plugin</param>
        /// <param name="logCut">Character limit of the log message to prevent send big texts</param>
        public PluginData(Guid id, string name, Version version, string description, int logCut = 3000)
        {
            // Values are stored as given with no checks, so a null name, null version or a
            // non-positive log cut passes through unchanged.
            Id = id;
            Name = name;
            Version = version;
            Description = description;
            // LogCut defaults to 3000 characters; this class only stores the limit and never
            // applies it to any text itself.
            LogCut = logCut;
        }

        /// <summary>
        /// Unique guid that will be used to identify the plugin
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Name of the plugin that will be used
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Version of the plugin, should match the assembly file version
        /// </summary>
        public Version? Version { get; private set; }

        /// <summary>
        /// Description of the plugin
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Character limit of the log message to prevent send big texts
        /// </summary>
        public int LogCut { get; private set; }
    }
}

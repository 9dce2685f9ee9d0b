using System;

namespace CYRORIO.DataProvider
{
    /// <summary>
    /// API method attribute (every method capable of handing some command).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PluginCommandAttribute : Attribute
    {
        /// <summary>
        /// Initializes instance of <see cref="PluginCommandAttribute"/> class.
        /// </summary>
        /// <param name="ID">Command ID to handle.</param>
        public PluginCommandAttribute(string name)
        {
            // Matched against the incoming command ID case-insensitively; for scheduled commands
            // it is not consulted.
            this.ID = name;
        }

        /// <summary>
        /// Gets command ID to handle.
        /// </summary>
        public string ID { get; }

        /// <summary>
        /// Gets or sets causes side effect flags.
        /// </summary>
        public SideEffect Affect { get; set; } = SideEffect.None;

        /// <summary>
        /// Gets or sets is corresponding task executed on schedule.
        /// </summary>
        public bool IsSheduled { get; set; }

        /// <summary>
        /// Gets or sets asynchronous execution coordination group to prevent command's parallel execution in the same group.
        /// It is actual if <see cref="Affect"/> property contains <see cref="SideEffect.Active"/> value only.
        /// </summary>
        public string ConcurrencyGroup { get; set; }

        /// <summary>
        /// Gets or sets <see cref="AsyncCall.IAsyncOperationExecutionStrategy"/> <see cref="Type"/>.
        /// </summary>
        public Type AsyncCallStrategy { get; set; }

        /// <summary>
        /// Gets or sets command handler method description.
        /// </summary>
        public string Description;
    }
}

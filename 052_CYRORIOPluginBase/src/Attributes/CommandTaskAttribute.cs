namespace CYRORIO.Plugin.Base.Attributes
{
    /// <summary>
    /// Defines the plugin task to be CommandTask, this type of plugin should not have a schedule, this is the type recommended for Oneoff commands coming from the host.
    /// Commands defined with this attribute will be run when their name have been requested and they will never have scheduled
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandTaskAttribute : Attribute
    {
        /// <summary>
        /// Instance a plugin task to be registered in the host as a command task
        /// </summary>
        /// <param name="commandName">Name of the command that plugin should registered</param>
        public CommandTaskAttribute(string commandName)
        {
            // The name is stored as given; since the host registers commands by this name,
            // renaming it breaks any caller that still uses the old name.
            CommandName = commandName;
        }

        /// <summary>
        /// Name of the command that this plugin contains, this command will be registered before the host starts
        /// Command name should be kept among versions
        /// </summary>
        public string CommandName { get; private set; }
    }
}

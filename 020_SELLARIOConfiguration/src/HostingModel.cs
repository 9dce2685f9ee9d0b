namespace SELLARIO.Configuration
{
    /// <summary>
    /// ASP hosting model
    /// </summary>
    public enum HostingModel 
    {
        /// <summary>
        ///  unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// At the Kestrel request processing layer through a built-in ModulePRocess request handler 
        /// </summary>
        Kestrel,
        /// <summary>
        /// In process 
        /// </summary>
        IIS
    }
}

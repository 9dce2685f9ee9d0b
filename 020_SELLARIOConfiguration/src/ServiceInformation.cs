namespace SELLARIO.Configuration
{
    /// <summary>
    /// Information about service (asp core).
    /// </summary>
    public sealed class ServiceInformation : AppInformation
    {
        /// <summary>
        /// Hosting model .Kestrel or IIS(in process)
        /// </summary>
        public HostingModel HostingModel { get; set; }
    }
}

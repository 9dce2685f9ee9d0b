namespace CYRORIO.Plugins.Shared.Host
{
    /// <summary>
    /// The product type of the operating system on the local computer.
    /// </summary>
    public enum ProductType
    {
        /// <summary>
        /// The operating system is a client operating system. This product type 
        /// is used by Windows XP Home Edition, Windows XP Professional, 
        /// Windows 2000 Professional, and Windows NT 4.0 Workstation.
        /// </summary>
        Workstation = 1,
        /// <summary>
        /// The computer is a domain controller.
        /// </summary>
        Domain = 2,
        /// <summary>
        /// The operating system is a server. This product type is used by 
        /// Windows Server 2003, Windows 2000 Server, and Windows NT 4.0 Server.
        /// </summary>
        Server = 3
    }
}

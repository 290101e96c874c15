namespace Resto.Front.Api.FenviLix.Models.Enums
{
    /// <summary>
    /// Values rise with connectivity, from NoNetwork up to Ok.
    /// </summary>
    public enum NetworkConnectionStatus
    {
        /// <summary>
        /// Status before the first check has completed.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// There is no network connection.
        /// </summary>
        NoNetwork = 1,

        /// <summary>
        /// A network connection exists, but the local area network (LAN) does not detect a connection.
        /// </summary>
        LocalOnly = 2,

        /// <summary>
        /// A local network link exists, and a Domain Name System (DNS) server can be located that is capable of name resolution.
        /// </summary>
        DnsOnly = 3,

        /// <summary>
        /// The remote services that are hosted on the network can be pinged.
        /// </summary>
        Ok = 4,
    }
}

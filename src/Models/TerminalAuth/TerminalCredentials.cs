namespace Resto.Front.Api.FenviLix.Models.TerminalAuth
{
    /// <summary>
    /// What the terminal registers and logs in with; also stored in the credentials file.
    /// </summary>
    public sealed class TerminalCredentials
    {
        public TerminalCredentials(string crmId, string terminalId, string secret)
        {
            CrmId = crmId;
            TerminalId = terminalId;
            Secret = secret;
        }

        public string CrmId { get; }
        public string TerminalId { get; }
        public string Secret { get; }
    }
}

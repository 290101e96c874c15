namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// The id of this terminal, stable across restarts.
    /// </summary>
    public sealed class TerminalId
    {
        public string Value { get; }

        public TerminalId(string value)
        {
            Value = value;
        }
    }
}

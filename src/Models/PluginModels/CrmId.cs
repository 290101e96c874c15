namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// The restaurant's id in the loyalty service.
    /// </summary>
    public sealed class CrmId
    {
        public string Value { get; }

        public CrmId(string value)
        {
            Value = value;
        }
    }
}

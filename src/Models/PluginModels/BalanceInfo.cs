namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// Guest bonus balance and the most that may be written off in the order.
    /// </summary>
    public sealed class BalanceInfo
    {
        public decimal CurrentBalance { get; set; }
        public decimal? MaxSpentSum { get; set; }
    }
}

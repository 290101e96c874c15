namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts
{
    /// <summary>
    /// Marks the metrics of the plug-in's own business events.
    /// </summary>
    public interface IBusinessMetric : IMetric
    {
    }
}

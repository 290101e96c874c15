/*
 * Declares a single call that returns an instance name as a string.
 */
namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts
{
    public interface IInstanceNameProvider
    {
        string GetInstanceName();
    }
}

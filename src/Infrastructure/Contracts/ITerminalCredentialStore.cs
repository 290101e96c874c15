/*
 * Async storage for terminal credentials: ReadAsync returns what is stored and SaveAsync writes a
 * new set, both cancellable.
 */
using System.Threading;
using System.Threading.Tasks;
using Resto.Front.Api.FenviLix.Models.TerminalAuth;

namespace Resto.Front.Api.FenviLix.Infrastructure.Contracts
{
    public interface ITerminalCredentialStore
    {
        Task<TerminalCredentials> ReadAsync(CancellationToken token);

        Task SaveAsync(TerminalCredentials credentials, CancellationToken token);
    }
}

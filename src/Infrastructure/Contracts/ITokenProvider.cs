using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.FenviLix.Infrastructure.Contracts
{
    /// <summary>
    /// Bearer token of this terminal for the loyalty service.
    /// </summary>
    public interface ITokenProvider
    {
        Task<string> GetTokenAsync(CancellationToken token);

        /// <summary>
        /// Returns a token other than the one the server rejected.
        /// </summary>
        Task<string> RefreshTokenAsync(string rejectedToken, CancellationToken token);
    }
}

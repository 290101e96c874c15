/*
 * Supplies this terminal's login credentials and caches them in memory after the first success. On
 * a miss it loads them from the store and keeps them only when the CRM id and terminal id match
 * and the secret is non-empty. Otherwise it generates a new random secret, registers it with the
 * server, saves it and caches it. A registration conflict is accepted only when logging in with
 * the new secret works.
 */
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions;
using Resto.Front.Api.FenviLix.Models.TerminalAuth;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.FenviLix.Infrastructure
{
    public sealed class TerminalCredentialsProvider : ITerminalCredentialsProvider
    {
        public TerminalCredentialsProvider(
            ITerminalCredentialStore store,
            IPridaRoHttpClient httpClient,
            CrmId crmId,
            TerminalId terminalId,
            IPluginLogger logger)
        {
            _store = store;
            _httpClient = httpClient;
            _crmId = crmId.Value;
            _terminalId = terminalId.Value;
            _logger = logger;
        }

        public async Task<TerminalCredentials> GetCredentialsAsync(CancellationToken token)
        {
            // Fast path without locking. Readers see the complete reference assigned below.
            if (_credentials != null)
            {
                return _credentials;
            }

            // Every first-time caller reaches the store until one of them assigns _credentials.
            var storedCredentials = await _store.ReadAsync(token);

            if (IsCurrentTerminalCredentials(storedCredentials))
            {
                _credentials = storedCredentials;
                return _credentials;
            }

            if (storedCredentials != null)
            {
                _logger.LogWarning(
                    "Stored terminal credentials do not match the current terminal. " +
                    $"CrmId: {_crmId}, TerminalId: {_terminalId}");
            }

            var credentials = new TerminalCredentials(
                _crmId,
                _terminalId,
                GenerateSecret());

            // Registration comes before saving, so the file receives only a secret the server
            // accepted; if saving fails the exception propagates, nothing is cached and the next
            // call generates a fresh secret.
            await RegisterAsync(credentials, token);
            await _store.SaveAsync(credentials, token);

            _logger.LogInformation(
                $"Terminal registered in PridaRo. CrmId: {_crmId}, TerminalId: {_terminalId}");

            _credentials = credentials;
            return _credentials;
        }

        private async Task RegisterAsync(TerminalCredentials credentials, CancellationToken token)
        {
            try
            {
                await _httpClient.RegisterTerminalAsync(credentials, token);
            }
            catch (TerminalAlreadyRegisteredException)
            {
                // Another thread, a previous plugin launch or the server may have completed
                // registration before this request reached the server. Check whether the client's
                // generated secret authenticates before reporting a conflict.
                if (!await IsRegisteredWithSecretAsync(credentials, token))
                {
                    // Rethrows the original conflict exception with its stack trace.
                    throw;
                }

                _logger.LogWarning(
                    "Terminal registration returned 409, but login with the new secret succeeded. " +
                    $"CrmId: {_crmId}, TerminalId: {_terminalId}");
            }
        }

        /// <summary>
        /// Only TerminalUnauthorizedException means the secret is not registered; any other login
        /// error propagates out of RegisterAsync in place of the conflict.
        /// </summary>
        private async Task<bool> IsRegisteredWithSecretAsync(
            TerminalCredentials credentials,
            CancellationToken token)
        {
            try
            {
                await _httpClient.LoginTerminalAsync(credentials, token);
                return true;
            }
            catch (TerminalUnauthorizedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Null, a different CRM or terminal id, or a null or empty secret all make the stored
        /// credentials unusable.
        /// </summary>
        private bool IsCurrentTerminalCredentials(TerminalCredentials credentials)
        {
            return credentials != null &&
                credentials.CrmId == _crmId &&
                credentials.TerminalId == _terminalId &&
                !string.IsNullOrEmpty(credentials.Secret);
        }

        /// <summary>
        /// Fills 32 bytes from the cryptographic generator and encodes them as Base64, giving 44
        /// characters that end in one '='.
        /// </summary>
        private static string GenerateSecret()
        {
            var bytes = new byte[SecretLength];

            using (var randomNumberGenerator = RandomNumberGenerator.Create())
            {
                randomNumberGenerator.GetBytes(bytes);
            }

            return Convert.ToBase64String(bytes);
        }

        private const int SecretLength = 32;
        private readonly ITerminalCredentialStore _store;
        private readonly IPridaRoHttpClient _httpClient;
        private readonly string _crmId;
        private readonly string _terminalId;
        private readonly IPluginLogger _logger;
        /// <summary>
        /// Null until credentials are confirmed; once set, later calls return it without touching
        /// the store or the server.
        /// </summary>
        private TerminalCredentials? _credentials;
    }
}

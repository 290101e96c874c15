/*
 * Hands out access tokens from a cached login response and lets only one login to the server run
 * at a time. An unexpired cached token is returned at once, and within an hour of expiry a
 * background login starts without delaying the caller. Failed logins set a growing back-off for
 * background refreshes only; callers with no usable token still start a login at once. A caller
 * can stop waiting through its own cancellation token without cancelling the shared login.
 */
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.TerminalAuth.Responses;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.FenviLix.Infrastructure
{
    public sealed class TokenProvider : ITokenProvider
    {
        public TokenProvider(
            ITerminalCredentialsProvider credentialsProvider,
            IPridaRoHttpClient httpClient,
            IPluginLogger logger)
        {
            _credentialsProvider = credentialsProvider;
            _httpClient = httpClient;
            _logger = logger;
        }

        public Task<string> GetTokenAsync(CancellationToken token)
        {
            // Fast path without locking. Readers see the complete reference assigned below.
            var loginResponse = _loginResponse;

            if (loginResponse != null && !IsExpired(loginResponse))
            {
                // The current token is still returned; the refresh only replaces it for later
                // calls.
                if (IsRefreshRequired(loginResponse))
                {
                    StartBackgroundRefresh();
                }

                return Task.FromResult(loginResponse.AccessToken);
            }

            // Reached with no response or an expired one; a login that finished in the meantime is
            // reused through the predicate check under the lock.
            var task = GetOrStartLogin(loginResponse =>
                !IsExpired(loginResponse));
            return WaitAsync(task, token);
        }

        public Task<string> RefreshTokenAsync(string rejectedToken, CancellationToken token)
        {
            // Accepts the cached token only if it differs from the rejected one, so when several
            // requests get a 401 for the same token, the first starts a login and the rest join it
            // or reuse its new token.
            var task = GetOrStartLogin(loginResponse =>
                loginResponse.AccessToken != rejectedToken &&
                !IsExpired(loginResponse));
            return WaitAsync(task, token);
        }

        /// <summary>
        /// Skips while the failed-login back-off is active and does nothing when another login
        /// already produced a token that is not near expiry. The returned task is dropped; the
        /// nested lock in GetOrStartLogin is fine because Monitor locks are reentrant.
        /// </summary>
        private void StartBackgroundRefresh()
        {
            lock (_sync)
            {
                if (DateTimeOffset.UtcNow < _nextRefreshAttemptAt)
                {
                    return;
                }

                GetOrStartLogin(loginResponse =>
                    !IsRefreshRequired(loginResponse));
            }
        }

        private Task<string> GetOrStartLogin(Func<LoginTerminalResponse, bool> isUsable)
        {
            lock (_sync)
            {
                var loginResponse = _loginResponse;

                if (loginResponse != null && isUsable(loginResponse))
                {
                    return Task.FromResult(loginResponse.AccessToken);
                }

                // A running login is shared by every caller; a finished one, successful or
                // faulted, is replaced by a new attempt.
                if (_loginTask == null || _loginTask.IsCompleted)
                {
                    // Task.Run keeps the synchronous start of LoginAsync from running while _sync
                    // is held.
                    _loginTask = Task.Run(() => LoginAsync());
                    // Reading Exception marks a fault as observed, so a login that nobody awaits
                    // does not raise an unobserved task exception.
                    _loginTask.ContinueWith(
                        task => task.Exception,
                        CancellationToken.None,
                        TaskContinuationOptions.OnlyOnFaulted,
                        TaskScheduler.Default);
                }

                return _loginTask;
            }
        }

        private async Task<string> LoginAsync()
        {
            try
            {
                // CancellationToken.None because the login is shared, and one caller's
                // cancellation must not fail it for the others.
                var credentials = await _credentialsProvider.GetCredentialsAsync(CancellationToken.None);
                var loginResponse = await _httpClient.LoginTerminalAsync(
                    credentials,
                    CancellationToken.None);
                EnsureValid(loginResponse);

                lock (_sync)
                {
                    _loginResponse = loginResponse;
                    _failedLoginCount = 0;
                    _nextRefreshAttemptAt = DateTimeOffset.MinValue;
                }

                _logger.LogInformation(
                    $"Terminal logged in to PridaRo. Token expires at {loginResponse.ExpiresAt:O}");

                return loginResponse.AccessToken;
            }
            catch (Exception exception)
            {
                TimeSpan retryDelay;

                lock (_sync)
                {
                    _failedLoginCount++;
                    // Consecutive failures give waits of 30, 60, 120 and 240 s, then 300 s from
                    // the fifth failure on.
                    retryDelay = GetRefreshRetryDelay(_failedLoginCount);
                    _nextRefreshAttemptAt = DateTimeOffset.UtcNow + retryDelay;
                }

                _logger.LogWarning(
                    "Terminal login to PridaRo failed. " +
                    $"Next background refresh not earlier than in {retryDelay.TotalSeconds} sec. " +
                    $"Reason: {exception.GetType().Name}: {exception.Message}");

                // Rethrown so every caller awaiting this task sees the failure.
                throw;
            }
        }

        private static void EnsureValid(LoginTerminalResponse loginResponse)
        {
            // Rejects a null response, an empty token or an unset expiry, so the cached response
            // always has a token and a real expiry time.
            if (loginResponse == null ||
                string.IsNullOrEmpty(loginResponse.AccessToken) ||
                loginResponse.ExpiresAt == default(DateTimeOffset))
            {
                throw new InvalidOperationException(
                    "PridaRo returned an invalid terminal login response.");
            }
        }

        /// <summary>
        /// Races the shared task against a signal set by the caller's token and throws
        /// OperationCanceledException if the signal wins, leaving the login running.
        /// RunContinuationsAsynchronously keeps the awaiting code from running inside the
        /// cancellation callback.
        /// </summary>
        private static async Task<string> WaitAsync(Task<string> task, CancellationToken token)
        {
            if (task.IsCompleted || !token.CanBeCanceled)
            {
                return await task;
            }

            var cancellation = new TaskCompletionSource<bool>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            using (token.Register(() => cancellation.TrySetResult(true)))
            {
                var completedTask = await Task.WhenAny(task, cancellation.Task);

                if (!ReferenceEquals(completedTask, task))
                {
                    throw new OperationCanceledException(token);
                }
            }

            return await task;
        }

        private static bool IsRefreshRequired(LoginTerminalResponse loginResponse)
        {
            // True when less than an hour remains: 45 minutes left starts a refresh, 90 minutes
            // does not, and an expired response also counts.
            return loginResponse.ExpiresAt - DateTimeOffset.UtcNow < RefreshBeforeExpiration;
        }

        private static bool IsExpired(LoginTerminalResponse loginResponse)
        {
            return loginResponse.ExpiresAt <= DateTimeOffset.UtcNow;
        }

        private static TimeSpan GetRefreshRetryDelay(int failedLoginCount)
        {
            var delaySeconds = MinRefreshRetryDelay.TotalSeconds * Math.Pow(2, failedLoginCount - 1);

            if (delaySeconds >= MaxRefreshRetryDelay.TotalSeconds)
            {
                return MaxRefreshRetryDelay;
            }

            return TimeSpan.FromSeconds(delaySeconds);
        }

        private static readonly TimeSpan RefreshBeforeExpiration = TimeSpan.FromHours(1);
        private static readonly TimeSpan MinRefreshRetryDelay = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan MaxRefreshRetryDelay = TimeSpan.FromMinutes(5);

        private readonly ITerminalCredentialsProvider _credentialsProvider;
        private readonly IPridaRoHttpClient _httpClient;
        private readonly IPluginLogger _logger;
        /// <summary>
        /// Volatile for the lock-free read in GetTokenAsync; it is written under _sync.
        /// </summary>
        private volatile LoginTerminalResponse _loginResponse;
        private Task<string>? _loginTask;
        private int _failedLoginCount;
        /// <summary>
        /// MinValue means no back-off; each failed login sets it to the earliest time a background
        /// refresh may start.
        /// </summary>
        private DateTimeOffset _nextRefreshAttemptAt = DateTimeOffset.MinValue;
        private readonly object _sync = new object();
    }
}

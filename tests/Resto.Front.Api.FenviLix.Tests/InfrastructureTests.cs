using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Core;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Metrics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Models;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.BusinessMetrics;
using Resto.Front.Api.FenviLix.HostedService;
using Resto.Front.Api.FenviLix.Infrastructure;
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Infrastructure.Options;
using Resto.Front.Api.FenviLix.Models.Enums;
using Resto.Front.Api.FenviLix.Models.OrganizationManagement.Requests;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions;
using Resto.Front.Api.FenviLix.Properties;
using Xunit;

namespace Resto.Front.Api.FenviLix.Tests
{
    [Collection(PluginCollection.Name)]
    public sealed class InfrastructureTests
    {
        private readonly PluginFixture _fixture;

        public InfrastructureTests(PluginFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task ConnectionMonitor_GoesOfflineWhenTheControlUrlStopsAnsweringAndCountsOfflineTime()
        {
            _fixture.ResetHost();
            var registered = _fixture.Get<OnlineConnectionMonitorSettings>();
            // A copy of the registered settings that keeps the control addresses but fixes every
            // interval at one second, so the monitor checks once a second and a status change
            // shows within a few seconds.
            var settings = new OnlineConnectionMonitorSettings
            {
                ControlDnsList = registered.ControlDnsList,
                ControlUrlList = registered.ControlUrlList,
                DefaultInterval = TimeSpan.FromSeconds(1),
                MinInterval = TimeSpan.FromSeconds(1),
                MaxInterval = TimeSpan.FromSeconds(1),
                IncreaseStep = 2,
                DecreaseStep = 2,
                OnlineStepThreshold = 3,
                OfflineStepThreshold = 3,
            };
            var offline = _fixture.Get<OfflineDurationTotalMetric>();
            var monitor = new OnlineConnectionMonitor(_fixture.Get<IHttpClientFactory>(), _fixture.Get<IPluginLogger>(),
                _fixture.Get<IMetricProvider>(), settings);
            var connected = 0;
            // Counts Connected events so the test can check the monitor raised it exactly once on
            // reaching Ok.
            monitor.Connected += (_, _) => connected++;

            // The registered control URL is the waiter server's /ping.
            var server = WebApp.Start(Settings.Default.BraratroWaiterHost, builder => new Startup(_fixture.Services).Configuration(builder));
            // The server is started before the monitor, so the monitor's first checks can already
            // succeed.
            await monitor.StartAsync(CancellationToken.None);
            try
            {
                await WaitUntil(() => monitor.CurrentNetworkStatus == NetworkConnectionStatus.Ok);
                Assert.Equal(1, connected);
                // The offline-time metric before the outage, the base for the later growth check.
                var offlineBefore = offline.Value;

                // Stopping the server makes the control URL stop answering; the status must then
                // leave Ok and the offline total grow by at least 2 over its earlier value.
                server.Dispose();
                await WaitUntil(() => monitor.CurrentNetworkStatus != NetworkConnectionStatus.Ok);
                await WaitUntil(() => offline.Value >= offlineBefore + 2);
            }
            finally
            {
                // The finally stops the monitor even when an assertion or WaitUntil fails, so its
                // checks do not keep running into later tests of the shared collection.
                server.Dispose();
                await monitor.StopAsync(CancellationToken.None);
            }
        }

        [Fact]
        public async Task MetricPublisher_WritesRegisteredMetricsToFilesRotatedBySize()
        {
            _fixture.ResetHost();
            var store = _fixture.Get<IMetricStore>();
            // The store is initialised before the publisher runs; the failing publisher further
            // down uses a store that skips this step.
            await store.InitializeMetricStoreAsync();
            // Gives the LastOrderCreatedDate metric a value, so the publisher has it to write.
            _fixture.Get<LastOrderCreatedDate>().SetValue(DateTimeOffset.Now);
            var publisher = _fixture.Get<MetricPublisher>();

            await publisher.StartAsync(CancellationToken.None);
            var metricsDirectory = Path.Combine(_fixture.Host.DataDirectory, Settings.Default.MetricsDirectoryPath);
            // Waits until the current metrics file holds the metric name; Single also requires
            // exactly one current file at that point.
            await WaitUntil(() => ReadShared(Directory.GetFiles(metricsDirectory, "metrics_*.log").Single()).Contains(BusinessMetricName.LastOrderCreatedDate));
            await publisher.StopAsync(CancellationToken.None);

            // Two records of 300 KB do not fit in one 512 KB file: the first file goes to ToSend.
            var big = new string('x', 300 * 1024);
            await store.StoreMetricAsync(new MetricLog("big", DateTime.UtcNow.ToString("o"), big));
            await store.StoreMetricAsync(new MetricLog("big", DateTime.UtcNow.ToString("o"), big));
            // A file to send whose first line was cut short by a crash.
            File.WriteAllLines(Path.Combine(metricsDirectory, Settings.Default.MetricToSendDirectoryName, "metrics_torn.log"),
                new[] { "{\"MetricName\":\"torn", JsonConvert.SerializeObject(new MetricLog("after", DateTime.UtcNow.ToString("o"), 1)) });

            // The first pass's metrics and the first "big" record share the file that rotation
            // moved to ToSend, so all of them are read back; "after" being read once shows the
            // torn first line is skipped while the rest of its file still counts.
            var sent = await store.GetStoredMetrics();
            Assert.Contains(sent, m => m.MetricName == BusinessMetricName.LastOrderCreatedDate);
            Assert.Contains(sent, m => m.MetricName == BusinessMetricName.OfflineDurationTotal);
            Assert.Single(sent, m => m.MetricName == "big");
            Assert.Single(sent, m => m.MetricName == "after");
            // The second "big" record stays in the one current file and is not among those read
            // for sending.
            Assert.Contains("big", ReadShared(Directory.GetFiles(metricsDirectory, "metrics_*.log").Single()));

            // A store that could not start fails every write: the publisher still waits between passes.
            var logger = _fixture.Get<IPluginLogger>();
            // A new MetricStore that was never initialised, so every write of this publisher
            // fails.
            var failing = new MetricPublisher(logger, _fixture.Services.GetServices<IMetric>(), new MetricStore(logger));
            await failing.StartAsync(CancellationToken.None);
            await Task.Delay(1000);
            await failing.StopAsync(CancellationToken.None);
            // One second of running yields exactly one error entry, so the publisher made one
            // failed pass and did not retry at once; ResetHost left the host log without such
            // entries.
            Assert.Single(_fixture.Host.Log.Entries, e => e.Message.StartsWith("Error while logging metric"));
        }

        [Fact]
        public void OrderCacheSync_ClosesOrdersTheHostNoLongerHasAndCleansOldOnes()
        {
            _fixture.ResetHost();
            var open = _fixture.Host.AddOrder();
            var closedInHost = _fixture.Host.AddOrder(OrderStatus.Closed);
            var storage = _fixture.Get<IStorage>();
            // missing names an order the host does not have; old is a closed entry eight days past
            // its ClosedAt.
            var missing = Cache(Guid.NewGuid(), OrderStatus.New, DateTimeOffset.Now);
            var old = Cache(Guid.NewGuid(), OrderStatus.Closed, DateTimeOffset.Now.AddDays(-8));
            // Closed entries are kept for 7 days after ClosedAt.
            foreach (var entry in new[] { Cache(open.Id, OrderStatus.New, null), Cache(closedInHost.Id, OrderStatus.Bill, DateTimeOffset.Now), missing, old })
            {
                // The cache says Bill for closedInHost while the host has it Closed, so after the
                // sync the host's status must win.
                storage.UpsertOrder(entry);
            }

            // The assertions run right after Dispose, so Start's pass and its write of the cache
            // must be finished by then.
            using (var sync = _fixture.Get<OrderCacheSyncService>())
            {
                sync.Start();
            }

            // Read back from the cache file.
            var reloaded = new Storage(_fixture.Get<IPluginLogger>());
            // A fresh Storage shows what the file holds, not the registered instance's memory:
            // open stays New, the host-closed and missing orders become Closed, and the old entry
            // is gone.
            Assert.Equal(OrderStatus.New, reloaded.GetById(open.Id).OrderInfo.Status);
            Assert.Equal(OrderStatus.Closed, reloaded.GetById(closedInHost.Id).OrderInfo.Status);
            Assert.Equal(OrderStatus.Closed, reloaded.GetById(missing.GetOrderId()).OrderInfo.Status);
            Assert.Null(reloaded.GetById(old.GetOrderId()));
        }

        [Fact]
        public async Task TerminalAuth_StoresTheRegisteredSecretAndLogsInAgainAfter401()
        {
            _fixture.ResetHost();
            var client = _fixture.Get<IPridaRoHttpClient>();
            var backEnd = _fixture.BackEnd;
            // This first call makes the client authenticate, which leaves the terminal record and
            // the credentials file checked below.
            await client.GetOrganizationLicenseTypeAsync();

            // A 401 on a call with a body, then the next call with the new token.
            backEnd.InvalidateTokens();
            await client.RegisterPaymentTypeAsync(new RegisterPaymentTypeRequest
            {
                CrmId = _fixture.Get<CrmId>().Value, PaymentSystemKey = "DhBonus", PaymentSystemName = "DH Bonus",
            });
            await client.GetOrganizationLicenseTypeAsync();

            // The credentials file in the data directory must hold the same Secret and CrmId that
            // the back end has for this terminal id.
            var stored = JObject.Parse(File.ReadAllText(Path.Combine(_fixture.Host.DataDirectory, "TerminalCredentials.json")));
            lock (backEnd.Sync)
            {
                var terminal = backEnd.Terminals.Single(t => t.TerminalId == _fixture.Get<TerminalId>().Value);
                Assert.Equal(terminal.Secret, (string)stored["Secret"]);
                Assert.Equal(terminal.CrmId, (string)stored["CrmId"]);
                // One login after the 401, reused by the next call.
                Assert.Single(backEnd.Tokens);
            }
        }

        [Fact]
        public async Task TerminalAuth_NewSecretForARegisteredTerminalIsRefusedAndNotStored()
        {
            _fixture.ResetHost();
            // Authenticates the terminal first, so the provider below meets a terminal the back
            // end already knows.
            await _fixture.Get<IPridaRoHttpClient>().GetOrganizationLicenseTypeAsync();
            // A fresh subfolder means the new provider's store starts with no credentials and has
            // to offer a new secret.
            var path = Path.Combine(_fixture.Host.DataDirectory, Guid.NewGuid().ToString("N"), "TerminalCredentials.json");
            var logger = _fixture.Get<IPluginLogger>();
            var provider = new TerminalCredentialsProvider(new TerminalCredentialStore(path, logger),
                _fixture.Get<IPridaRoHttpClient>(), _fixture.Get<CrmId>(), _fixture.Get<TerminalId>(), logger);

            // Register answers 409, and login with the new secret 401.
            await Assert.ThrowsAsync<TerminalAlreadyRegisteredException>(() => provider.GetCredentialsAsync(CancellationToken.None));
            // The refused registration must not leave a credentials file behind.
            Assert.False(File.Exists(path));
        }

        [Theory]
        [InlineData(503, 2)]
        [InlineData(400, 1)]
        public async Task RetryPolicy_RetriesOnlyTransientStatusCodes(int status, int expectedCalls)
        {
            var calls = 0;
            // The first response carries the theory's status and every later one is OK: 503 is
            // retried once and then succeeds (2 calls), while 400 is returned as it is (1 call).
            await _fixture.Get<IOperationPolicyProvider>().HttpRetryPolicy.ExecuteAsync(() =>
                Task.FromResult(new HttpResponseMessage(++calls == 1 ? (HttpStatusCode)status : HttpStatusCode.OK)));

            Assert.Equal(expectedCalls, calls);
        }

        [Fact]
        public async Task RetryPolicy_RetriesNetworkErrorsButNotCancellation()
        {
            var policy = _fixture.Get<IOperationPolicyProvider>().HttpRetryPolicy;
            var calls = 0;
            // The first attempt throws an HttpRequestException wrapping a SocketException, which
            // the policy retries; the second attempt returns OK.
            await policy.ExecuteAsync(() => ++calls == 1
                ? throw new HttpRequestException("network", new SocketException())
                : Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)));
            Assert.Equal(2, calls);

            calls = 0;
            // A cancellation is thrown straight through after the single attempt, with no retry.
            await Assert.ThrowsAsync<OperationCanceledException>(() => policy.ExecuteAsync(() =>
            {
                calls++;
                throw new OperationCanceledException();
            }));
            Assert.Equal(1, calls);
        }

        /// <summary>
        /// Builds a cache entry with only the id, status and ClosedAt that the sync test sets.
        /// </summary>
        private static OrderCache Cache(Guid orderId, OrderStatus status, DateTimeOffset? closedAt) =>
            new OrderCache { OrderInfo = new OrderInfo { OrderId = orderId, Status = status }, ClosedAt = closedAt };

        private static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the test open a metrics file the store may still hold open
            // for writing; File.ReadAllText shares only with readers and would fail then.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        private static async Task WaitUntil(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about ten seconds in all; the final Assert turns a
            // timeout into a test failure instead of a silent return.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }

            Assert.True(condition());
        }
    }
}

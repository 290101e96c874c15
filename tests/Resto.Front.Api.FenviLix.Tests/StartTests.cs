/*
 * Starting the plug-in without a licence: constructing and disposing FenviLix must log
 * PridaRoLicenseNotFoundException, ask the host to shut down and register no buttons or payment
 * processors.
 */
using System.Linq;
using Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions;
using Xunit;

namespace Resto.Front.Api.FenviLix.Tests
{
    [Collection(PluginCollection.Name)]
    public sealed class StartTests
    {
        private readonly PluginFixture _fixture;

        public StartTests(PluginFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void Start_AsksForTheLicenceAndShutsDownOnItsRefusal()
        {
            var host = _fixture.Host;
            _fixture.ResetHost();

            using (new FenviLix())
            {
            }

            Assert.Contains(host.Log.Entries, e => e.Exception is PridaRoLicenseNotFoundException);
            Assert.True(host.ShutdownCalled);
            Assert.Empty(host.Buttons);
            Assert.Empty(host.PaymentProcessors);
        }
    }
}

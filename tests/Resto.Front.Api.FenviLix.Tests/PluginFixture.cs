using System;
using Microsoft.Extensions.DependencyInjection;
using FrontHostStandIn;
using PridaRoBackEnd;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Properties;
using Xunit;

namespace Resto.Front.Api.FenviLix.Tests
{
    /// <summary>
    /// The host stand-in and the back-end replacement where the plug-in's settings point. The
    /// plug-in's start ends in its licence refusal; its service registrations are used from there.
    /// </summary>
    public sealed class PluginFixture : IDisposable
    {
        public PluginFixture()
        {
            Host = StandInHost.Install();
            _crmId = Host.Terminal.CrmId;
            ResetHost();
            BackEnd = new PridaRoBackEndServer { Log = null };
            BackEnd.LoadSeedFile();
            BackEnd.Start(Settings.Default.ApiGatewayBase);
            Services = new FenviLix()._pluginServices.BuildServiceProvider();
        }

        // Host ids of the back end's seed (PridaRoBackEnd.seed.json).
        public static readonly Guid CoffeeDiscountTypeId = new Guid("d15c0000-0000-4000-8000-0000000000d1");
        public static readonly Guid GiftDiscountTypeId = new Guid("61f70000-0000-4000-8000-0000000000d2");

        private readonly Guid? _crmId;

        public StandInHost Host { get; }
        public HostProduct Cappuccino { get; private set; }
        public HostProduct Latte { get; private set; }
        public HostProduct Cheesecake { get; private set; }
        public PridaRoBackEndServer BackEnd { get; }
        public ServiceProvider Services { get; }

        public T Get<T>() => Services.GetRequiredService<T>();

        /// <summary>The back end's state for the plug-in's CrmId; read it under BackEnd.Sync.</summary>
        public Tenant Tenant => BackEnd.GetTenant(Get<CrmId>().Value);

        /// <summary>
        /// Empties the host and seeds it again with the menu and discount types that the back
        /// end's seed names; the restaurant keeps its CrmId.
        /// </summary>
        public void ResetHost()
        {
            Host.Reset();
            Host.Terminal.CrmId = _crmId;
            var coffee = new HostProductCategory { Name = "Кофе" };
            var desserts = new HostProductCategory { Name = "Десерты" };
            // Fixed ids: the plug-in reads the menu once (MenuInfo), as a host keeps its products.
            Cappuccino = AddProduct("Капучино", 150m, "101", coffee);
            Latte = AddProduct("Латте", 200m, "102", coffee);
            Cheesecake = AddProduct("Чизкейк", 250m, "201", desserts);
            Host.AddDiscountType("Кофе -10%", CoffeeDiscountTypeId);
            Host.AddDiscountType("Десерт в подарок", GiftDiscountTypeId);
        }

        private HostProduct AddProduct(string name, decimal price, string number, HostProductCategory category)
        {
            var product = Host.AddProduct(name, price, number, category);
            product.Id = new Guid("90d00000-0000-4000-8000-000000000" + number);
            return product;
        }

        public void Dispose()
        {
            Services.Dispose();
            BackEnd.Dispose();
        }
    }

    [CollectionDefinition(Name)]
    public sealed class PluginCollection : ICollectionFixture<PluginFixture>
    {
        public const string Name = "plug-in";
    }
}

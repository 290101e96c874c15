using Microsoft.Extensions.DependencyInjection;
using Microsoft.Owin;
using Owin;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Dependencies;

namespace Resto.Front.Api.FenviLix.HostedService
{
    /// <summary>
    /// Стартап.
    /// </summary>
    public sealed class Startup
    {
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Инициализировать новый экземпляр <see cref="Startup"/>.
        /// </summary>
        /// <param name="serviceProvider">Провайдер сервисов.</param>
        public Startup(IServiceProvider serviceProvider)
        {
            this._serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Конфигурация.
        /// </summary>
        /// <param name="app">Приложения билдер.</param>
        public void Configuration(IAppBuilder app)
        {
            var config = this.GetWebApiConfiguration();

            // /ping answers 204 before Web API, so a health check needs no controller or DI.
            app.Map("/ping", builder =>
            {
                builder.Run(ctx =>
                {
                    ctx.Response.StatusCode = (int)HttpStatusCode.NoContent;
                    return Task.CompletedTask;
                });
            });

            app.UseWebApi(config);
        }

        private HttpConfiguration GetWebApiConfiguration()
        {
            var config = new HttpConfiguration();

            config.MapHttpAttributeRoutes();
            config.DependencyResolver =
                new PluginDiDependencyResolver(this._serviceProvider);

            return config;
        }
    }

    /// <summary>
    /// Реализация <see cref="IDependencyResolver"/> для создания контроллера WEB Api плагина.
    /// </summary>
    public sealed class PluginDiDependencyResolver : IDependencyResolver
    {
        /// <summary>
        /// A single scope lives as long as the resolver, so scoped services resolved at root are
        /// shared across requests.
        /// </summary>
        private readonly Microsoft.Extensions.DependencyInjection.IServiceScope _scope;

        /// <summary>
        /// Инициализировать новый экземпляр <see cref="PluginDiDependencyResolver"/>.
        /// </summary>
        /// <param name="serviceProvider">Провайдер сервисов.</param>
        public PluginDiDependencyResolver(IServiceProvider serviceProvider)
        {
            // Each resolver owns its scope and disposes it in Dispose.
            this._scope = serviceProvider.CreateScope();
        }

        /// <summary>
        /// Прочитать сервис.
        /// </summary>
        /// <param name="serviceType">Тип сервиса.</param>
        /// <returns>Сервис.</returns>
        public object GetService(Type serviceType)
        {
            return this._scope.ServiceProvider.GetService(serviceType);
        }

        /// <summary>
        /// Прочитать сервисы.
        /// </summary>
        /// <param name="serviceType">Тип сервиса.</param>
        /// <returns>Сервисы.</returns>
        public System.Collections.Generic.IEnumerable<object> GetServices(
            Type serviceType)
        {
            return this._scope.ServiceProvider.GetServices(serviceType);
        }

        /// <summary>
        /// Установить область видимости DI контейнера.
        /// </summary>
        /// <returns>Разрешение зависимости.</returns>
        public IDependencyScope BeginScope()
        {
            // Each request scope is created from the parent's scope provider, so its scoped
            // services are separate from the root resolver's.
            return new PluginDiDependencyResolver(this._scope.ServiceProvider);
        }

        /// <summary>
        /// Удалить.
        /// </summary>
        public void Dispose()
        {
            this._scope.Dispose();
        }
    }
}

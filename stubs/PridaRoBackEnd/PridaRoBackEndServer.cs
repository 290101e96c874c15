// Stands in for the loyalty back end ("PridaRo"): the server, its state and its seed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Owin;

namespace PridaRoBackEnd
{
    /// <summary>
    /// Serves the plug-in's back-end routes from in-memory state. All state is guarded by
    /// <see cref="Sync"/>; tests read or change it under that lock.
    /// </summary>
    public sealed class PridaRoBackEndServer : IDisposable
    {
        public const string SeedFileName = "PridaRoBackEnd.seed.json";

        public const string TemplateCrmId = "*";

        internal const string CrmIdProperty = "PridaRoBackEnd.CrmId";

        private IDisposable _host;

        public object Sync { get; } = new object();

        /// <summary>Tenants by CrmId, including the template "*".</summary>
        public Dictionary<string, Tenant> Tenants { get; } = new Dictionary<string, Tenant>();

        public List<Terminal> Terminals { get; } = new List<Terminal>();

        /// <summary>Issued tokens by value.</summary>
        public Dictionary<string, Token> Tokens { get; } = new Dictionary<string, Token>();

        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(24);

        /// <summary>Request lines and one-time codes go here; null silences them.</summary>
        public Action<string> Log { get; set; } = Console.WriteLine;

        public void Start(string baseUrl)
        {
            var config = CreateConfiguration();
            _host = WebApp.Start(baseUrl, app => app.UseWebApi(config));
        }

        /// <summary>The Web API configuration of the routes (also usable with an in-memory HttpServer).</summary>
        public HttpConfiguration CreateConfiguration()
        {
            var config = new HttpConfiguration();
            config.Properties[typeof(PridaRoBackEndServer)] = this;
            // Only this assembly's controller, whatever else is loaded in the AppDomain.
            config.Services.Replace(typeof(IHttpControllerTypeResolver), new ControllerTypeResolver());
            config.MapHttpAttributeRoutes();
            config.MessageHandlers.Add(new AuthorizationHandler(this));
            config.Formatters.Clear();
            config.Formatters.Add(new JsonMediaTypeFormatter
            {
                SerializerSettings = { ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() } },
            });
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            config.EnsureInitialized();
            return config;
        }

        /// <summary>Seeds the tenants of a JSON file (a list of tenants); by default the shipped file.</summary>
        public void LoadSeedFile(string path = null)
        {
            path = path ?? Path.Combine(Path.GetDirectoryName(typeof(PridaRoBackEndServer).Assembly.Location), SeedFileName);
            foreach (var tenant in JsonConvert.DeserializeObject<List<Tenant>>(File.ReadAllText(path)))
            {
                Seed(tenant);
            }
        }

        /// <summary>Adds or replaces the tenant of tenant.CrmId (null or "*" is the template).</summary>
        public void Seed(Tenant tenant)
        {
            lock (Sync)
            {
                tenant.CrmId = tenant.CrmId ?? TemplateCrmId;
                Tenants[tenant.CrmId] = tenant;
            }
        }

        /// <summary>The tenant of a CrmId, copied from the template on first use.</summary>
        public Tenant GetTenant(string crmId)
        {
            lock (Sync)
            {
                if (!Tenants.TryGetValue(crmId, out var tenant))
                {
                    tenant = Tenants.TryGetValue(TemplateCrmId, out var template)
                        ? JsonConvert.DeserializeObject<Tenant>(JsonConvert.SerializeObject(template))
                        : new Tenant();
                    tenant.CrmId = crmId;
                    Tenants[crmId] = tenant;
                }

                return tenant;
            }
        }

        /// <summary>Revokes every token, so the next business call gets 401.</summary>
        public void InvalidateTokens()
        {
            lock (Sync)
            {
                Tokens.Clear();
            }
        }

        public void Dispose()
        {
            _host?.Dispose();
            _host = null;
        }

        /// <summary>The CrmId of a valid Bearer token, or null.</summary>
        private string Authorize(HttpRequestMessage request)
        {
            var auth = request.Headers.Authorization;
            if (auth == null || !string.Equals(auth.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase) || auth.Parameter == null)
            {
                return null;
            }

            lock (Sync)
            {
                if (!Tokens.TryGetValue(auth.Parameter, out var token) || token.ExpiresAt <= DateTimeOffset.UtcNow)
                {
                    return null;
                }

                string headerCrmId = HeaderCrmId(request);
                return headerCrmId == null || headerCrmId == token.CrmId ? token.CrmId : null;
            }
        }

        internal static string HeaderCrmId(HttpRequestMessage request) =>
            request.Headers.TryGetValues("CrmId", out var values) ? values.FirstOrDefault() : null;

        private sealed class ControllerTypeResolver : IHttpControllerTypeResolver
        {
            public ICollection<Type> GetControllerTypes(IAssembliesResolver assembliesResolver) =>
                new[] { typeof(BackEndController) };
        }

        /// <summary>
        /// Business routes need a valid Bearer token (401 otherwise); terminal register and login
        /// do not. Every request is logged.
        /// </summary>
        private sealed class AuthorizationHandler : DelegatingHandler
        {
            private readonly PridaRoBackEndServer _server;

            public AuthorizationHandler(PridaRoBackEndServer server)
            {
                _server = server;
            }

            protected override async Task<HttpResponseMessage> SendAsync(
                HttpRequestMessage request,
                CancellationToken cancellationToken)
            {
                string path = request.RequestUri.AbsolutePath.TrimEnd('/');
                HttpResponseMessage response;
                if (path.EndsWith("/api/v1/terminal/register", StringComparison.OrdinalIgnoreCase) ||
                    path.EndsWith("/api/v1/terminal/login", StringComparison.OrdinalIgnoreCase))
                {
                    response = await base.SendAsync(request, cancellationToken);
                }
                else
                {
                    string crmId = _server.Authorize(request);
                    if (crmId == null)
                    {
                        response = new HttpResponseMessage(HttpStatusCode.Unauthorized) { RequestMessage = request };
                    }
                    else
                    {
                        request.Properties[CrmIdProperty] = crmId;
                        response = await base.SendAsync(request, cancellationToken);
                    }
                }

                _server.Log?.Invoke($"PridaRo {request.Method} {request.RequestUri.PathAndQuery} -> {(int)response.StatusCode}");
                return response;
            }
        }
    }
}

// Stands in for the OWIN self-host packages: the app builder, Map/Run, and Web API hosting (UseWebApi).
using Microsoft.Owin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Hosting;

namespace Owin
{
    /// <summary>
    /// Empty here; the OWIN IAppBuilder also has Use, Build, New and Properties.
    /// </summary>
    public interface IAppBuilder
    {
    }

    public static class AppBuilderExtensions
    {
        // HttpListener sets these itself and refuses them in its header collection.
        private static readonly HashSet<string> ListenerHeaders = new HashSet<string>(
            new[] { "Content-Length", "Transfer-Encoding", "Keep-Alive", "Connection" },
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Microsoft.Owin's Map rejects a pathMatch that ends in a slash; this stub accepts any
        /// string.
        /// </summary>
        public static IAppBuilder Map(this IAppBuilder app, string pathMatch, Action<IAppBuilder> configuration)
        {
            var branch = new AppBuilder();
            configuration(branch);
            var builder = (AppBuilder)app;
            builder.Disposables.Add(branch);
            builder.Steps.Add(async context =>
            {
                var path = context.Path;
                if (!path.StartsWith(pathMatch, StringComparison.OrdinalIgnoreCase)
                    || (path.Length > pathMatch.Length && path[pathMatch.Length] != '/'))
                {
                    return false;
                }

                // Only Path is trimmed, and it stays trimmed afterwards. Microsoft.Owin's Map also
                // appends the match to PathBase and restores both after the branch.
                context.Path = path.Substring(pathMatch.Length);
                if (!await branch.InvokeAsync(context))
                {
                    context.StatusCode = 404;
                }

                return true;
            });
            return app;
        }

        public static void Run(this IAppBuilder app, Func<IOwinContext, Task> handler)
        {
            ((AppBuilder)app).Steps.Add(async context =>
            {
                await handler(context);
                return true;
            });
        }

        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            configuration.EnsureInitialized();
            var invoker = new HttpMessageInvoker(new HttpServer(configuration));
            var builder = (AppBuilder)app;
            builder.Disposables.Add(invoker);
            builder.Steps.Add(async context =>
            {
                // This step always counts as handled and passes CancellationToken.None. The
                // Microsoft.Owin Web API adapter passes a request that matches no route on to the
                // next component and cancels with the request.
                await SendToWebApiAsync(invoker, context.ListenerContext);
                return true;
            });
            return app;
        }

        private static async Task SendToWebApiAsync(HttpMessageInvoker invoker, HttpListenerContext listenerContext)
        {
            var source = listenerContext.Request;
            using (var request = new HttpRequestMessage(new HttpMethod(source.HttpMethod), source.Url))
            {
                if (source.HasEntityBody)
                {
                    request.Content = new StreamContent(source.InputStream);
                }

                foreach (var name in source.Headers.AllKeys)
                {
                    var value = source.Headers[name];
                    if (!request.Headers.TryAddWithoutValidation(name, value))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(name, value);
                    }
                }

                request.Properties[HttpPropertyKeys.IsLocalKey] = new Lazy<bool>(() => source.IsLocal);

                using (var response = await invoker.SendAsync(request, CancellationToken.None))
                {
                    var target = listenerContext.Response;
                    target.StatusCode = (int)response.StatusCode;
                    IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers = response.Headers;
                    if (response.Content != null)
                    {
                        headers = headers.Concat(response.Content.Headers);
                    }

                    foreach (var header in headers.Where(h => !ListenerHeaders.Contains(h.Key)))
                    {
                        foreach (var value in header.Value)
                        {
                            target.AppendHeader(header.Key, value);
                        }
                    }

                    if (response.Content != null)
                    {
                        var body = await response.Content.ReadAsByteArrayAsync();
                        target.ContentLength64 = body.Length;
                        await target.OutputStream.WriteAsync(body, 0, body.Length);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A pipeline of steps tried in order; a step returns true when it handled the request.
    /// </summary>
    internal sealed class AppBuilder : IAppBuilder, IDisposable
    {
        public List<Func<OwinContext, Task<bool>>> Steps { get; } = new List<Func<OwinContext, Task<bool>>>();

        public List<IDisposable> Disposables { get; } = new List<IDisposable>();

        public async Task<bool> InvokeAsync(OwinContext context)
        {
            foreach (var step in Steps)
            {
                if (await step(context))
                {
                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
            foreach (var disposable in Disposables)
            {
                disposable.Dispose();
            }
        }
    }
}

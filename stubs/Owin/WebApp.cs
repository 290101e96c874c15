// Stands in for the OWIN self-host packages: WebApp.Start serving the app on System.Net.HttpListener.
using Owin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>
        /// Builds the app and serves it at <paramref name="url"/> (e.g. "http://127.0.0.1:5090/",
        /// "http://+:5090") until the result is disposed.
        /// </summary>
        public static IDisposable Start(string url, Action<IAppBuilder> startup)
        {
            var app = new AppBuilder();
            try
            {
                startup(app);
                return new Server(url.EndsWith("/") ? url : url + "/", app);
            }
            catch
            {
                app.Dispose();
                throw;
            }
        }

        private sealed class Server : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly AppBuilder _app;
            private readonly HashSet<Task> _pending = new HashSet<Task>();
            private readonly Task _loop;
            private volatile bool _stopping;

            public Server(string prefix, AppBuilder app)
            {
                _app = app;
                _listener.Prefixes.Add(prefix);
                _listener.Start();
                _loop = Task.Run(LoopAsync);
            }

            public void Dispose()
            {
                // Requests already taken are answered before the listener closes (closing it cuts
                // them off); the flag is set first because Close may resume the loop inline.
                _stopping = true;
                WaitPending();
                _listener.Close();
                _loop.Wait();
                WaitPending();
                _app.Dispose();
            }

            private void WaitPending()
            {
                Task[] pending;
                lock (_pending)
                {
                    pending = _pending.ToArray();
                }

                Task.WaitAll(pending, TimeSpan.FromSeconds(5));
            }

            private async Task LoopAsync()
            {
                while (!_stopping)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        // Closing the listener ends the wait with an exception; the loop test then exits.
                        continue;
                    }

                    var task = Task.Run(() => HandleAsync(context));
                    lock (_pending)
                    {
                        _pending.Add(task);
                    }

                    _ = task.ContinueWith(t =>
                    {
                        lock (_pending)
                        {
                            _pending.Remove(t);
                        }
                    });
                }
            }

            private async Task HandleAsync(HttpListenerContext listenerContext)
            {
                var response = listenerContext.Response;
                try
                {
                    bool handled;
                    try
                    {
                        handled = await _app.InvokeAsync(new OwinContext(listenerContext));
                    }
                    catch (Exception)
                    {
                        response.StatusCode = 500;
                        handled = true;
                    }

                    if (!handled)
                    {
                        response.StatusCode = 404;
                    }

                    response.Close();
                }
                catch (Exception)
                {
                    // The client went away or the listener was closed mid-response.
                    response.Abort();
                }
            }
        }
    }
}

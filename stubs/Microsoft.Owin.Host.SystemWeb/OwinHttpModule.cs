// Stand-in for Microsoft.Owin.Host.SystemWeb, written from the project's callers: the module
// finds [assembly: OwinStartup], runs Startup.Configuration on the first request (Startup reads
// HttpContext.Current.Request.Url, which is real only then), and runs the middleware on every
// request. A request that the middleware answers ends here; the others go on in ASP.NET with
// the user the middleware set.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using Microsoft.Owin.Builder;

namespace Microsoft.Owin.Host.SystemWeb
{
    public sealed class OwinHttpModule : IHttpModule
    {
        private const string PassedThrough = "host.PassedThrough";
        private static readonly object Sync = new object();
        private static OwinMiddleware _pipeline;

        public void Init(HttpApplication application)
        {
            application.BeginRequest += (sender, e) => OnBeginRequest(application);
        }

        public void Dispose()
        {
        }

        private static OwinMiddleware Pipeline()
        {
            lock (Sync)
            {
                if (_pipeline == null)
                {
                    var startup = BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                        .SelectMany(a => a.GetCustomAttributes<OwinStartupAttribute>()).First().StartupType;
                    var builder = new AppBuilder();
                    startup.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup), new object[] { builder });
                    _pipeline = builder.Build(new EndOfPipeline());
                }
                return _pipeline;
            }
        }

        private static void OnBeginRequest(HttpApplication application)
        {
            var http = application.Context;
            var owin = new OwinContext(new SystemWebRequest(http));
            owin.Request.Method = http.Request.HttpMethod;
            owin.Request.Uri = http.Request.Url;
            owin.Request.Body = http.Request.InputStream;
            foreach (string name in http.Request.Headers)
                owin.Request.Headers[name] = http.Request.Headers.GetValues(name);

            // Mono keeps HttpContext.Current in the call context slot "c"; held as logical data it
            // flows past an await, as it does under IIS.
            CallContext.LogicalSetData("c", http);
            try
            {
                Pipeline().Invoke(owin).GetAwaiter().GetResult();
            }
            finally
            {
                CallContext.FreeNamedDataSlot("c");
                HttpContext.Current = http;
            }

            foreach (var header in owin.Response.Headers)
            {
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    http.Response.ContentType = header.Value[0];
                else if (!header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    foreach (var value in header.Value)
                        http.Response.AppendHeader(header.Key, value);
            }
            if (owin.Environment.ContainsKey(PassedThrough))
                return;
            http.Response.StatusCode = owin.Response.StatusCode;
            if (owin.Response.Body.Length > 0)
                owin.Response.Body.WriteTo(http.Response.OutputStream);
            application.CompleteRequest();
        }

        /// <summary>The request's user is ASP.NET's own, so [Authorize] and HttpContext.Current.User agree.</summary>
        private sealed class SystemWebRequest : OwinRequest
        {
            private readonly HttpContext _http;

            public SystemWebRequest(HttpContext http)
            {
                _http = http;
            }

            public override IPrincipal User
            {
                get { return _http.User; }
                set { _http.User = value; }
            }
        }

        private sealed class EndOfPipeline : OwinMiddleware
        {
            public EndOfPipeline() : base(null)
            {
            }

            public override Task Invoke(OwinContext context)
            {
                context.Environment[PassedThrough] = true;
                return Task.FromResult<object>(null);
            }
        }
    }
}

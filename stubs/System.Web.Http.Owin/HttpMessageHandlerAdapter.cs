// Stand-in for System.Web.Http.Owin, written from the project's callers (Startup:
// app.UseWebApi(config)): each request goes through Web API's HttpServer with that
// configuration, as the request's user; a request no route matches goes on down the pipeline.
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;
using Microsoft.Owin;

namespace System.Web.Http.Owin
{
    public class HttpMessageHandlerAdapter : OwinMiddleware
    {
        private readonly HttpConfiguration _config;
        private readonly HttpMessageInvoker _invoker;

        public HttpMessageHandlerAdapter(OwinMiddleware next, HttpConfiguration config) : base(next)
        {
            _config = config;
            _invoker = new HttpMessageInvoker(new HttpServer(config));
        }

        public override async Task Invoke(OwinContext context)
        {
            var owinRequest = context.Request;
            var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri)
            {
                Content = new StreamContent(owinRequest.Body)
            };
            foreach (var header in owinRequest.Headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            // In this stub VirtualPathRoot is fixed at "/", IsLocal stays false and the call below
            // is never cancelled. The Katana adapter takes these from the OWIN request (its path
            // base, local flag and call cancellation), so a mounted app or the LocalOnly
            // error-detail policy behaves differently here.
            request.SetRequestContext(new HttpRequestContext
            {
                Configuration = _config,
                Principal = owinRequest.User,
                VirtualPathRoot = "/",
                Url = new UrlHelper(request)
            });

            using (var response = await _invoker.SendAsync(request, CancellationToken.None))
            {
                if (response.StatusCode == HttpStatusCode.NotFound && request.Properties.ContainsKey(HttpPropertyKeys.NoRouteMatched))
                {
                    await Next.Invoke(context);
                    return;
                }

                context.Response.StatusCode = (int)response.StatusCode;
                var headers = response.Content == null ? response.Headers : response.Headers.Concat(response.Content.Headers);
                foreach (var header in headers)
                    context.Response.Headers[header.Key] = header.Value.ToArray();
                if (response.Content != null)
                    await response.Content.CopyToAsync(context.Response.Body);
            }
        }
    }
}

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, System.Web.Http.HttpConfiguration configuration)
        {
            return app.Use(typeof(System.Web.Http.Owin.HttpMessageHandlerAdapter), configuration);
        }
    }
}

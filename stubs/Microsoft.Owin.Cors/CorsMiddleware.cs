// Stand-in for Microsoft.Owin.Cors, written from the project's callers (Startup:
// UseCors(CorsOptions.AllowAll)): any origin, method and header, with credentials. A preflight
// request is answered here; other requests get the headers and go on.
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Cors;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static CorsOptions AllowAll
        {
            get { return new CorsOptions(); }
        }
    }

    public class CorsMiddleware : OwinMiddleware
    {
        /// <summary>
        /// The options argument is never read, so this stub always acts as AllowAll; the real
        /// middleware takes its policy from the options' PolicyProvider.
        /// </summary>
        public CorsMiddleware(OwinMiddleware next, CorsOptions options) : base(next)
        {
        }

        public override Task Invoke(OwinContext context)
        {
            var request = context.Request;
            var origin = request.GetHeader("Origin");
            if (origin == null)
                return Next.Invoke(context);

            var headers = context.Response.Headers;
            headers["Access-Control-Allow-Origin"] = new[] { origin };
            headers["Access-Control-Allow-Credentials"] = new[] { "true" };
            var method = request.GetHeader("Access-Control-Request-Method");
            if (request.Method != "OPTIONS" || method == null)
                return Next.Invoke(context);

            headers["Access-Control-Allow-Methods"] = new[] { method };
            var requested = request.GetHeader("Access-Control-Request-Headers");
            if (requested != null)
                headers["Access-Control-Allow-Headers"] = new[] { requested };
            return Task.FromResult<object>(null);
        }
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(typeof(CorsMiddleware), options);
        }
    }
}

// Stand-in for System.Web.Http.Cors, written from the project's callers (WebApiConfig:
// config.EnableCors(new EnableCorsAttribute("*", "*", "*"))): a message handler answers a
// preflight request and marks the responses to an allowed origin.
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Cors;

namespace System.Web.Http.Cors
{
    /// <summary>
    /// Putting this attribute on a controller or action does nothing in this stub: only the
    /// instance given to EnableCors is used, for every request. Web API's own CORS support also
    /// reads the attribute from each controller and action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class EnableCorsAttribute : Attribute
    {
        private readonly string[] _origins, _headers, _methods;

        /// <summary>Each argument is a comma-separated list, or "*" for any.</summary>
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            _origins = Split(origins);
            _headers = Split(headers);
            _methods = Split(methods);
        }

        private static string[] Split(string list)
        {
            return list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
        }

        private static bool Allows(string[] allowed, string value)
        {
            return allowed.Contains("*") || allowed.Contains(value, StringComparer.OrdinalIgnoreCase);
        }

        internal async Task<HttpResponseMessage> Apply(HttpRequestMessage request, Func<Task<HttpResponseMessage>> next)
        {
            var origin = request.Headers.Contains("Origin") ? request.Headers.GetValues("Origin").First() : null;
            if (origin == null || !Allows(_origins, origin))
                return await next();

            var allowOrigin = _origins.Contains("*") ? "*" : origin;
            if (request.Method != HttpMethod.Options || !request.Headers.Contains("Access-Control-Request-Method"))
            {
                var response = await next();
                response.Headers.Add("Access-Control-Allow-Origin", allowOrigin);
                return response;
            }

            var method = request.Headers.GetValues("Access-Control-Request-Method").First();
            var headers = request.Headers.Contains("Access-Control-Request-Headers")
                ? Split(string.Join(",", request.Headers.GetValues("Access-Control-Request-Headers"))) : new string[0];
            if (!Allows(_methods, method) || !headers.All(h => Allows(_headers, h)))
                return request.CreateResponse(HttpStatusCode.BadRequest);
            var preflight = request.CreateResponse(HttpStatusCode.OK);
            preflight.Headers.Add("Access-Control-Allow-Origin", allowOrigin);
            preflight.Headers.Add("Access-Control-Allow-Methods", method);
            if (headers.Length > 0)
                preflight.Headers.Add("Access-Control-Allow-Headers", string.Join(",", headers));
            return preflight;
        }
    }

    internal sealed class CorsMessageHandler : DelegatingHandler
    {
        private readonly EnableCorsAttribute _policy;

        public CorsMessageHandler(EnableCorsAttribute policy)
        {
            _policy = policy;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return _policy.Apply(request, () => base.SendAsync(request, cancellationToken));
        }
    }
}

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        public static void EnableCors(this HttpConfiguration httpConfiguration, EnableCorsAttribute defaultPolicyProvider)
        {
            httpConfiguration.MessageHandlers.Add(new CorsMessageHandler(defaultPolicyProvider));
        }
    }
}

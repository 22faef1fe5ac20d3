using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NiisApiGateway.Common
{
    /// <summary>
    /// Sets the request thread's UI culture from the first Accept-Language the API supports, so
    /// the messages of NiisResources follow the caller's language; without one it is the first
    /// (Vietnamese). Number and date formats (CurrentCulture) are left alone.
    /// </summary>
    public class LanguageMessageHandler : DelegatingHandler
    {
        private static readonly string[] SupportedLanguages = { "vi-VN", "en-US" };

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var language = request.Headers.AcceptLanguage.OrderByDescending(x => x.Quality ?? 1)
                .Select(x => SupportedLanguages.FirstOrDefault(s => s.StartsWith(x.Value.Split('-')[0] + "-", StringComparison.OrdinalIgnoreCase)))
                .FirstOrDefault(x => x != null);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(language ?? SupportedLanguages[0]);
            return base.SendAsync(request, cancellationToken);
        }
    }
}

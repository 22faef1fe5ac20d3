/*
 * Configures the Web API routes, cross-origin access and a language message handler.
 * Global.Application_Start calls it through GlobalConfiguration.Configure.
 */
using System;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Cors;

namespace NiisApiGateway
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // The substring flag is true, so any Accept header that contains text/html gets JSON
            // back. A browser sending "text/html,application/xhtml+xml,..." therefore sees JSON
            // instead of XML.
            GlobalConfiguration.Configuration.Formatters.JsonFormatter.MediaTypeMappings.Add(
                new RequestHeaderMapping("Accept", "text/html", StringComparison.InvariantCultureIgnoreCase, true, "application/json"));


            // Use this class to set configuration options for your API
            EnableCrossSiteRequests(config);

            // Web API routes
            AddRoutes(config);
        }

        private static void AddRoutes(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();

            // Actions are picked by name. For example, api/Sms/Send/5 calls Send on SmsController
            // with id 5, and the id may be left off.
            config.Routes.MapHttpRoute(
                name: "Action",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            // SET UP LANGUAGE
            config.MessageHandlers.Add(new Common.LanguageMessageHandler());
        }

        private static void EnableCrossSiteRequests(HttpConfiguration config)
        {
            // Allows every origin, request header and HTTP method.
            var cors = new EnableCorsAttribute(origins: "*", headers: "*", methods: "*");
            config.EnableCors(cors);
        }
    }
}

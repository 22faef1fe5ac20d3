using System;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Business.CommonHelper;
using log4net.Config;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.DataHandler.Encoder;
using Microsoft.Owin.Security.Jwt;
using Microsoft.Owin.Security.OAuth;
using NiisApiGateway.Providers;
using Owin;
using NiisApiGateway.Common;

[assembly: OwinStartup(typeof(NiisApiGateway.Startup))]

namespace NiisApiGateway
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            HttpConfiguration config = new HttpConfiguration();

            // Configure token access issuer 
            ConfigureOAuthTokenGeneration(app);

            // Configure token access consumption
            ConfigureOAuthTokenConsumption(app);

            // Configure Web API and make sure this line stays before
            // any other Middleware that interacts with HttpContext, 
            // otherwise that middleware will not receive OwinContext 
            // like HttpContextWrapper or Request.GetOwinContext().
            ConfigureWebApi(config);

            // Enable CORS (Cross Origin Resource Sharing) for making
            // request using browser from a different domain
            app.UseCors(Microsoft.Owin.Cors.CorsOptions.AllowAll);

            // Register the middleware to make it run in IIS pipeline.
            app.UseWebApi(config);
            XmlConfigurator.Configure();
        }

        private void ConfigureOAuthTokenGeneration(IAppBuilder app)
        {
            var OAUTH_URL = AppSettingsHelper.Get<string>("OAUTH_URL");
            var OAUTH_PORT = AppSettingsHelper.Get<int>("OAUTH_PORT");
            var baseUrl = HttpContext.Current.Request.Url.Scheme + Uri.SchemeDelimiter + OAUTH_URL + (HttpContext.Current.Request.Url.IsDefaultPort ? "" : ":" + OAUTH_PORT);

            // Configure the application for OAuth based flow
            OAuthAuthorizationServerOptions oAuthServerOptions = new OAuthAuthorizationServerOptions
            {
                // The Path For generating the Toekn
                TokenEndpointPath = new PathString("/oauth/token"),
                //Token expiration time
                AccessTokenExpireTimeSpan = TimeSpan.FromDays(1),
                //HTTPS is allowed only AllowInsecureHttp = false
                AllowInsecureHttp = true,

                // Authorization server provider which controls the lifecycle of Authorization Server
                Provider = new CustomOAuthProvider(),

                AccessTokenFormat = new CustomJwtFormat(baseUrl)
            };
            app.UseOAuthAuthorizationServer(oAuthServerOptions);
        }

        private void ConfigureOAuthTokenConsumption(IAppBuilder app)
        {
            string issuer = System.Configuration.ConfigurationManager.AppSettings["as:SubscriberId"];
            string appSecret = System.Configuration.ConfigurationManager.AppSettings["as:SubscriberSecret"];

            var OAUTH_URL = AppSettingsHelper.Get<string>("OAUTH_URL");
            var OAUTH_PORT = AppSettingsHelper.Get<int>("OAUTH_PORT");

            var baseUrl = HttpContext.Current.Request.Url.Scheme + Uri.SchemeDelimiter + OAUTH_URL + (HttpContext.Current.Request.Url.IsDefaultPort ? "" : ":" + OAUTH_PORT);
            var _secret = TextEncodings.Base64Url.Decode(appSecret);

            app.UseJwtBearerAuthentication(
                new JwtBearerAuthenticationOptions
                {
                    AuthenticationMode = AuthenticationMode.Active,
                    AllowedAudiences = new[] { issuer },
                    IssuerSecurityTokenProviders = new IIssuerSecurityTokenProvider[]
                    {
                        new SymmetricKeyIssuerSecurityTokenProvider(baseUrl, _secret)
                    }
                });
        }

        private void ConfigureWebApi(HttpConfiguration config)
        {
            // SET UP LANGUAGE
            config.MessageHandlers.Add(new LanguageMessageHandler());

            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "Action",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}

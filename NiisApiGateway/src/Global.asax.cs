/*
 * Sets up the web application once at start and wraps each request for profiling.
 * Application_Start registers MVC areas, the Web API configuration, MVC routes, JSON settings and
 * log4net, in that order. Each request from the local machine starts a MiniProfiler session, and
 * the end-of-request handler stops it.
 */
using System;
using System.Linq.Expressions;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using StackExchange.Profiling;

namespace NiisApiGateway
{
    public class Global : HttpApplication
    {
        static readonly ILog log = LogManager.GetLogger(typeof(Global));

        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();

            GlobalConfiguration.Configure(new Action<HttpConfiguration>(WebApiConfig.Register));
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            // With Populate, JSON members missing from a request body are set from their
            // DefaultValue attribute during deserialization instead of being left at the CLR
            // default.
            GlobalConfiguration.Configuration.Formatters.JsonFormatter.SerializerSettings.DefaultValueHandling = DefaultValueHandling.Populate;
            XmlConfigurator.Configure();
        }


        protected void Application_BeginRequest()
        {
            // Only local requests are profiled, so remote callers never start a profiler session.
            if (Request.IsLocal)
            { MiniProfiler.Start(); }
        }

        private void application_EndRequest(object sender, EventArgs e)
        {
            //stop the mini profiler at the end of every request.
            MiniProfiler.Stop(discardResults: false);
        }       
    }
}

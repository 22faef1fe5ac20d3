using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace NiisApiGateway
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            #region MVC

            // Keeps .axd handler requests out of MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // No action default is given, so a URL must name the action. For example,
            // /Report/List/7 gives controller Report, action List and id 7.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Index", id = UrlParameter.Optional }
            );

            #endregion
        }
    }
}

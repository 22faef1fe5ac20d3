/*
 * Adds MVC's HandleErrorAttribute as a global filter, so every MVC controller action gets its
 * error handling.
 */
using System.Web;
using System.Web.Mvc;

namespace NiisApiGateway
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}

/*
 * Maps one default route at start, so a bare URL reaches Totem's Visor action and id stays
 * optional.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Jaldatia.Totem.Web
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Totem", action = "Visor", id = UrlParameter.Optional });
        }
    }
}

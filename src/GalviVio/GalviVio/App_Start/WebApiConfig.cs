/*
 * Routes Web API requests shaped api/{controller}/{id}, id optional, e.g. api/values and
 * api/values/5.
 */
using System.Web.Http;

namespace GalviVio {
    public static class WebApiConfig {
        public static void Register(HttpConfiguration config) {
            // Web API 路由
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}

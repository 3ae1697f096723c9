using System.Reflection;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json.Linq;

namespace Jaldatia.Totem.Tests
{
    // Changes a setting that an object read from its appSettings, gives a controller a request,
    // and reads the services stand-in's record of the transactions it received.
    public static class TestSettings
    {
        public static T Set<T>(T target, string field, object value)
        {
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
            return target;
        }

        public static T WithRequest<T>(T controller, string query) where T : Controller
        {
            controller.ControllerContext = new ControllerContext(new Contexto(query), new RouteData(), controller);
            return controller;
        }

        // A request of its own: under Mono, System.Web's HttpContext and HttpUtility turn ConfigurationManager to the web configuration.
        public class Contexto : HttpContextBase
        {
            private readonly Peticion peticion;
            private readonly IDictionary items = new Hashtable();

            public Contexto(string query)
            {
                var valores = new NameValueCollection();
                foreach (var par in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    valores[par.Split('=')[0]] = par.Split('=')[1];
                }
                peticion = new Peticion(valores);
            }

            public override HttpRequestBase Request => peticion;
            public override IDictionary Items => items;
        }

        public class Peticion : HttpRequestBase
        {
            private readonly NameValueCollection valores;

            public Peticion(NameValueCollection valores)
            {
                this.valores = valores;
            }

            public override string this[string key] => valores[key];
            public override NameValueCollection QueryString => valores;
            public override NameValueCollection Form => new NameValueCollection();
        }

        public static JArray Transacciones()
        {
            var archivo = System.Environment.GetEnvironmentVariable("JALDATIA_SERVICES_STATE") ?? "/tmp/jaldatia-services/transacciones.json";
            return File.Exists(archivo) ? JArray.Parse(File.ReadAllText(archivo)) : new JArray();
        }

        public static JObject Json(ActionResult result)
        {
            return JObject.FromObject(((JsonResult)result).Data);
        }
    }
}

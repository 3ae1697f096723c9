using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json.Linq;

namespace Jaldatia.Totem.Tests
{
    // Changes a setting that an object read from its appSettings, gives a controller a request,
    // and reads the services stand-in's record of the transactions it received.
    public static class TestSettings
    {
        private static bool configurationKept;

        // Under Mono, System.Web takes ConfigurationManager over once it starts (EF and HTML encoding start it):
        // start it once, before the tests reach it, and give the tests' own configuration back.
        public static void KeepConfiguration()
        {
            // Runs only once per process, because a second run would capture the configuration
            // System.Web has already replaced.
            if (configurationKept)
            {
                return;
            }
            // Saves the current configuration system before the System.Web static constructors
            // run, so it can be restored afterwards.
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            var config = configSystem.GetValue(null);
            RuntimeHelpers.RunClassConstructor(typeof(HttpRuntime).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(WebConfigurationManager).TypeHandle);
            // Puts back the configuration that was saved before System.Web took it over.
            configSystem.SetValue(null, config);
            configurationKept = true;
        }

        public static T Set<T>(T target, string field, object value)
        {
            // Finds only non-public instance fields declared on T itself. A wrong name gives a
            // null FieldInfo, and the call then throws NullReferenceException.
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
                    // Every pair needs an '=', or indexing [1] throws. Only the text between the
                    // first and second '=' is kept as the value, and when a key repeats, the last
                    // value wins. For example, "a=1&b=2" gives a→1 and b→2, and an empty query
                    // gives an empty collection.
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

            /// <summary>
            /// The indexer reads only the query values.
            /// </summary>
            public override string this[string key] => valores[key];
            public override NameValueCollection QueryString => valores;
            /// <summary>
            /// Always returns a new, empty collection.
            /// </summary>
            public override NameValueCollection Form => new NameValueCollection();
        }

        public static JArray Transacciones()
        {
            var archivo = System.Environment.GetEnvironmentVariable("JALDATIA_SERVICES_STATE") ?? "/tmp/jaldatia-services/transacciones.json";
            // A missing state file reads as no transactions at all.
            return File.Exists(archivo) ? JArray.Parse(File.ReadAllText(archivo)) : new JArray();
        }

        public static JObject Json(ActionResult result)
        {
            // Throws InvalidCastException when the result is not a JsonResult.
            return JObject.FromObject(((JsonResult)result).Data);
        }
    }
}

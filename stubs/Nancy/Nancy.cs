// Substituto do Nancy 1.x: modulo com rotas Get/Post/Options, pipelines Before e After, respostas JSON
// (JavaScriptSerializer), Bind<T>() e HttpUtility.ParseQueryString.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web.Script.Serialization;

namespace Nancy
{
    public enum HttpStatusCode
    {
        OK = 200,
        Forbidden = 403,
        NotFound = 404,
        InternalServerError = 500,
    }

    public class Request
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public string ContentType { get; set; }
        public RequestHeaders Headers { get; set; } = new RequestHeaders();
        internal string Corpo;
    }

    public class RequestHeaders
    {
        internal readonly NameValueCollection Valores = new NameValueCollection(StringComparer.OrdinalIgnoreCase);

        public IEnumerable<string> this[string name] => Valores.GetValues(name) ?? new string[0];
    }

    public class Response
    {
        public HttpStatusCode StatusCode { get; set; }
        public string ContentType { get; set; }
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        internal byte[] Conteudo = new byte[0];

        public Response WithHeader(string header, string value)
        {
            Headers[header] = value;
            return this;
        }
    }

    public class NancyContext
    {
        public Request Request { get; set; }
        public Response Response { get; set; }
    }

    public class ResponseFormatter
    {
        /// <summary>
        /// This serializes with JavaScriptSerializer, which keeps member names as declared, while
        /// Nancy 1.x turns them into camelCase by default.
        /// </summary>
        public Response AsJson<TModel>(TModel model, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            return new Response
            {
                StatusCode = statusCode,
                ContentType = "application/json; charset=utf-8",
                Conteudo = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(model)),
            };
        }
    }

    public class AfterPipeline
    {
        internal readonly List<Action<NancyContext>> Itens = new List<Action<NancyContext>>();

        public void AddItemToEndOfPipeline(Action<NancyContext> item) => Itens.Add(item);
    }

    public class BeforePipeline
    {
        internal readonly List<Func<NancyContext, Response>> Itens = new List<Func<NancyContext, Response>>();

        public void AddItemToEndOfPipeline(Func<NancyContext, Response> item) => Itens.Add(item);
    }

    public class RouteBuilder
    {
        internal readonly Dictionary<string, Func<dynamic, dynamic>> Rotas =
            new Dictionary<string, Func<dynamic, dynamic>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Paths match only literally, ignoring case, and the route is called with null parameters.
        /// Nancy also matches segments such as {id} and passes them in a dynamic dictionary.
        /// </summary>
        public Func<dynamic, dynamic> this[string path]
        {
            set { Rotas[path] = value; }
        }
    }

    public abstract class NancyModule
    {
        public RouteBuilder Get { get; } = new RouteBuilder();
        public RouteBuilder Post { get; } = new RouteBuilder();
        public RouteBuilder Options { get; } = new RouteBuilder();
        public BeforePipeline Before { get; } = new BeforePipeline();
        public AfterPipeline After { get; } = new AfterPipeline();
        public ResponseFormatter Response { get; } = new ResponseFormatter();
        public NancyContext Context { get; internal set; }
        public Request Request => Context?.Request;

        /// <summary>
        /// Only GET, POST and OPTIONS have builders, so any other method ends in 404. Nancy also
        /// offers Put, Delete, Patch and Head.
        /// </summary>
        internal RouteBuilder Rotas(string metodo)
        {
            switch (metodo.ToUpperInvariant())
            {
                case "GET": return Get;
                case "POST": return Post;
                case "OPTIONS": return Options;
                default: return null;
            }
        }
    }
}

namespace Nancy.ModelBinding
{
    using System.Reflection;
    using Nancy.Helpers;

    public static class ModuleExtensions
    {
        /// <summary>Preenche os campos publicos de T a partir do corpo JSON ou de formulario.</summary>
        public static T Bind<T>(this NancyModule module) where T : new()
        {
            // This fills only public fields, and only from the body. Nancy's binder also fills
            // properties and reads the query string and route parameters.
            var request = module.Request;
            var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var corpo = request.Corpo ?? "";
            if ((request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                var form = HttpUtility.ParseQueryString(corpo);
                foreach (string chave in form) valores[chave] = form[chave];
            }
            else if (corpo.Trim().Length > 0)
            {
                foreach (var par in new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(corpo))
                    valores[par.Key] = par.Value;
            }

            var modelo = new T();
            foreach (var campo in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (valores.TryGetValue(campo.Name, out var valor) && valor != null)
                    campo.SetValue(modelo, Convert.ChangeType(valor, campo.FieldType, System.Globalization.CultureInfo.InvariantCulture));
            }
            return modelo;
        }
    }
}

namespace Nancy.Helpers
{
    public static class HttpUtility
    {
        public static NameValueCollection ParseQueryString(string query)
        {
            var resultado = new NameValueCollection();
            foreach (var par in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = par.IndexOf('=');
                var chave = i < 0 ? par : par.Substring(0, i);
                var valor = i < 0 ? "" : par.Substring(i + 1);
                resultado.Add(Decodificar(chave), Decodificar(valor));
            }
            return resultado;
        }

        private static string Decodificar(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }
}

// Substituto do Nancy.Hosting.Self: NancyHost sobre System.Net.HttpListener. Cada requisicao
// roda em sua propria thread, com uma instancia nova de cada NancyModule encontrado.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Nancy.Hosting.Self
{
    public class NancyHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Type[] _modulos;

        public NancyHost(params Uri[] baseUris)
        {
            // Prefixes are added as given. Nancy's host rewrites localhost to a wildcard prefix by
            // default, which needs a URL reservation on Windows.
            foreach (var uri in baseUris) _listener.Prefixes.Add(uri.ToString());
            _modulos = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .Where(t => typeof(NancyModule).IsAssignableFrom(t) && !t.IsAbstract)
                .ToArray();
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Aceitar) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (_listener.IsListening) _listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        private void Aceitar()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                new Thread(() => Atender(ctx)) { IsBackground = true }.Start();
            }
        }

        private void Atender(HttpListenerContext http)
        {
            Response resposta;
            try
            {
                string corpo;
                using (var leitor = new StreamReader(http.Request.InputStream, http.Request.ContentEncoding ?? Encoding.UTF8))
                    corpo = leitor.ReadToEnd();
                var request = new Request
                {
                    Method = http.Request.HttpMethod,
                    Path = http.Request.Url.AbsolutePath,
                    ContentType = http.Request.ContentType,
                    Corpo = corpo,
                };
                request.Headers.Valores.Add(http.Request.Headers);
                resposta = Executar(request);
            }
            catch (Exception)
            {
                resposta = new Response { StatusCode = HttpStatusCode.InternalServerError };
            }

            try
            {
                http.Response.StatusCode = (int)resposta.StatusCode;
                if (resposta.ContentType != null) http.Response.ContentType = resposta.ContentType;
                foreach (var h in resposta.Headers) http.Response.Headers[h.Key] = h.Value;
                http.Response.ContentLength64 = resposta.Conteudo.Length;
                http.Response.OutputStream.Write(resposta.Conteudo, 0, resposta.Conteudo.Length);
                http.Response.Close();
            }
            catch (Exception) { /* cliente desconectou */ }
        }

        private Response Executar(Request request)
        {
            // The first module type, in assembly order, that has the exact path wins, and the 404
            // and 500 responses have empty bodies. Nancy ranks routes across all modules and
            // renders status pages.
            foreach (var tipo in _modulos)
            {
                var modulo = (NancyModule)Activator.CreateInstance(tipo);
                var rotas = modulo.Rotas(request.Method);
                if (rotas == null || !rotas.Rotas.TryGetValue(request.Path, out var rota)) continue;

                var contexto = new NancyContext { Request = request };
                modulo.Context = contexto;
                // Um item do Before que devolve resposta dispensa a rota; o After roda igual.
                contexto.Response = modulo.Before.Itens.Select(item => item(contexto)).FirstOrDefault(r => r != null)
                    ?? (Response)rota(null);
                foreach (var item in modulo.After.Itens) item(contexto);
                return contexto.Response;
            }
            return new Response { StatusCode = HttpStatusCode.NotFound };
        }
    }
}

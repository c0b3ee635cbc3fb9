/*
 * Checks the local agent through the HTTP client of the shared Ambiente fixture. It covers the
 * agent's page, script and stylesheet, a 404 for an unknown library file, the routes listed in
 * Swagger, the status data and CORS preflights. It also checks that malformed sign-hash and
 * sign-pdf requests get 400 with a JSON "error" text. Being in the "ambiente" collection, these
 * tests run one after another against the single agent process that the fixture started.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace Assinador.Tests;

[Collection("ambiente")]
public class AgenteTests(Ambiente ambiente)
{
    private readonly HttpClient _http = ambiente.Http;

    /// <summary>
    /// Each row gives a path, the media type it must be served with, and a fragment its body must
    /// contain; the fragment ties the files together, since the page must reference /app.js and the
    /// script must call /api/sign-pdf.
    /// </summary>
    [Theory]
    [InlineData("/", "text/html", "/app.js")]
    [InlineData("/app.js", "text/javascript", "/api/sign-pdf")]
    [InlineData("/style.css", "text/css", "body")]
    public async Task PaginaLocalServeSeusArquivos(string caminho, string tipo, string trecho)
    {
        using var r = await _http.GetAsync(caminho);
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        Assert.Equal(tipo, r.Content.Headers.ContentType!.MediaType);
        Assert.Contains(trecho, await r.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ArquivoDeLibInexistenteResponde404()
    {
        using var r = await _http.GetAsync("/lib/nada.js");
        Assert.Equal(HttpStatusCode.NotFound, r.StatusCode);
    }

    [Fact]
    public async Task SwaggerListaAApi()
    {
        // Only the presence of each path key under "paths" is checked, not its operations or
        // schemas.
        var doc = JsonDocument.Parse(await _http.GetStringAsync("/swagger/v1/swagger.json"));
        var caminhos = doc.RootElement.GetProperty("paths");
        foreach (var p in new[] { "/api/status", "/api/certificates", "/api/sign-pdf", "/api/verify" })
            Assert.True(caminhos.TryGetProperty(p, out _), p);
        using var ui = await _http.GetAsync("/swagger/index.html");
        Assert.Equal(HttpStatusCode.OK, ui.StatusCode);
    }

    [Fact]
    public async Task StatusResponde()
    {
        var st = await _http.GetFromJsonAsync<JsonElement>("/api/status");
        // local_origin must equal the address in Ambiente.Url, where the fixture starts the agent.
        Assert.Equal("3.5", st.GetProperty("version").GetString());
        Assert.Equal("http://127.0.0.1:8765", st.GetProperty("local_origin").GetString());
    }

    [Fact]
    public async Task PreflightDeOrigemHttpsRecebePermissaoDeRedePrivada()
    {
        // An HTTPS origin that asks for private network access must get its own origin echoed
        // back, Access-Control-Allow-Private-Network set to "true", and POST among the allowed
        // methods.
        using var ok = await Preflight("https://assinador.jaltedor.example", privada: true);
        Assert.Equal("https://assinador.jaltedor.example", ok.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Equal("true", ok.Headers.GetValues("Access-Control-Allow-Private-Network").Single());
        Assert.Contains("POST", ok.Headers.GetValues("Access-Control-Allow-Methods").Single());

        foreach (var origem in new[] { "http://estranho.exemplo.com", "https://sistema.exemplo.com.br", "http://127.0.0.1.exemplo.com" })
        {
            using var estranha = await Preflight(origem, privada: false);
            Assert.False(estranha.Headers.Contains("Access-Control-Allow-Origin"), origem);
        }
    }

    [Fact]
    public async Task SignHashRecusaResumoQueNaoTem32Bytes()
    {
        // The 20-byte digest is the size of SHA-1. The certificate id matches nothing, yet the
        // test expects the length message, so the digest check must report before any certificate
        // lookup error.
        using var r = await _http.PostAsJsonAsync("/api/sign-hash",
            new { cert_id = "qualquer", digest_b64 = Convert.ToBase64String(new byte[20]), hash_alg = "SHA-1", pin = "" });
        Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
        Assert.Equal("sign-hash nesta etapa aceita somente SHA-256 (32 bytes)",
            (await r.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString());
    }

    [Fact]
    public async Task SignPdfSemArquivoResponde400()
    {
        // The form carries cert_id but no file part, so the PDF is missing.
        using var form = new MultipartFormDataContent { { new StringContent("abc"), "cert_id" } };
        using var r = await _http.PostAsync("/api/sign-pdf", form);
        Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
        Assert.Equal("certificado e PDF obrigatorios",
            (await r.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString());
    }

    /// <summary>
    /// Builds an OPTIONS request to /api/sign-data the way a browser preflight does; the
    /// private-network request header is added only when privada is true, which is how the two
    /// halves of the preflight test differ.
    /// </summary>
    private Task<HttpResponseMessage> Preflight(string origem, bool privada)
    {
        var req = new HttpRequestMessage(HttpMethod.Options, "/api/sign-data");
        req.Headers.Add("Origin", origem);
        req.Headers.Add("Access-Control-Request-Method", "POST");
        req.Headers.Add("Access-Control-Request-Headers", "content-type");
        if (privada) req.Headers.Add("Access-Control-Request-Private-Network", "true");
        return _http.SendAsync(req);
    }
}

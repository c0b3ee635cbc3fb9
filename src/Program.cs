/*
 * Runs a local HTTP agent on the loopback port that lets web pages list the certificates in the
 * user's Windows store and use them to validate, sign data, hashes, batches and PDFs, and verify
 * signatures. Startup has a fixed order: an --apply-update argument only applies the update and
 * exits, a true result from the installer relocation exits, and otherwise a named mutex lets only
 * the first instance continue. One StoreBackend instance is shared by every endpoint, and the
 * certificate and signing endpoints turn any exception into a 400 JSON carrying the exception
 * message. CORS with a custom origin check, plus a middleware adding private-network headers, lets
 * allowed pages call this plain HTTP loopback server. Background tasks warm PKI validation and
 * check for updates, and the mutex is disposed once the server stops.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Assinador.Agent;

// Agente local do Jaltedor no Windows. Usa o repositorio de certificados do Windows.
// PIN/senha e decidido pelo Windows/driver, nunca trafega pela pagina.
if (args.Any(a => string.Equals(a, "--apply-update", StringComparison.OrdinalIgnoreCase)))
{
    // This branch returns before the mutex is created or the server is built, so the update step
    // never holds the single-instance lock.
    AutoUpdate.ApplyFromSelf();
    return;
}

// A true result ends this process before it takes the lock or opens the port.
if (Installer.RelocateToInstallDir()) return;

// Cliques paralelos (multiplos abas/popups) disparam o agente em paralelo. So
// toleramos UMA instancia; as demais saem antes de tocar em disco/porta. O lock so
// e segurado durante a execucao do agente, nunca durante a auto-atualizacao
// (que trata a concorrencia por si e relanca via --apply-update).
var mutex = new Mutex(true, @"Local\AssinadorJaltedor", out bool primeiraInstancia);
try
{
// Later instances return here, and the finally block still disposes their handle.
if (!primeiraInstancia) return;

// This single backend is captured by every endpoint lambda, so concurrent requests share it.
var backend = new StoreBackend();

var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    ContentRootPath = AppContext.BaseDirectory,
});
builder.Logging.ClearProviders(); // sem logs de console; nunca registrar dados
// The form limit and the Kestrel body limit below use the same 20,000,000 bytes, so a multipart
// upload is cut off at one consistent size.
builder.Services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(o => o.MultipartBodyLengthLimit = 20_000_000);
builder.WebHost.ConfigureKestrel(o =>
{
    o.Limits.MaxRequestBodySize = 20_000_000;
    // ListenLocalhost binds only loopback addresses on Installer.Port, so the API is not exposed
    // on the network.
    o.ListenLocalhost(Installer.Port);
});
builder.Services.AddEndpointsApiExplorer();
builder.Services.AddSwaggerGen(o => o.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo
{
    Title = Installer.AppName,
    Version = Installer.Version,
    Description = "API do componente local Jaltedor em http://127.0.0.1:8765. " +
        "Paginas HTTPS falam com o loopback (nao use localhost). Validacao PKIX contra " +
        "as ACs do ITI, AIA, LCR e OCSP. Sem carimbo de tempo.",
}));

// Paginas HTTPS nao podem acessar loopback http sem permissao de rede
// privada no CORS.
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p
    .SetIsOriginAllowed(OrigemPermitida)
    .WithMethods("GET", "POST", "OPTIONS")
    .WithHeaders("Content-Type", "Access-Control-Request-Private-Network",
                 "Access-Control-Request-Local-Network")
    .WithExposedHeaders("Content-Disposition")));

var app = builder.Build();
// The OpenAPI document is served at /swagger/v1/swagger.json and the UI under /swagger.
app.UseSwagger();
app.UseSwaggerUI(c =>
{
    c.SwaggerEndpoint("/swagger/v1/swagger.json", $"{Installer.AppName} {Installer.Version}");
    c.RoutePrefix = "swagger";
});
// Chrome pede preflight de rede privada ao publico apontar para loopback.
app.Use(async (ctx, next) =>
{
    // OnStarting sets the headers just before the response headers are sent, so they also reach
    // responses that later middleware such as CORS ends early.
    ctx.Response.OnStarting(() =>
    {
        ctx.Response.Headers["Access-Control-Allow-Private-Network"] = "true";
        ctx.Response.Headers["Access-Control-Allow-Local-Network"] = "true";
        return Task.CompletedTask;
    });
    // A preflight that asks for private or local network access gets the headers set at once as
    // well.
    if (HttpMethods.IsOptions(ctx.Request.Method)
        && (ctx.Request.Headers.ContainsKey("Access-Control-Request-Private-Network")
            || ctx.Request.Headers.ContainsKey("Access-Control-Request-Local-Network")))
    {
        ctx.Response.Headers["Access-Control-Allow-Private-Network"] = "true";
        ctx.Response.Headers["Access-Control-Allow-Local-Network"] = "true";
    }
    await next();
});
// CORS runs after the header middleware, so preflights it answers already have the OnStarting
// callback registered.
app.UseCors();

// Interface local servida pelo proprio agente.
app.MapGet("/", () => UiFiles.Get("index.html", "text/html; charset=utf-8"));
app.MapGet("/index.html", () => UiFiles.Get("index.html", "text/html; charset=utf-8"));
app.MapGet("/app.js", () => UiFiles.Get("app.js", "text/javascript; charset=utf-8"));
app.MapGet("/style.css", () => UiFiles.Get("style.css", "text/css; charset=utf-8"));
app.MapGet("/lib/{file}", (string file) =>
{
    var contentType = file.EndsWith(".js", StringComparison.OrdinalIgnoreCase)
        ? "text/javascript; charset=utf-8"
        : "application/octet-stream";
    // Path.GetFileName drops any directory part of the route value, so only files directly under
    // lib can be named, and non-.js files are sent as octet-stream.
    return UiFiles.Get("lib/" + Path.GetFileName(file), contentType);
});

app.MapGet("/api/status", () =>
{
    // The store is listed on every status call, and token_present is true when at least one
    // certificate is found.
    var certs = backend.List();
    return Results.Json(new
    {
        agent = "acesso-a3",
        version = Installer.Version,
        protocol = "3.0",
        bridge_origin = "http://assinador.jaltedor.example/assinar.html",
        local_origin = $"http://127.0.0.1:{Installer.Port}",
        provider = new
        {
            type = "windows-cng",
            library = (string?)null,
            store = new { name = "Windows Certificate Store (CurrentUser\\My)" },
            token_label = (string?)null,
            slots = Array.Empty<object>(),
            mechanisms = Array.Empty<object>(),
            token_present = certs.Count > 0,
            available = true,
        },
        platform = new
        {
            os = Environment.OSVersion.VersionString,
            arch = System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString(),
            machine = Environment.MachineName,
        },
        storage = "local",
        telemetry = "nenhum",
        pin = "PIN solicitado pelo Windows ou pelo token, nao armazenado.",
    });
});

// Lista certificados do repositório do Windows.
app.MapGet("/api/certificates", () =>
    Results.Json(new
    {
        certificates = backend.List().Select(c => new
        {
            id = c.Id,
            subject = c.Subject,
            issuer = c.Issuer,
            serial = c.Serial,
            not_before = c.NotBefore,
            not_after = c.NotAfter,
            fingerprint_sha256 = c.FingerprintSha256,
            token_label = c.TokenLabel,
            slot_id = c.SlotId,
            public_key_algorithm = c.PublicKeyAlgorithm,
            public_key_size = c.PublicKeySize,
            icp_brasil = c.IcpBrasil,
            cpf = c.Cpf,
            nome = c.Nome,
        }),
    }));

app.MapGet("/api/certificates/{id}/validate", (string id) =>
{
    // Any exception from Validar becomes a 400 with ok false and the exception message as reason.
    try { return Results.Json(backend.Validar(id)); }
    catch (Exception ex) { return Results.Json(new { ok = false, reason = ex.Message }, statusCode: 400); }
});

app.MapGet("/api/certificates/{id}", (string id) =>
{
    try
    {
        // Unlike the listing, this detail response adds pem and cnpj, and any exception from Get
        // yields a 400.
        var c = backend.Get(id);
        return Results.Json(new
        {
            id = c.Id,
            subject = c.Subject,
            issuer = c.Issuer,
            serial = c.Serial,
            not_before = c.NotBefore,
            not_after = c.NotAfter,
            fingerprint_sha256 = c.FingerprintSha256,
            token_label = c.TokenLabel,
            slot_id = c.SlotId,
            public_key_algorithm = c.PublicKeyAlgorithm,
            public_key_size = c.PublicKeySize,
            pem = c.Pem,
            nome = c.Nome,
            cpf = c.Cpf,
            cnpj = c.Cnpj,
            icp_brasil = c.IcpBrasil,
        });
    }
    catch (Exception ex) { return Results.Json(new { error = ex.Message }, statusCode: 400); }
});

app.MapPost("/api/sign-data", (SignDataReq body) =>
{
    try
    {
        // The text is encoded as UTF-8, so the signature covers those bytes.
        var result = backend.SignData(body.cert_id, System.Text.Encoding.UTF8.GetBytes(body.data));
        return Results.Json(result);
    }
    catch (Exception ex) { return Results.Json(new { error = ex.Message }, statusCode: 400); }
});

app.MapPost("/api/sign-hash", (SignHashReq body) =>
{
    try
    {
        // Invalid Base64 throws here and ends as a 400 before the backend is called.
        var digest = Convert.FromBase64String(body.digest_b64);
        var result = backend.SignHash(body.cert_id, digest);
        return Results.Json(result);
    }
    catch (Exception ex) { return Results.Json(new { error = ex.Message }, statusCode: 400); }
});

app.MapPost("/api/sign-batch", (SignBatchReq body) =>
{
    try
    {
        // Each payload is encoded as UTF-8, keeping the order of the request list.
        var payloads = body.payloads.Select(p => System.Text.Encoding.UTF8.GetBytes(p)).ToList();
        var result = backend.SignBatch(body.cert_id, payloads);
        return Results.Json(result);
    }
    catch (Exception ex) { return Results.Json(new { error = ex.Message }, statusCode: 400); }
});

// Assina um PDF localmente: o arquivo nunca sai da maquina do usuario.
// A pagina envia multipart (arquivo + cert_id + posicao).
app.MapPost("/api/sign-pdf", async (HttpRequest req) =>
{
    try
    {
        var form = await req.ReadFormAsync();
        var certId = form["cert_id"].ToString();
        var file = form.Files["file"];
        // A missing cert_id, an absent file or a zero-length file is rejected before anything is
        // buffered.
        if (string.IsNullOrWhiteSpace(certId) || file is null || file.Length == 0)
            return Results.Json(new { error = "certificado e PDF obrigatorios" }, statusCode: 400);
        if (file.Length > 20_000_000)
            return Results.Json(new { error = "PDF acima de 20 MB" }, statusCode: 400);

        // The whole upload is buffered in memory and handed to SignPdf as one array.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms);
        var signed = backend.SignPdf(certId, ms.ToArray(), ReadPdfOptions(form));
        // The download name keeps the upload's base name, so "contrato.pdf" becomes
        // "contrato-assinado.pdf", and a blank base name gives "documento-assinado.pdf".
        var baseName = Path.GetFileNameWithoutExtension(file.FileName);
        if (string.IsNullOrWhiteSpace(baseName)) baseName = "documento";
        return Results.File(signed, "application/pdf", baseName + "-assinado.pdf");
    }
    catch (Exception ex)
    {
        return Results.Json(new { error = ex.Message }, statusCode: 400);
    }
});

app.MapPost("/api/verify", (VerifyReq body) =>
{
    try
    {
        // A null cert_id is passed to Get as an empty string.
        var cert = backend.Get(body.cert_id ?? "");
        var x509 = UnBase64PemToCert(cert.Pem);
        var sig = Convert.FromBase64String(body.signature_b64);
        bool ok;
        // Mode "hash" checks the given digest as SHA-256 with PKCS#1 v1.5 padding, while any other
        // mode hashes the UTF-8 bytes of data with SHA-256 and checks the signature against them.
        if (body.mode == "hash")
        {
            var digest = Convert.FromBase64String(body.digest_b64);
            using var rsa = x509.GetRSAPublicKey()!;
            ok = rsa.VerifyHash(digest, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        else
        {
            var d = Bytes(body.data);
            using var rsa = x509.GetRSAPublicKey()!;
            ok = rsa.VerifyData(d, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        return Results.Json(new { result = ok ? "SIGNATURE VALID" : "SIGNATURE INVALID", ok });
    }
    catch (Exception ex) { return Results.Json(new { error = ex.Message }, statusCode: 400); }
});

app.MapPost("/api/update", () =>
{
    // The check runs in the background, so the response reports only that it was queued and the
    // current version, not the outcome.
    _ = Task.Run(() => AutoUpdate.CheckAndApply());
    return Results.Json(new { queued = true, version = Installer.Version });
});

// Aquece a validação ICP-Brasil em segundo plano.
_ = Task.Run(IcpBrasilPki.Aquecer);

// Primeira instância: verifica e aplica atualização em segundo plano.
_ = Task.Run(async () =>
{
    // The update check starts 2.5 seconds after startup.
    await Task.Delay(2500);
    await AutoUpdate.CheckAndApply();
});

// Run blocks until the server shuts down, and the first instance holds the mutex for that whole
// time.
app.Run();
}
finally
{
    mutex.Dispose();
}

// Só as páginas do próprio agente, do loopback e da ponte (bridge_origin), em HTTP ou HTTPS;
// o host é comparado inteiro, não pelo começo do texto.
static bool OrigemPermitida(string origin)
{
    // An empty origin or one that does not parse as an absolute URI is refused.
    if (string.IsNullOrEmpty(origin) || !Uri.TryCreate(origin, UriKind.Absolute, out var uri)) return false;
    // Only the http and https schemes pass, and the port is not checked, so any port on an allowed
    // host is accepted.
    return (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
        && (uri.Host == "127.0.0.1"
            || uri.Host == "localhost"
            || uri.Host == "assinador.jaltedor.example");
}

static byte[] Bytes(string s) => System.Text.Encoding.UTF8.GetBytes(s);

// Campos opcionais do formulário de PDF (posição/aparência do carimbo).
// Ausência ou valor inválido cai nos padrões do motor; coordenadas são em
// pontos PDF com origem no canto inferior esquerdo (ex.: 72 = 1 polegada).
static PdfSignOptions ReadPdfOptions(IFormCollection form) => new(
    Page: Int(form, "page", 1),
    X: Float(form, "x", 72f),
    Y: Float(form, "y", 72f),
    Width: Float(form, "width", 180f),
    Height: Float(form, "height", 50f),
    Reason: Str(form, "reason", "Assinatura digital ICP-Brasil"),
    Location: Str(form, "location", "Brasil"));

// Parsing uses the invariant culture, so "2" gives 2 and "abc" or an absent key gives the
// fallback.
static int Int(IFormCollection f, string key, int fallback)
    => int.TryParse(f[key].ToString(), System.Globalization.NumberStyles.Integer,
        System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : fallback;

// With the invariant culture "1.5" parses to 1.5 but "1,5" falls back, and NumberStyles.Float also
// accepts exponents such as "7.2e1" for 72.
static float Float(IFormCollection f, string key, float fallback)
    => float.TryParse(f[key].ToString(), System.Globalization.NumberStyles.Float,
        System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : fallback;

static string Str(IFormCollection f, string key, string fallback)
{
    var v = f[key].ToString();
    // A value that is absent, empty or only whitespace gives the fallback text.
    return string.IsNullOrWhiteSpace(v) ? fallback : v;
}

static X509Certificate2 UnBase64PemToCert(string pem)
{
    // Lines starting with a dash, such as the BEGIN and END armor, are dropped, and any carriage
    // returns left in the joined text are whitespace that Convert.FromBase64String ignores.
    var b64 = string.Concat(pem.Split('\n').Where(l => !l.StartsWith("-")));
    return new X509Certificate2(Convert.FromBase64String(b64));
}

/// <summary>
/// The snake_case property names match the JSON keys that are bound from the sign-data request
/// body.
/// </summary>
public sealed record SignDataReq(string cert_id, string data, string pin);

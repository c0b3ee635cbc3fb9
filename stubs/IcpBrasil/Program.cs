// Substituto do repositorio do ITI e dos servidores de LCR das ACs da ICP-Brasil.
// Atende como proxy HTTP (o agente usa http_proxy=http://127.0.0.1:PORTA) a partir de uma
// pasta de ACs de teste:
//   .../ACcompactado.zip  -> zip montado com os certificados de AC (*.crt) da pasta
//   .../hashsha512.txt    -> SHA-512 do zip em hexadecimal, seguido do nome
//   qualquer outra URL    -> o arquivo da pasta com o nome do ultimo segmento (LCR, AIA), ou 404
// Na porta HTTPS (https_proxy=http://127.0.0.1:PORTA_HTTPS) atende o CONNECT do agente ao ITI:
// fecha o TLS com um certificado de teste de acraiz.icpbrasil.gov.br (Hierarquia.ServidorTls) e
// repassa o pedido decifrado a porta HTTP.
// Com a pasta vazia, cria antes uma hierarquia de teste (Hierarquia.Criar).
// Uso: IcpBrasilTeste --pasta DIR --porta PORTA [--porta-https PORTA_HTTPS, padrao PORTA+1]
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using IcpBrasilTeste;

var pasta = Path.GetFullPath(Argumento(args, "--pasta") ?? "icp-teste");
var porta = int.Parse(Argumento(args, "--porta") ?? "8780");
var portaHttps = int.Parse(Argumento(args, "--porta-https") ?? (porta + 1).ToString());
Directory.CreateDirectory(pasta);
if (!Directory.EnumerateFileSystemEntries(pasta).Any())
    Hierarquia.Criar(pasta);

var zip = MontarZip(pasta);
var hash = Convert.ToHexString(SHA512.HashData(zip)).ToLowerInvariant();
var tls = Hierarquia.ServidorTls(pasta);

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(o => o.ListenLocalhost(porta));
var app = builder.Build();

app.MapGet("{**caminho}", (HttpRequest req) =>
{
    var nome = Path.GetFileName(req.Path.Value ?? "");
    if (nome == "ACcompactado.zip") return Results.Bytes(zip, "application/zip");
    if (nome == "hashsha512.txt") return Results.Text(hash + "  ACcompactado.zip\n");
    var arquivo = Path.Combine(pasta, nome);
    return nome.Length > 0 && File.Exists(arquivo)
        ? Results.Bytes(File.ReadAllBytes(arquivo), "application/octet-stream")
        : Results.NotFound();
});

var tuneis = new TcpListener(IPAddress.Loopback, portaHttps);
tuneis.Start();
_ = Task.Run(async () =>
{
    while (true)
    {
        var cliente = await tuneis.AcceptTcpClientAsync();
        _ = Tunel(cliente, tls, porta);
    }
});

Console.WriteLine($"Repositorio ICP-Brasil de teste em http://127.0.0.1:{porta}/ (HTTPS pela porta {portaHttps}) servindo {pasta}");
app.Run();

// Le o pedido CONNECT ate a linha em branco, aceita o tunel, fecha o TLS e repassa a porta HTTP.
static async Task Tunel(TcpClient cliente, System.Security.Cryptography.X509Certificates.X509Certificate2 tls, int porta)
{
    using (cliente)
    {
        try
        {
            var rede = cliente.GetStream();
            var cabecalho = new StringBuilder();
            var b = new byte[1];
            while (!cabecalho.ToString().EndsWith("\r\n\r\n") && await rede.ReadAsync(b) == 1)
                cabecalho.Append((char)b[0]);
            await rede.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
            using var seguro = new SslStream(rede);
            await seguro.AuthenticateAsServerAsync(tls);
            using var servidor = new TcpClient();
            await servidor.ConnectAsync(IPAddress.Loopback, porta);
            var http = servidor.GetStream();
            await Task.WhenAny(seguro.CopyToAsync(http), http.CopyToAsync(seguro));
        }
        catch (Exception) { /* cliente desistiu do tunel */ }
    }
}

static byte[] MontarZip(string pasta)
{
    using var ms = new MemoryStream();
    using (var arquivo = new ZipArchive(ms, ZipArchiveMode.Create))
    {
        foreach (var crt in Directory.GetFiles(pasta, "*.crt").Order())
        {
            var entrada = arquivo.CreateEntry(Path.GetFileName(crt));
            using var s = entrada.Open();
            s.Write(File.ReadAllBytes(crt));
        }
    }
    return ms.ToArray();
}

static string Argumento(string[] args, string nome)
{
    var i = Array.IndexOf(args, nome);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
}

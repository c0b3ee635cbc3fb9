// Substituto do repositorio do ITI e dos servidores de LCR das ACs da ICP-Brasil.
// Atende como proxy HTTP (o agente usa http_proxy=http://127.0.0.1:PORTA) a partir de uma
// pasta de ACs de teste:
//   .../ACcompactado.zip  -> zip montado com os certificados de AC (*.crt) da pasta
//   .../hashsha512.txt    -> SHA-512 do zip em hexadecimal, seguido do nome
//   qualquer outra URL    -> o arquivo da pasta com o nome do ultimo segmento (LCR, AIA), ou 404
// Com a pasta vazia, cria antes uma hierarquia de teste (Hierarquia.Criar).
// Uso: IcpBrasilTeste --pasta DIR --porta PORTA
using System.IO.Compression;
using System.Security.Cryptography;
using IcpBrasilTeste;

var pasta = Path.GetFullPath(Argumento(args, "--pasta") ?? "icp-teste");
var porta = int.Parse(Argumento(args, "--porta") ?? "8780");
Directory.CreateDirectory(pasta);
if (!Directory.EnumerateFileSystemEntries(pasta).Any())
    Hierarquia.Criar(pasta);

var zip = MontarZip(pasta);
var hash = Convert.ToHexString(SHA512.HashData(zip)).ToLowerInvariant();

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

Console.WriteLine($"Repositorio ICP-Brasil de teste em http://127.0.0.1:{porta}/ servindo {pasta}");
app.Run();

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

using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Assinador.Tests;

/// <summary>
/// HOME, pasta de dados e pasta de ACs proprias dos testes: o substituto do ITI cria ali a
/// hierarquia de teste e poe o titular no CurrentUser\My desse HOME; o agente (src/Program.cs)
/// sobe em http://127.0.0.1:8765 com http_proxy e https_proxy apontando para o substituto. O titular entra
/// tambem no repositorio do Mono (certmgr) e o agente fiscal sobe com mono em
/// http://localhost:8766, falando com o substituto da SEFAZ. O repositorio de certificados do usuario nao e tocado.
/// </summary>
public sealed class Ambiente : IAsyncLifetime
{
    public const string Url = "http://127.0.0.1:8765";
    public readonly string Home = Directory.CreateTempSubdirectory("assinador-testes-").FullName;
    public string PastaIcp => Path.Combine(Home, "icp");
    public string UrlSefaz { get; private set; }
    public readonly HttpClient Http = new(new HttpClientHandler { UseProxy = false }) { BaseAddress = new Uri(Url) };
    public readonly HttpClient Fiscal = new(new HttpClientHandler { UseProxy = false }) { BaseAddress = new Uri("http://localhost:8766") };
    private readonly string _homeOriginal = Environment.GetEnvironmentVariable("HOME");
    private readonly List<Process> _processos = new();

    public async Task InitializeAsync()
    {
        foreach (var porta in new[] { 8765, 8766 })
        {
            try
            {
                using var ocupada = new TcpClient();
                ocupada.Connect(IPAddress.Loopback, porta);
                throw new InvalidOperationException($"porta {porta} ja ocupada");
            }
            catch (SocketException) { }
        }
        // Os testes emitem certificados extras no mesmo repositorio que o agente le.
        Environment.SetEnvironmentVariable("HOME", Home);
        var portaIcp = PortaLivre();
        var portaHttps = PortaLivre();
        var icp = Iniciar("dotnet", Programas.Saida("stubs/IcpBrasil", "net10.0", "IcpBrasilTeste.dll"),
            $"--pasta \"{PastaIcp}\" --porta {portaIcp} --porta-https {portaHttps}", new());
        await Programas.EsperarHttp(Http, $"http://127.0.0.1:{portaIcp}/hashsha512.txt", icp);

        // Com a pasta de dados inexistente, GetFolderPath devolve "" e o cache iria para o diretorio atual.
        var dados = Directory.CreateDirectory(Path.Combine(Home, "dados")).FullName;
        var agente = Iniciar("dotnet", Programas.Saida("src", "net10.0", "Assinador.dll"), "", new()
        {
            ["XDG_DATA_HOME"] = dados,
            ["http_proxy"] = $"http://127.0.0.1:{portaIcp}",
            ["https_proxy"] = $"http://127.0.0.1:{portaHttps}",
        });
        await Programas.EsperarHttp(Http, "/api/status", agente);

        var portaSefaz = PortaLivre();
        UrlSefaz = $"http://127.0.0.1:{portaSefaz}/";
        var sefaz = Iniciar("dotnet", Programas.Saida("stubs/Sefaz", "net10.0", "SefazTeste.dll"), $"--porta {portaSefaz}", new());
        await Programas.EsperarHttp(Http, UrlSefaz, sefaz);

        var titular = Path.Combine(PastaIcp, "titular");
        Executar("certmgr", $"-add -c My \"{titular}/titular.cer\"");
        Executar("certmgr", $"-importKey -c -p 1234 My \"{titular}/titular.pfx\"");
        var fiscal = Iniciar("mono", Programas.Saida("src/Assinador", "net48", "Assinador.exe"), "", new());
        await Programas.EsperarHttp(Fiscal, "/listar", fiscal);
    }

    private void Executar(string programa, string argumentos)
    {
        using var p = Programas.Iniciar(programa, argumentos, new() { ["HOME"] = Home });
        p.WaitForExit();
        if (p.ExitCode != 0) throw new InvalidOperationException($"{programa} {argumentos} saiu com {p.ExitCode}");
    }

    public Task DisposeAsync()
    {
        _processos.ForEach(Programas.Encerrar);
        Http.Dispose();
        Fiscal.Dispose();
        Environment.SetEnvironmentVariable("HOME", _homeOriginal);
        Directory.Delete(Home, true);
        return Task.CompletedTask;
    }

    private Process Iniciar(string executor, string programa, string argumentos, Dictionary<string, string> ambiente)
    {
        ambiente["HOME"] = Home;
        var p = Programas.Iniciar(executor, $"\"{programa}\" {argumentos}", ambiente);
        _processos.Add(p);
        return p;
    }

    public static int PortaLivre()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        var porta = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return porta;
    }
}

[CollectionDefinition("ambiente")]
public sealed class AmbienteColecao : ICollectionFixture<Ambiente>
{
}

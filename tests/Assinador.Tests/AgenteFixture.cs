using System.Diagnostics;

namespace Assinador.Tests;

/// <summary>
/// Inicia o agente (src/Program.cs) em http://127.0.0.1:8765 com HOME e pasta de dados
/// proprias, de modo que o repositorio de certificados do usuario nao e tocado.
/// </summary>
public sealed class AgenteFixture : IAsyncLifetime
{
    public const string Url = "http://127.0.0.1:8765";
    public readonly string Home = Directory.CreateTempSubdirectory("assinador-agente-").FullName;
    public readonly HttpClient Http = new(new HttpClientHandler { UseProxy = false }) { BaseAddress = new Uri(Url) };
    private Process _agente;

    public async Task InitializeAsync()
    {
        var ambiente = new Dictionary<string, string>
        {
            ["HOME"] = Home,
            ["XDG_DATA_HOME"] = Path.Combine(Home, "dados"),
        };
        _agente = Programas.Iniciar("dotnet", $"\"{Programas.Saida("src", "net10.0", "Assinador.dll")}\"", ambiente);
        await Programas.EsperarHttp(Http, "/api/status", _agente);
    }

    public Task DisposeAsync()
    {
        Programas.Encerrar(_agente);
        Http.Dispose();
        Directory.Delete(Home, true);
        return Task.CompletedTask;
    }
}

[CollectionDefinition("agente")]
public sealed class AgenteColecao : ICollectionFixture<AgenteFixture>
{
}

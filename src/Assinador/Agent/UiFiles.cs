using System.Reflection;

namespace Assinador.Agent;

/// <summary>
/// Arquivos da interface local (index.html, app.js, style.css, lib/), embutidos no
/// executavel: o Installer copia so o .exe para a pasta de instalacao.
/// </summary>
public static class UiFiles
{
    public static IResult Get(string name, string contentType)
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ui/" + name);
        if (stream is null) return Results.NotFound();
        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        return Results.Bytes(ms.ToArray(), contentType);
    }
}

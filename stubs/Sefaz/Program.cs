// Substituto dos servicos web da SEFAZ (NF-e 3.10 e 4.00, CT-e 3.00 e 4.00, MDF-e) para testes.
// Em qualquer caminho le o envelope SOAP 1.2 (ou 1.1), tira a mensagem fiscal de dentro do
// elemento ...DadosMsg (no CT-e 4.00 sincrono, o texto Base64 do GZip) e responde no elemento de
// resultado que o proxy daquele servico espera, com a resposta calculada por Sefaz.Atender.
// Uso: SefazTeste --porta PORTA    (urlWsdl = http://127.0.0.1:PORTA/<servico>)
using System.IO.Compression;
using System.Xml;
using SefazTeste;

var i = Array.IndexOf(args, "--porta");
var porta = i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : 8790;
var sefaz = new Sefaz();

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(o => o.Listen(System.Net.IPAddress.Loopback, porta));
var app = builder.Build();

app.MapPost("{**caminho}", async (HttpRequest req) =>
{
    var envelope = new XmlDocument { PreserveWhitespace = true };
    envelope.LoadXml(await new StreamReader(req.Body).ReadToEndAsync());
    var soapNs = envelope.DocumentElement.NamespaceURI;
    var cabecalho = Filhos(envelope.DocumentElement).FirstOrDefault(e => e.LocalName == "Header");
    var dados = Filhos(Filhos(envelope.DocumentElement).First(e => e.LocalName == "Body")).First();
    var wsdl = dados.NamespaceURI;

    // SOAP 1.2 leva a acao no Content-Type; SOAP 1.1, no cabecalho SOAPAction.
    var acao = req.ContentType?.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("action="))?[7..]
        ?? req.Headers["SOAPAction"].ToString();
    var operacao = acao.Trim('"').Split('/').Last();
    var resultado = wsdl.Contains("/nfe/wsdl/") && wsdl.EndsWith('4') ? "nfeResultMsg" : operacao + "Result";

    var mensagem = Filhos(dados).FirstOrDefault();
    if (mensagem == null)
    {
        using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(dados.InnerText.Trim())), CompressionMode.Decompress);
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.Load(gzip);
        mensagem = doc.DocumentElement;
    }
    var ufCabecalho = cabecalho?.GetElementsByTagName("cUF").Cast<XmlNode>().FirstOrDefault()?.InnerText;

    var resposta = sefaz.Atender(mensagem, ufCabecalho);
    var xml = $"<soap:Envelope xmlns:soap=\"{soapNs}\"><soap:Body><{resultado} xmlns=\"{wsdl}\">{resposta}</{resultado}></soap:Body></soap:Envelope>";
    var tipo = soapNs == "http://www.w3.org/2003/05/soap-envelope" ? "application/soap+xml" : "text/xml";
    return Results.Text(xml, tipo + "; charset=utf-8");
});

Console.WriteLine($"SEFAZ de teste em http://127.0.0.1:{porta}/");
app.Run();

static IEnumerable<XmlElement> Filhos(XmlNode no) => no.ChildNodes.OfType<XmlElement>();

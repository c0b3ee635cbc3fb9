using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Assinador.Tests;

/// <summary>Agente fiscal (AssinadorNancyModule) iniciado com mono.</summary>
[Collection("ambiente")]
public class FiscalTests(Ambiente ambiente)
{
    public const string ChaveNFe = "35261212345678000195550010000000011000000010";
    public const string ChaveCTe = "35261212345678000195570010000000011000000010";
    private readonly HttpClient _fiscal = ambiente.Fiscal;

    [Fact]
    public async Task ListarMostraOCertificadoDoMono()
    {
        var lista = await _fiscal.GetFromJsonAsync<List<Dictionary<string, object>>>("/listar");
        var item = Assert.Single(lista);
        Assert.Equal("0", item["id"].ToString());
        Assert.Contains("FULANO DE TAL:12345678909", item["nome"].ToString());
    }

    [Fact]
    public async Task AssinaNFeComXmlDsigQueConfereComOCertificado()
    {
        var r = await Post("/assinar", "nfe", "4.00", Lote("enviNFe", "NFe", "infNFe", ChaveNFe));
        var doc = Carregar(r[0]);
        var infNFe = (XmlElement)doc.GetElementsByTagName("infNFe")[0];
        var assinatura = (XmlElement)infNFe.NextSibling;
        Assert.Equal("Signature", assinatura.LocalName);
        Assert.True(ConfereXmlDsig(doc, assinatura, Certificado()));
        Assert.Equal("1 elemento(s) assinado(s) com sucesso!", r[1]);
    }

    [Fact]
    public async Task CTeEmContingenciaRecebeSignNoQrCodeQueConfere()
    {
        var xml = $"<CTe xmlns=\"http://www.portalfiscal.inf.br/cte\"><infCte Id=\"CTe{ChaveCTe}\" versao=\"4.00\"><ide><tpEmis>5</tpEmis></ide></infCte>"
            + $"<infCTeSupl><qrCodCTe>https://dfe-portal.svrs.rs.gov.br/cte/qrCode?chCTe={ChaveCTe}&amp;tpAmb=2</qrCodCTe></infCTeSupl></CTe>";
        var r = await Post("/assinar", "cte", "4.00", xml, tipoEmissao: "5");
        var doc = Carregar(r[0]);
        var qr = doc.GetElementsByTagName("qrCodCTe")[0].InnerText;
        var sign = Convert.FromBase64String(qr[(qr.IndexOf("&sign=") + 6)..]);
        using var rsa = Certificado().GetRSAPublicKey();
        Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes(ChaveCTe), sign, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
        Assert.True(ConfereXmlDsig(doc, (XmlElement)doc.GetElementsByTagName("Signature")[0], Certificado()));
    }

    [Fact]
    public async Task XmlJaAssinadoVoltaIntacto()
    {
        var xml = "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\"><infNFe Id=\"NFe1\"/><Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"/></NFe>";
        var r = await Post("/assinar", "nfe", "4.00", xml);
        Assert.Equal([xml, "Xml já assinado anteriormente!"], r);
    }

    [Fact]
    public async Task OptionsDeTransmitirRespondeComCorsSoParaOrigemPermitida()
    {
        using var pedido = new HttpRequestMessage(HttpMethod.Options, "/transmitir") { Headers = { { "Origin", "http://localhost:3000" } } };
        using var r = await _fiscal.SendAsync(pedido);
        r.EnsureSuccessStatusCode();
        Assert.Equal("http://localhost:3000", r.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Contains("POST", r.Headers.GetValues("Access-Control-Allow-Methods").Single());
        Assert.Contains("Content-type", r.Headers.GetValues("Access-Control-Allow-Headers").Single());

        // Pagina de outro site: nem o formulario simples chega a assinar.
        using var estranho = new HttpRequestMessage(HttpMethod.Post, "/assinar")
        {
            Headers = { { "Origin", "https://estranho.exemplo.com" } },
            Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["idCertificado"] = "0", ["tipo"] = "nfe", ["xml"] = Lote("enviNFe", "NFe", "infNFe", ChaveNFe) }),
        };
        using var recusa = await _fiscal.SendAsync(estranho);
        Assert.Equal(System.Net.HttpStatusCode.Forbidden, recusa.StatusCode);
    }

    public async Task<string[]> Post(string rota, string tipo, string versao, string xml, string tipoEmissao = "1", string url = "")
    {
        using var resp = await _fiscal.PostAsJsonAsync(rota, new
        {
            idCertificado = 0, xml, uf = "35", versaoXml = versao, urlWsdl = url, tipo, tipoEmissao, codigoFiscal = "55",
        });
        resp.EnsureSuccessStatusCode();
        return await resp.Content.ReadFromJsonAsync<string[]>();
    }

    /// <summary>Lote com um documento: enviNFe/NFe/infNFe, enviCTe/CTe/infCte, enviMDFe/MDFe/infMDFe.</summary>
    public static string Lote(string lote, string documento, string inf, string chave, string versao = "4.00")
    {
        var ns = "http://www.portalfiscal.inf.br/" + documento.ToLowerInvariant();
        return $"<{lote} xmlns=\"{ns}\" versao=\"{versao}\"><idLote>1</idLote><{documento}><{inf} Id=\"{documento}{chave}\" versao=\"{versao}\">"
            + $"<ide><tpAmb>2</tpAmb></ide><emit><CNPJ>{chave.Substring(6, 14)}</CNPJ></emit></{inf}></{documento}></{lote}>";
    }

    public static XmlDocument Carregar(string xml)
    {
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml(xml);
        return doc;
    }

    public static bool ConfereXmlDsig(XmlDocument doc, XmlElement assinatura, X509Certificate2 cert)
    {
        var signed = new SignedXml(doc);
        signed.LoadXml(assinatura);
        return signed.CheckSignature(cert, true);
    }

    private X509Certificate2 Certificado() =>
        X509CertificateLoader.LoadCertificateFromFile(Path.Combine(ambiente.PastaIcp, "titular", "titular.cer"));
}

using System.Xml.Linq;

namespace Assinador.Tests;

/// <summary>Rotas do agente fiscal que falam com a SEFAZ, contra o substituto de stubs/Sefaz.</summary>
[Collection("ambiente")]
public class SefazTests(Ambiente ambiente)
{
    private const string Cnpj = "12345678000195";
    private readonly FiscalTests _fiscal = new(ambiente);

    [Theory]
    [InlineData("4.00", "1")]
    [InlineData("3.10", "2")]
    public async Task NFeDoEnvioAoProtocoloComEventoEInutilizacao(string versao, string serie)
    {
        var chave = Chave("55", serie);
        var prot = await Autorizar("nfe", versao, FiscalTests.Lote("enviNFe", "NFe", "infNFe", chave, versao), "consReciNFe");
        Assert.Equal("100", Campo(prot, "cStat", "protNFe"));

        var alterado = (await Post("/assinar", "nfe", versao, FiscalTests.Lote("enviNFe", "NFe", "infNFe", Chave("55", "9" + serie), versao)))[0]
            .Replace("<tpAmb>2</tpAmb>", "<tpAmb>1</tpAmb>");
        var rec = Campo((await Post("/transmitir", "nfe", versao, alterado))[0], "nRec");
        Assert.Equal("297", Campo((await Post("/consultar", "nfe", versao, Consulta("consReciNFe", "nfe", versao, "nRec", rec)))[0], "cStat", "protNFe"));

        var situacao = await Post("/consultarSituacao", "nfe", versao, Consulta("consSitNFe", "nfe", versao, "chNFe", chave));
        Assert.Equal(Campo(prot, "nProt"), Campo(situacao[1], "nProt"));
        var desconhecida = await Post("/consultarSituacao", "nfe", versao, Consulta("consSitNFe", "nfe", versao, "chNFe", Chave("55", "99")));
        Assert.Equal("217", Campo(desconhecida[1], "cStat"));

        var evento = await Post("/registrarEvento", "nfe", versao,
            $"<envEvento xmlns=\"{Ns("nfe")}\" versao=\"1.00\"><idLote>1</idLote><evento versao=\"1.00\">{InfEvento("NFe", chave, "110111")}</evento></envEvento>");
        Assert.Equal("135", Campo(evento[1], "cStat", "retEvento"));
        Assert.Equal(chave, Campo(evento[1], "chNFe"));

        var inut = await Post("/inutilizar", "nfe", versao, Inutilizacao("inutNFe", "nfe", versao, "55", serie, "nNF"));
        Assert.Equal("102", Campo(inut[1], "cStat"));
        Assert.Equal("107", Campo((await Post("/consultarStatusServico", "nfe", versao, Status("consStatServ", "nfe", versao)))[0], "cStat"));
    }

    [Fact]
    public async Task RegistraECancelaSaidaAssinados()
    {
        var chave = Chave("55", "3");
        var saida = await Post("/registrarSaida", "nfe", "1.00",
            $"<registroSaida xmlns=\"{Ns("nfe")}\" versao=\"1.00\"><infRegSaida Id=\"RS{chave}\"><tpAmb>2</tpAmb><chNFe>{chave}</chNFe></infRegSaida></registroSaida>");
        Assert.Equal("135", Campo(saida[0], "cStat"));
        Assert.Equal("Signature", XElement.Parse(saida[1]).Elements().Last().Elements().Last().Name.LocalName);

        var cancela = await Post("/cancelarSaida", "nfe", "1.00",
            $"<cancRegSaida xmlns=\"{Ns("nfe")}\" versao=\"1.00\"><infCanc Id=\"CRS{chave}\"><tpAmb>2</tpAmb><nProt>{Campo(saida[0], "nProt")}</nProt></infCanc></cancRegSaida>");
        Assert.Equal("135", Campo(cancela[0], "cStat"));
    }

    [Fact]
    public async Task CTe300EmLoteECTe400Sincrono()
    {
        var c300 = Chave("57", "1");
        var prot = await Autorizar("cte", "3.00", FiscalTests.Lote("enviCTe", "CTe", "infCte", c300, "3.00"), "consReciCTe");
        Assert.Equal("100", Campo(prot, "cStat", "protCTe"));
        var evento = await Post("/registrarEvento", "cte", "3.00", $"<eventoCTe xmlns=\"{Ns("cte")}\" versao=\"3.00\">{InfEvento("CTe", c300, "110111")}</eventoCTe>");
        Assert.Equal("135", Campo(evento[1], "cStat"));
        Assert.Equal("102", Campo((await Post("/inutilizar", "cte", "3.00", Inutilizacao("inutCTe", "cte", "3.00", "57", "1", "nCT")))[1], "cStat"));
        Assert.Equal("107", Campo((await Post("/consultarStatusServico", "cte", "3.00", Status("consStatServCte", "cte", "3.00")))[0], "cStat"));

        var c400 = Chave("57", "2");
        var doc = $"<CTe xmlns=\"{Ns("cte")}\"><infCte Id=\"CTe{c400}\" versao=\"4.00\"><ide><tpAmb>2</tpAmb></ide></infCte></CTe>";
        var sinc = await Post("/transmitir", "cte", "4.00", (await Post("/assinar", "cte", "4.00", doc))[0]);
        Assert.Equal("100", Campo(sinc[0], "cStat", "protCTe"));
        var situacao = await Post("/consultarSituacao", "cte", "4.00", Consulta("consSitCTe", "cte", "4.00", "chCTe", c400));
        Assert.Equal(Campo(sinc[0], "nProt"), Campo(situacao[1], "nProt"));
        Assert.Equal("107", Campo((await Post("/consultarStatusServico", "cte", "4.00", Status("consStatServCTe", "cte", "4.00")))[0], "cStat"));
    }

    [Fact]
    public async Task MDFeAutorizadoFicaNaoEncerradoAteOEvento()
    {
        var chave = Chave("58", "1");
        var naoEnc = Consulta("consMDFeNaoEnc", "mdfe", "3.00", "CNPJ", Cnpj);
        Assert.Equal("112", Campo((await Post("/consultarNaoEncerrados", "mdfe", "3.00", naoEnc))[0], "cStat"));

        var prot = await Autorizar("mdfe", "3.00", FiscalTests.Lote("enviMDFe", "MDFe", "infMDFe", chave, "3.00"), "consReciMDFe");
        Assert.Equal("100", Campo(prot, "cStat", "protMDFe"));
        var abertos = (await Post("/consultarNaoEncerrados", "mdfe", "3.00", naoEnc))[0];
        Assert.Equal(("111", chave), (Campo(abertos, "cStat"), Campo(abertos, "chMDFe")));

        var encerramento = await Post("/registrarEvento", "mdfe", "3.00",
            $"<eventoMDFe xmlns=\"{Ns("mdfe")}\" versao=\"3.00\">{InfEvento("MDFe", chave, "110112")}</eventoMDFe>");
        Assert.Equal("135", Campo(encerramento[1], "cStat"));
        Assert.Equal("112", Campo((await Post("/consultarNaoEncerrados", "mdfe", "3.00", naoEnc))[0], "cStat"));
    }

    /// <summary>/assinar, /transmitir e /consultar pelo recibo; devolve o retorno da consulta.</summary>
    private async Task<string> Autorizar(string tipo, string versao, string lote, string consulta)
    {
        var assinado = await Post("/assinar", tipo, versao, lote);
        var envio = await Post("/transmitir", tipo, versao, assinado[0]);
        Assert.Equal("103", Campo(envio[0], "cStat"));
        return (await Post("/consultar", tipo, versao, Consulta(consulta, tipo, versao, "nRec", Campo(envio[0], "nRec"))))[0];
    }

    private Task<string[]> Post(string rota, string tipo, string versao, string xml) =>
        _fiscal.Post(rota, tipo, versao, xml, url: ambiente.UrlSefaz + tipo);

    private static string Campo(string xml, string nome, string dentroDe = null)
    {
        var raiz = XElement.Parse(xml);
        var escopo = dentroDe == null ? raiz : raiz.DescendantsAndSelf().First(e => e.Name.LocalName == dentroDe);
        return escopo.Descendants().First(e => e.Name.LocalName == nome).Value;
    }

    private static string Ns(string tipo) => "http://www.portalfiscal.inf.br/" + tipo;
    private static string Chave(string modelo, string serie) => $"352612{Cnpj}{modelo}{serie.PadLeft(3, '0')}000000001100000010";

    private static string Consulta(string raiz, string tipo, string versao, string campo, string valor) =>
        $"<{raiz} xmlns=\"{Ns(tipo)}\" versao=\"{versao}\"><tpAmb>2</tpAmb><xServ>CONSULTAR</xServ><{campo}>{valor}</{campo}></{raiz}>";

    private static string Status(string raiz, string tipo, string versao) =>
        $"<{raiz} xmlns=\"{Ns(tipo)}\" versao=\"{versao}\"><tpAmb>2</tpAmb><cUF>35</cUF><xServ>STATUS</xServ></{raiz}>";

    private static string InfEvento(string doc, string chave, string tipoEvento) =>
        $"<infEvento Id=\"ID{tipoEvento}{chave}01\"><cOrgao>35</cOrgao><tpAmb>2</tpAmb><CNPJ>{Cnpj}</CNPJ><ch{doc}>{chave}</ch{doc}>"
        + $"<dhEvento>2026-12-14T10:00:00-03:00</dhEvento><tpEvento>{tipoEvento}</tpEvento><nSeqEvento>1</nSeqEvento></infEvento>";

    private static string Inutilizacao(string raiz, string tipo, string versao, string modelo, string serie, string numero) =>
        $"<{raiz} xmlns=\"{Ns(tipo)}\" versao=\"{versao}\"><infInut Id=\"ID35{Cnpj}{modelo}{serie}\"><tpAmb>2</tpAmb><xServ>INUTILIZAR</xServ>"
        + $"<cUF>35</cUF><ano>26</ano><CNPJ>{Cnpj}</CNPJ><mod>{modelo}</mod><serie>{serie}</serie><{numero}Ini>5</{numero}Ini><{numero}Fin>9</{numero}Fin>"
        + $"<xJust>Numeracao pulada por falha</xJust></infInut></{raiz}>";
}

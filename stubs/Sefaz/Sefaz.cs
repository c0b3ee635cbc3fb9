// Parte do substituto da SEFAZ: regras de resposta de cada servico, calculadas a partir do
// pedido e guardadas em memoria (lotes, protocolos e MDF-e nao encerrados).
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;

namespace SefazTeste;

public class Sefaz
{
    private readonly object _gate = new();
    private readonly Dictionary<string, List<XElement>> _lotes = new();
    private readonly Dictionary<string, XElement> _protocolos = new();
    private readonly Dictionary<string, (string Cnpj, string Protocolo)> _mdfeAbertos = new();
    private long _sequencia = 100000;

    public string Atender(XmlElement mensagem, string ufCabecalho)
    {
        lock (_gate)
        {
            var pedido = XElement.Parse(mensagem.OuterXml);
            // Any root name not listed falls to Registro, and no message is checked against its
            // schema, whereas SEFAZ rejects messages that break the published schema.
            var resposta = mensagem.LocalName switch
            {
                "consStatServ" or "consStatServCte" or "consStatServCTe" or "consStatServMDFe" => Status(pedido, ufCabecalho),
                "enviNFe" or "enviCTe" or "enviMDFe" => Lote(pedido, mensagem),
                "consReciNFe" or "consReciCTe" or "consReciMDFe" => Recibo(pedido),
                "CTe" => Sincrono(pedido, mensagem, ufCabecalho),
                "consSitNFe" or "consSitCTe" or "consSitMDFe" => Situacao(pedido),
                "envEvento" or "eventoCTe" or "eventoMDFe" => Evento(pedido, mensagem),
                "inutNFe" or "inutCTe" => Inutilizacao(pedido, mensagem),
                "consMDFeNaoEnc" => NaoEncerrados(pedido),
                _ => Registro(pedido, mensagem),
            };
            return resposta.ToString(SaveOptions.DisableFormatting);
        }
    }

    /// <summary>
    /// This always answers 107, whereas SEFAZ can also report the service as stopped.
    /// </summary>
    private XElement Status(XElement pedido, string ufCabecalho) =>
        Resposta(pedido, "107", "Servico em Operacao",
            E(pedido, "cUF", Valor(pedido, "cUF") ?? ufCabecalho), E(pedido, "dhRecbto", Agora()), E(pedido, "tMed", "1"));

    private XElement Lote(XElement pedido, XmlElement mensagem)
    {
        var recibo = Numero();
        // Documents are protocolled as the batch arrives, so a receipt query never gets 105 (batch
        // in process), which SEFAZ can return.
        _lotes[recibo] = Documentos(mensagem).Select(Protocolar).ToList();
        return Resposta(pedido, "103", "Lote recebido com sucesso", E(pedido, "dhRecbto", Agora()),
            E(pedido, "infRec", E(pedido, "nRec", recibo), E(pedido, "tMed", "1")));
    }

    private XElement Recibo(XElement pedido)
    {
        var recibo = Valor(pedido, "nRec");
        if (!_lotes.TryGetValue(recibo ?? "", out var protocolos))
            return Resposta(pedido, "106", "Rejeicao: Lote nao localizado", E(pedido, "nRec", recibo));
        return Resposta(pedido, "104", "Lote processado", E(pedido, "nRec", recibo), protocolos);
    }

    private XElement Sincrono(XElement pedido, XmlElement mensagem, string ufCabecalho)
    {
        var protocolo = Protocolar(mensagem);
        var info = protocolo.Descendants().First(e => e.Name.LocalName == "infProt");
        return Resposta(pedido, Valor(info, "cStat"), Valor(info, "xMotivo"), E(pedido, "cUF", Valor(pedido, "cUF") ?? ufCabecalho), protocolo);
    }

    /// <summary>
    /// Events leave the stored protocol unchanged, so a cancelled document still reports its
    /// authorisation here, while SEFAZ reports the cancellation.
    /// </summary>
    private XElement Situacao(XElement pedido)
    {
        var chave = pedido.Elements().First(e => e.Name.LocalName.StartsWith("ch")).Value;
        if (!_protocolos.TryGetValue(chave, out var protocolo))
            return Resposta(pedido, "217", "Rejeicao: " + Sufixo(pedido) + " nao consta na base de dados da SEFAZ");
        var info = protocolo.Descendants().First(e => e.Name.LocalName == "infProt");
        return Resposta(pedido, Valor(info, "cStat"), Valor(info, "xMotivo"), E(pedido, "ch" + Sufixo(pedido), chave), protocolo);
    }

    /// <summary>
    /// Any event with a valid signature is registered without looking up its key, whereas SEFAZ
    /// rejects events for documents it does not know.
    /// </summary>
    private XElement Evento(XElement pedido, XmlElement mensagem)
    {
        var eventos = mensagem.LocalName == "envEvento"
            ? mensagem.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "evento").ToList()
            : [mensagem];
        var retornos = eventos.Select(evento =>
        {
            var inf = XElement.Parse(evento.OuterXml).Descendants().First(e => e.Name.LocalName == "infEvento");
            var chaveNome = "ch" + Sufixo(pedido);
            var ok = AssinaturaConfere(evento);
            var protocolo = ok ? Numero() : null;
            if (ok && Valor(inf, "tpEvento") == "110112")
                _mdfeAbertos.Remove(Valor(inf, chaveNome));
            return E(pedido, "infEvento", E(pedido, "tpAmb", Valor(inf, "tpAmb")), E(pedido, "cOrgao", Valor(inf, "cOrgao")),
                E(pedido, "cStat", ok ? "135" : "297"), E(pedido, "xMotivo", ok ? "Evento registrado e vinculado" : Rejeicao),
                E(pedido, chaveNome, Valor(inf, chaveNome)), E(pedido, "tpEvento", Valor(inf, "tpEvento")),
                E(pedido, "nSeqEvento", Valor(inf, "nSeqEvento")), E(pedido, "dhRegEvento", Agora()), E(pedido, "nProt", protocolo));
        }).ToList();
        if (mensagem.LocalName != "envEvento")
            return new XElement(pedido.Name.Namespace + ("retEvento" + Sufixo(pedido)), pedido.Attribute("versao"), retornos);
        return Resposta(pedido, "128", "Lote de Evento Processado", E(pedido, "idLote", Valor(pedido, "idLote")),
            retornos.Select(r => E(pedido, "retEvento", r)));
    }

    private XElement Inutilizacao(XElement pedido, XmlElement mensagem)
    {
        var ok = AssinaturaConfere(mensagem);
        var inf = pedido.Elements().First(e => e.Name.LocalName == "infInut");
        var campos = inf.Elements().Where(e => e.Name.LocalName is not ("tpAmb" or "xServ" or "xJust"));
        return new XElement(pedido.Name.Namespace + ("ret" + Maiuscula(pedido.Name.LocalName)), pedido.Attribute("versao"),
            E(pedido, "infInut", E(pedido, "tpAmb", Valor(inf, "tpAmb")), E(pedido, "cStat", ok ? "102" : "297"),
                E(pedido, "xMotivo", ok ? "Inutilizacao de numero homologado" : Rejeicao), campos,
                E(pedido, "dhRecbto", Agora()), E(pedido, "nProt", ok ? Numero() : null)));
    }

    private XElement NaoEncerrados(XElement pedido)
    {
        var cnpj = Valor(pedido, "CNPJ");
        var abertos = _mdfeAbertos.Where(m => m.Value.Cnpj == cnpj).ToList();
        if (abertos.Count == 0)
            return Resposta(pedido, "112", "Consulta nao encerrados nao localizou MDF-e");
        return Resposta(pedido, "111", "Consulta nao encerrados localizou MDF-e",
            abertos.Select(m => E(pedido, "infMDFe", E(pedido, "chMDFe", m.Key), E(pedido, "nProt", m.Value.Protocolo))));
    }

    /// <summary>Registro de saida de mercadorias e seu cancelamento.</summary>
    private XElement Registro(XElement pedido, XmlElement mensagem)
    {
        var ok = AssinaturaConfere(mensagem);
        return Resposta(pedido, ok ? "135" : "297", ok ? "Registro homologado" : Rejeicao,
            E(pedido, "dhRecbto", Agora()), E(pedido, "nProt", ok ? Numero() : null));
    }

    /// <summary>Protocolo de um documento: 100 quando a assinatura confere, 297 quando nao.</summary>
    private XElement Protocolar(XmlElement documento)
    {
        var doc = XElement.Parse(documento.OuterXml);
        var sufixo = Sufixo(doc);
        var inf = doc.Elements().First(e => e.Name.LocalName.StartsWith("inf"));
        var chave = ((string)inf.Attribute("Id"))[sufixo.Length..];
        var ok = AssinaturaConfere(documento);
        var protocolo = new XElement(doc.Name.Namespace + ("prot" + sufixo), new XAttribute("versao", (string)inf.Attribute("versao") ?? ""),
            E(doc, "infProt", E(doc, "tpAmb", Valor(inf, "tpAmb")), E(doc, "ch" + sufixo, chave), E(doc, "dhRecbto", Agora()),
                E(doc, "nProt", ok ? Numero() : null), E(doc, "cStat", ok ? "100" : "297"),
                E(doc, "xMotivo", ok ? "Autorizado o uso do " + sufixo : Rejeicao)));
        if (ok)
        {
            // A repeated key is authorised again and overwrites the stored protocol, whereas SEFAZ
            // rejects a duplicate document.
            _protocolos[chave] = protocolo;
            if (sufixo == "MDFe")
                _mdfeAbertos[chave] = (Valor(inf.Elements().First(e => e.Name.LocalName == "emit"), "CNPJ"), Valor(protocolo, "nProt"));
        }
        return protocolo;
    }

    /// <summary>Confere cada XMLDSig do elemento com o certificado que ela traz.</summary>
    private static bool AssinaturaConfere(XmlElement elemento)
    {
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml(elemento.OuterXml);
        var assinaturas = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().ToList();
        return assinaturas.Count > 0 && assinaturas.All(a =>
        {
            var signed = new SignedXml(doc);
            signed.LoadXml(a);
            var cert = signed.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.Cast<X509Certificate2>()).FirstOrDefault();
            // With verifySignatureOnly set to true, CheckSignature tests only the signature value
            // against the certificate the signature carries, not its chain or revocation, which
            // SEFAZ does check against ICP-Brasil.
            return cert != null && signed.CheckSignature(cert, true);
        });
    }

    private const string Rejeicao = "Rejeicao: Assinatura difere do calculado";

    private static IEnumerable<XmlElement> Documentos(XmlElement lote) =>
        lote.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName is "NFe" or "CTe" or "MDFe");

    private static XElement Resposta(XElement pedido, string cStat, string xMotivo, params object[] conteudo) =>
        new(pedido.Name.Namespace + ("ret" + Maiuscula(pedido.Name.LocalName)), pedido.Attribute("versao"),
            E(pedido, "tpAmb", Valor(pedido, "tpAmb") ?? "2"), E(pedido, "verAplic", "SEFAZ-TESTE"),
            E(pedido, "cStat", cStat), E(pedido, "xMotivo", xMotivo), conteudo);

    private static XElement E(XElement referencia, string nome, params object[] conteudo) =>
        conteudo.Length == 1 && conteudo[0] == null ? null : new(referencia.Name.Namespace + nome, conteudo);

    private static string Valor(XElement e, string nome) =>
        e.Descendants().FirstOrDefault(d => d.Name.LocalName == nome)?.Value;

    private static string Sufixo(XElement e) => e.Name.NamespaceName.Split('/').Last() switch
    {
        "cte" => "CTe",
        "mdfe" => "MDFe",
        _ => "NFe",
    };

    private static string Maiuscula(string s) => char.ToUpperInvariant(s[0]) + s[1..];
    private static string Agora() => DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
    private string Numero() => "135" + DateTime.Now.ToString("yy") + (++_sequencia).ToString("D10");
}

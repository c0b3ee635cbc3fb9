// Parte do substituto do repositorio do ITI: cria uma hierarquia ICP-Brasil de teste
// (AC Raiz, AC intermediaria, suas LCRs e um titular) numa pasta vazia.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace IcpBrasilTeste;

public static class Hierarquia
{
    /// <summary>Endereco (servido por este substituto) das LCRs e certificados de AC.</summary>
    public const string Repositorio = "http://repositorio.icpbrasil-teste.example/lcr/";
    public const string SenhaPfx = "1234";

    /// <summary>
    /// Grava na pasta: ac-raiz-teste.crt/.key/.crl, ac-teste.crt/.key/.crl e
    /// titular/titular.cer e titular/titular.pfx (PKCS#12 com cifra legada, para o certmgr do
    /// Mono). O titular, com a chave, entra tambem no CurrentUser\My do .NET.
    /// </summary>
    public static void Criar(string pasta)
    {
        var agora = DateTimeOffset.UtcNow;
        using var chaveRaiz = RSA.Create(2048);
        var raizReq = new CertificateRequest(
            "CN=Autoridade Certificadora Raiz Brasileira de Teste, OU=Instituto Nacional de Tecnologia da Informacao - ITI, O=ICP-Brasil, C=BR",
            chaveRaiz, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        ExtensoesDeAc(raizReq, null);
        using var raiz = raizReq.CreateSelfSigned(agora.AddDays(-1), agora.AddYears(10));

        using var chaveAc = RSA.Create(2048);
        var acReq = new CertificateRequest("CN=AC Teste ICP-Brasil v5, OU=Autoridade Certificadora Raiz Brasileira, O=ICP-Brasil, C=BR",
            chaveAc, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        ExtensoesDeAc(acReq, "ac-raiz-teste.crl");
        using var ac = acReq.Create(raiz, agora.AddDays(-1), agora.AddYears(5), Serie()).CopyWithPrivateKey(chaveAc);

        using var chaveTitular = RSA.Create(2048);
        var titularReq = new CertificateRequest(
            "CN=FULANO DE TAL:12345678909, OU=Certificado PF A1, OU=AC Teste ICP-Brasil v5, O=ICP-Brasil, C=BR",
            chaveTitular, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The holder certificate gets only basic constraints, key usage and a CRL distribution
        // point. ICP-Brasil end-entity certificates also carry a certificate policies extension
        // and, for a person, the CPF in the subject alternative name, so code that reads those
        // finds nothing here.
        titularReq.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        titularReq.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.KeyEncipherment, true));
        titularReq.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension([Repositorio + "ac-teste.crl"]));
        using var titular = titularReq.Create(ac, agora.AddDays(-1), agora.AddYears(1), Serie()).CopyWithPrivateKey(chaveTitular);

        File.WriteAllBytes(Path.Combine(pasta, "ac-raiz-teste.crt"), raiz.RawData);
        File.WriteAllText(Path.Combine(pasta, "ac-raiz-teste.key"), chaveRaiz.ExportPkcs8PrivateKeyPem());
        File.WriteAllBytes(Path.Combine(pasta, "ac-raiz-teste.crl"), Lcr(raiz));
        File.WriteAllBytes(Path.Combine(pasta, "ac-teste.crt"), ac.RawData);
        File.WriteAllText(Path.Combine(pasta, "ac-teste.key"), chaveAc.ExportPkcs8PrivateKeyPem());
        File.WriteAllBytes(Path.Combine(pasta, "ac-teste.crl"), Lcr(ac));

        var pastaTitular = Directory.CreateDirectory(Path.Combine(pasta, "titular")).FullName;
        File.WriteAllBytes(Path.Combine(pastaTitular, "titular.cer"), titular.RawData);
        var pfx = titular.ExportPkcs12(Pkcs12ExportPbeParameters.Pkcs12TripleDesSha1, SenhaPfx);
        File.WriteAllBytes(Path.Combine(pastaTitular, "titular.pfx"), pfx);

        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(X509CertificateLoader.LoadPkcs12(pfx, SenhaPfx, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
    }

    /// <summary>
    /// Certificado TLS de teste de acraiz.icpbrasil.gov.br, gravado em tls/acraiz.pfx na primeira
    /// vez e posto no CurrentUser\Root do .NET, para que o agente confie no HTTPS deste substituto.
    /// </summary>
    public static X509Certificate2 ServidorTls(string pasta)
    {
        var arquivo = Path.Combine(pasta, "tls", "acraiz.pfx");
        if (!File.Exists(arquivo))
        {
            using var chave = RSA.Create(2048);
            var req = new CertificateRequest("CN=acraiz.icpbrasil.gov.br", chave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var nomes = new SubjectAlternativeNameBuilder();
            nomes.AddDnsName("acraiz.icpbrasil.gov.br");
            req.CertificateExtensions.Add(nomes.Build());
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
            using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
            File.WriteAllBytes(arquivo, cert.Export(X509ContentType.Pfx));
            using var raizes = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            raizes.Open(OpenFlags.ReadWrite);
            raizes.Add(X509CertificateLoader.LoadCertificate(cert.RawData));
        }
        return X509CertificateLoader.LoadPkcs12FromFile(arquivo, null);
    }

    private static void ExtensoesDeAc(CertificateRequest req, string lcrDoEmissor)
    {
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
        if (lcrDoEmissor != null)
            req.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension([Repositorio + lcrDoEmissor]));
    }

    /// <summary>LCR vazia assinada pela AC, com proxima atualizacao daqui a um ano.</summary>
    private static byte[] Lcr(X509Certificate2 ac) =>
        new CertificateRevocationListBuilder().Build(ac, 1, DateTimeOffset.UtcNow.AddYears(1), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

    private static byte[] Serie() => RandomNumberGenerator.GetBytes(8).Prepend((byte)0x01).ToArray();
}

/*
 * Checks how the agent lists, describes and validates certificates from the CurrentUser\My store
 * under the fixture's HOME. Extra certificates are issued with the test CA's certificate and key
 * from the fixture's ICP folder, or with a self-signed root made on the spot, and each is stored
 * where the agent reads. For each rejection case a CRL is written under the name in the
 * certificate's distribution point. The test then expects validation to fail with the given
 * message and sign-data to answer 400. Titular is shared with AssinaturaTests to find the holder's
 * id.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace Assinador.Tests;

[Collection("ambiente")]
public class CertificadosTests(Ambiente ambiente)
{
    private readonly HttpClient _http = ambiente.Http;

    [Fact]
    public async Task ListaEDetalhesMostramOTitular()
    {
        var titular = await Titular(_http);
        // The name is the whole CN, including the ":" and the 11 digits, which are reported
        // separately as cpf.
        Assert.Equal("FULANO DE TAL:12345678909", titular.GetProperty("nome").GetString());
        Assert.Equal("12345678909", titular.GetProperty("cpf").GetString());
        Assert.True(titular.GetProperty("icp_brasil").GetBoolean());

        var id = titular.GetProperty("id").GetString();
        var detalhes = await _http.GetFromJsonAsync<JsonElement>($"/api/certificates/{id}");
        Assert.StartsWith("-----BEGIN CERTIFICATE-----", detalhes.GetProperty("pem").GetString());
        Assert.Equal("12345678909", detalhes.GetProperty("cpf").GetString());

        // Sixty-four zeros have the shape of an id (hex SHA-256, as built below) but match no
        // certificate; the agent must answer 400, not 404.
        using var desconhecido = await _http.GetAsync("/api/certificates/" + new string('0', 64));
        Assert.Equal(HttpStatusCode.BadRequest, desconhecido.StatusCode);

        // e-CNPJ: os 14 digitos sao o CNPJ, e nenhum pedaco deles vira CPF.
        using var ac = AcDeTeste();
        // An e-CNPJ carries a 14-digit suffix, which must come back as cnpj, with cpf null rather
        // than 11 of those digits.
        using var _ = Emitir(ac, "CN=EMPRESA DE TESTE LTDA:12345678000195, O=ICP-Brasil, C=BR",
            DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddDays(30), "ac-teste.crl");
        // The new certificate's id is found through the list by subject, since only the agent
        // reports it here.
        var idEmpresa = (await _http.GetFromJsonAsync<JsonElement>("/api/certificates")).GetProperty("certificates")
            .EnumerateArray().Single(c => c.GetProperty("subject").GetString()!.Contains("EMPRESA DE TESTE")).GetProperty("id").GetString();
        var empresa = await _http.GetFromJsonAsync<JsonElement>($"/api/certificates/{idEmpresa}");
        Assert.Equal("12345678000195", empresa.GetProperty("cnpj").GetString());
        Assert.Equal(JsonValueKind.Null, empresa.GetProperty("cpf").ValueKind);
    }

    [Fact]
    public async Task ValidacaoAceitaOTitularComCadeiaAteARaiz()
    {
        var id = (await Titular(_http)).GetProperty("id").GetString();
        var r = await _http.GetFromJsonAsync<JsonElement>($"/api/certificates/{id}/validate");
        Assert.True(r.GetProperty("valido").GetBoolean(), r.ToString());
        // The chain of three is the holder, the test AC and the test root.
        Assert.Equal(3, r.GetProperty("cadeia").GetArrayLength());
        Assert.Contains("Raiz Brasileira de Teste", r.GetProperty("raiz").GetString());
        var fontes = r.GetProperty("revogacao").EnumerateArray().Select(f => f.GetString()).ToList();
        // Revocation sources are compared by file name only, in order: the issuing AC's CRL first,
        // then the root's CRL.
        Assert.Equal(["ac-teste.crl", "ac-raiz-teste.crl"], fontes.Select(f => f.Split('/').Last()));
    }

    public enum Caso { Revogado, RaizForaDoIti, Vencido, LcrVencida }

    [Theory]
    [InlineData(Caso.Revogado, "O certificado está revogado (LCR).")]
    [InlineData(Caso.RaizForaDoIti, "O certificado não encadeia até a AC Raiz da ICP-Brasil.")]
    [InlineData(Caso.Vencido, "O certificado está vencido.")]
    [InlineData(Caso.LcrVencida, "Não foi possível verificar a revogação (LCR/OCSP) de C=BR,O=ICP-Brasil,CN=TITULAR LcrVencida")]
    public async Task ValidacaoRecusaComOMotivo(Caso caso, string motivo)
    {
        var agora = DateTimeOffset.UtcNow;
        // Only RaizForaDoIti signs with a new self-signed root the agent does not know; the other
        // cases issue from the test AC, so their failure comes from dates or the CRL.
        using var ac = caso == Caso.RaizForaDoIti ? RaizEstranha() : AcDeTeste();
        // Each case gets its own CRL file, e.g. "ac-teste-Revogado.crl", so one case's revocation
        // list never affects another.
        var lcr = "ac-teste-" + caso + ".crl";
        // For Vencido the certificate was valid from 20 hours ago until 1 hour ago, so it is
        // already expired; the other cases run from 1 hour ago to 30 days ahead.
        using var cert = Emitir(ac, $"CN=TITULAR {caso}:98765432100, O=ICP-Brasil, C=BR",
            caso == Caso.Vencido ? agora.AddHours(-20) : agora.AddHours(-1),
            caso == Caso.Vencido ? agora.AddHours(-1) : agora.AddDays(30), lcr);
        var revogacoes = new CertificateRevocationListBuilder();
        if (caso == Caso.Revogado) revogacoes.AddEntry(cert);
        // For LcrVencida the CRL was issued two days ago with its next update yesterday, so it is
        // stale; the other cases get a CRL valid for 30 more days, listing the certificate only
        // for Revogado.
        File.WriteAllBytes(Path.Combine(ambiente.PastaIcp, lcr), caso == Caso.LcrVencida
            ? revogacoes.Build(ac, 1, agora.AddDays(-1), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1, agora.AddDays(-2))
            : revogacoes.Build(ac, 1, agora.AddDays(30), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

        // The id is computed locally as lowercase hex SHA-256 of the DER certificate, the same
        // form the agent's ids take elsewhere in these tests.
        var id = Convert.ToHexString(SHA256.HashData(cert.RawData)).ToLowerInvariant();
        using var resp = await _http.GetAsync($"/api/certificates/{id}/validate");
        var r = await resp.Content.ReadFromJsonAsync<JsonElement>();
        Assert.False(r.GetProperty("valido").GetBoolean());
        // StartsWith lets the agent add detail after the expected text; the LcrVencida message
        // already contains the subject in the order C, O, CN.
        Assert.StartsWith(motivo, r.GetProperty("erro").GetString());
        // An invalid certificate must also be refused for signing, not just flagged by validation.
        using var assinatura = await _http.PostAsJsonAsync("/api/sign-data", new { cert_id = id, data = "x", pin = "" });
        Assert.Equal(HttpStatusCode.BadRequest, assinatura.StatusCode);
    }

    /// <summary>
    /// Single throws unless exactly one listed certificate has "FULANO DE TAL" in its subject, so
    /// the tests depend on that holder appearing once.
    /// </summary>
    public static async Task<JsonElement> Titular(HttpClient http)
    {
        var lista = await http.GetFromJsonAsync<JsonElement>("/api/certificates");
        return lista.GetProperty("certificates").EnumerateArray()
            .Single(c => c.GetProperty("subject").GetString()!.Contains("FULANO DE TAL"));
    }

    private X509Certificate2 AcDeTeste()
    {
        var ac = X509CertificateLoader.LoadCertificateFromFile(Path.Combine(ambiente.PastaIcp, "ac-teste.crt"));
        using var chave = RSA.Create();
        chave.ImportFromPem(File.ReadAllText(Path.Combine(ambiente.PastaIcp, "ac-teste.key")));
        return ac.CopyWithPrivateKey(chave);
    }

    private static X509Certificate2 RaizEstranha()
    {
        // A CA certificate, with basic constraints and key usage for certificate and CRL signing
        // both marked critical, valid from yesterday for one year.
        var req = new CertificateRequest("CN=Raiz Fora do ITI, O=ICP-Brasil, C=BR", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        return req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    }

    /// <summary>Emite um certificado com chave e o poe no CurrentUser\My que o agente le.</summary>
    private static X509Certificate2 Emitir(X509Certificate2 emissor, string assunto, DateTimeOffset inicio, DateTimeOffset fim, string lcr)
    {
        using var chave = RSA.Create(2048);
        var req = new CertificateRequest(assunto, chave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension(
            ["http://repositorio.icpbrasil-teste.example/lcr/" + lcr]));
        // The serial is a 0x01 byte followed by 8 random bytes, so as a big-endian DER integer it
        // is always positive and never begins with a zero byte.
        using var cert = req.Create(emissor, inicio, fim, RandomNumberGenerator.GetBytes(8).Prepend((byte)1).ToArray());
        using var comChave = cert.CopyWithPrivateKey(chave);
        // The certificate is exported to PFX and loaded again with PersistKeySet, so the private
        // key is kept with the entry added to the store.
        var guardado = X509CertificateLoader.LoadPkcs12(comChave.Export(X509ContentType.Pfx), null,
            X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        // CurrentUser\My resolves under the HOME that the fixture has set, which is the store the
        // agent reads.
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(guardado);
        // The returned certificate is not disposed here; callers own it and dispose it with using.
        return guardado;
    }
}

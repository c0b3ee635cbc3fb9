/*
 * Drives the agent's signing endpoints end to end for the certificate holder that the fixture
 * installed. Raw data, a precomputed SHA-256 digest and a batch are signed, and each result is
 * checked again through /api/verify. PDFs are sent as multipart uploads and the returned file is
 * checked on its own: the original bytes must be kept as a prefix, the SubFilter must be CAdES,
 * and the CMS in /Contents must verify over the /ByteRange with the holder's PEM and carry the
 * expected policy OID. The Pdf helper builds the input files, including one with no
 * cross-reference table.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;

namespace Assinador.Tests;

[Collection("ambiente")]
public class AssinaturaTests(Ambiente ambiente)
{
    private readonly HttpClient _http = ambiente.Http;

    [Fact]
    public async Task AssinaDadosResumoELoteEVerify()
    {
        // Titular comes from CertificadosTests and picks the single listed certificate whose
        // subject contains "FULANO DE TAL"; an empty pin is sent on every call.
        var id = (await CertificadosTests.Titular(_http)).GetProperty("id").GetString();

        var dados = await Post("/api/sign-data", new { cert_id = id, data = "nota 123", pin = "" });
        Assert.Equal("SIGNATURE VALID", dados.GetProperty("verification").GetString());
        var sig = dados.GetProperty("signatureB64").GetString();
        Assert.Equal("SIGNATURE VALID", await Verificar(new { cert_id = id, signature_b64 = sig, mode = "data", data = "nota 123" }));
        // Changing one character of the data ("123" to "124") must turn the same signature
        // invalid, showing it is bound to the exact text.
        Assert.Equal("SIGNATURE INVALID", await Verificar(new { cert_id = id, signature_b64 = sig, mode = "data", data = "nota 124" }));

        // The digest is made locally: SHA-256 of "outro" gives 32 bytes, the only length sign-hash
        // accepts (the 20-byte case gets 400 in AgenteTests).
        var resumo = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("outro")));
        var hash = await Post("/api/sign-hash", new { cert_id = id, digest_b64 = resumo, hash_alg = "SHA-256", pin = "" });
        Assert.Equal("SIGNATURE VALID", hash.GetProperty("verification").GetString());
        Assert.Equal("SIGNATURE VALID", await Verificar(new { cert_id = id, signature_b64 = hash.GetProperty("signatureB64").GetString(), mode = "hash", digest_b64 = resumo }));

        var lote = await Post("/api/sign-batch", new { cert_id = id, payloads = new[] { "a", "b", "c" }, pin = "" });
        Assert.Equal(3, lote.GetProperty("count").GetInt32());
        Assert.True(lote.GetProperty("allValid").GetBoolean());
        // results[1] must be the signature of "b", so the batch keeps the order of the payloads.
        var segundo = lote.GetProperty("results")[1].GetProperty("signatureB64").GetString();
        Assert.Equal("SIGNATURE VALID", await Verificar(new { cert_id = id, signature_b64 = segundo, mode = "data", data = "b" }));
    }

    [Fact]
    public async Task PdfAssinadoPreservaOOriginalECobreOsIntervalos()
    {
        var (id, pem) = await TitularComPem();
        var original = Pdf(quebrado: false);
        var assinado = await AssinarPdf(id, original);

        // The first original.Length bytes must be unchanged, so the signature was added as an
        // incremental update appended after the original file.
        Assert.Equal(original, assinado[..original.Length]);
        Assert.Contains("/SubFilter/ETSI.CAdES.detached", Encoding.Latin1.GetString(assinado));
        var signatario = VerificarCms(assinado, pem);
        var politica = signatario.SignedAttributes[PkcsObjectIdentifiers.IdAAEtsSigPolicyID];
        // The policy attribute is matched only as text containing the OID, not parsed field by
        // field.
        Assert.Contains("2.16.76.1.7.1.11.1.3", politica.AttrValues[0].ToString());
    }

    [Fact]
    public async Task PdfComReferenciasQuebradasEAssinadoPelaReescrita()
    {
        var (id, pem) = await TitularComPem();
        // This input has no xref table or startxref, so only a verifiable CMS is required here;
        // unlike the intact case, the original bytes are not required as a prefix.
        var assinado = await AssinarPdf(id, Pdf(quebrado: true));
        VerificarCms(assinado, pem);
    }

    [Fact]
    public async Task ArquivoQueNaoEPdfResponde400()
    {
        var id = (await CertificadosTests.Titular(_http)).GetProperty("id").GetString();
        // The part is named "texto.pdf", but the body is plain text, so the 400 shows the upload
        // is rejected because of its content despite the .pdf name.
        using var form = new MultipartFormDataContent
        {
            { new StringContent(id), "cert_id" },
            { new ByteArrayContent(Encoding.ASCII.GetBytes("nao sou um pdf")), "file", "texto.pdf" },
        };
        using var r = await _http.PostAsync("/api/sign-pdf", form);
        Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
        Assert.Equal("arquivo nao e PDF", (await r.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString());
    }

    private async Task<JsonElement> Post(string rota, object corpo)
    {
        using var r = await _http.PostAsJsonAsync(rota, corpo);
        var json = await r.Content.ReadFromJsonAsync<JsonElement>();
        // The JSON body is the assertion message, so a failed call shows the agent's error text.
        Assert.True(r.IsSuccessStatusCode, json.ToString());
        return json;
    }

    private async Task<string> Verificar(object corpo) =>
        (await Post("/api/verify", corpo)).GetProperty("result").GetString();

    private async Task<(string, string)> TitularComPem()
    {
        var id = (await CertificadosTests.Titular(_http)).GetProperty("id").GetString();
        var detalhes = await _http.GetFromJsonAsync<JsonElement>($"/api/certificates/{id}");
        return (id, detalhes.GetProperty("pem").GetString());
    }

    private async Task<byte[]> AssinarPdf(string id, byte[] pdf)
    {
        // Page 1 at x 300, y 100 asks for a visible signature.
        using var form = new MultipartFormDataContent
        {
            { new StringContent(id), "cert_id" },
            { new ByteArrayContent(pdf), "file", "contrato.pdf" },
            { new StringContent("1"), "page" },
            { new StringContent("300"), "x" },
            { new StringContent("100"), "y" },
        };
        using var r = await _http.PostAsync("/api/sign-pdf", form);
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        // The download name comes from the upload name: "contrato.pdf" becomes
        // "contrato-assinado.pdf".
        Assert.Equal("contrato-assinado.pdf", r.Content.Headers.ContentDisposition!.FileName);
        return await r.Content.ReadAsByteArrayAsync();
    }

    /// <summary>Confere o CMS de /Contents sobre o /ByteRange com o certificado do titular.</summary>
    private static SignerInformation VerificarCms(byte[] pdf, string pem)
    {
        // Latin-1 maps each byte to exactly one char, so string indices below are the same as byte
        // offsets in pdf.
        var texto = Encoding.Latin1.GetString(pdf);
        // The last /ByteRange is taken because a signature appended by an incremental update comes
        // after any earlier ones in the file.
        var m = Regex.Matches(texto, @"/ByteRange\s*\[\s*(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s*\]").Last();
        var n = m.Groups.Values.Skip(1).Select(g => int.Parse(g.Value)).ToArray();
        // The signed content is the first range followed by the second; the gap between them holds
        // the /Contents hex string.
        var cobertos = pdf[n[0]..(n[0] + n[1])].Concat(pdf[n[2]..(n[2] + n[3])]).ToArray();
        // The second range must end at the last byte, so everything except /Contents is covered.
        Assert.Equal(pdf.Length, n[2] + n[3]);
        // The hex string lies between the ranges minus its delimiters: with [0 1000 17386 500],
        // byte 1000 is '<' and byte 17385 is '>', so the text read is indices 1001 to 17384.
        var contents = Convert.FromHexString(texto[(n[0] + n[1] + 1)..(n[2] - 1)]);

        // The CMS is detached, so the covered bytes are supplied as content instead of being read
        // from inside it.
        var cms = new CmsSignedData(new CmsProcessableByteArray(cobertos), contents);
        var cert = new X509CertificateParser().ReadCertificate(Encoding.ASCII.GetBytes(pem));
        // Single requires exactly one signer in the CMS.
        var signatario = cms.GetSignerInfos().GetSigners().Single();
        Assert.True(signatario.Verify(cert));
        return signatario;
    }

    /// <summary>PDF de uma pagina; "quebrado" sai sem tabela xref nem startxref.</summary>
    private static byte[] Pdf(bool quebrado)
    {
        // Four objects: catalog, page tree, one 595x842 page, and an empty content stream; they
        // become objects 1 to 4 in this order, matching the "N 0 R" references.
        var objetos = new[]
        {
            "<</Type/Catalog/Pages 2 0 R>>",
            "<</Type/Pages/Kids[3 0 R]/Count 1>>",
            "<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Contents 4 0 R>>",
            "<</Length 0>>\nstream\n\nendstream",
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objetos.Length; i++)
        {
            // The offset is taken before each object is appended; the text is ASCII only, so
            // StringBuilder length equals the byte offset.
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objetos[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        if (!quebrado)
        {
            // One subsection from object 0 with 5 entries; entry 0 is the head of the free list,
            // with generation 65535.
            pdf.Append($"xref\n0 {objetos.Length + 1}\n0000000000 65535 f \n");
            // D10 pads each offset to ten digits, making each entry the fixed 20 bytes the xref
            // format needs: 10 digits, space, 5 digits, space, 'n', space, newline.
            offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
        }
        // The trailer is written in both variants, so the broken file keeps /Root and /Size but
        // lacks the table and its pointer.
        pdf.Append($"trailer\n<</Size {objetos.Length + 1}/Root 1 0 R>>\n");
        if (!quebrado) pdf.Append($"startxref\n{xref}\n");
        pdf.Append("%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}

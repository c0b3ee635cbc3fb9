/*
 * Adds a PAdES signature to PDF bytes using the RSA private key of a Windows certificate and
 * returns the signed copy. Sign checks the header and calls SignCore. When iText rejects the file
 * with one of two known messages, ReescreverPdf rewrites it in full and SignCore runs once more on
 * that result. SignCore takes the chain from IcpBrasilPki and the policy digest from an embedded
 * resource, fits the signature rectangle onto the page, and leaves hashing and RSA to
 * CngRsaSignature.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using iText.Bouncycastle.X509;
using iText.Commons.Bouncycastle.Cert;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Signatures;
using Org.BouncyCastle.X509;

namespace Assinador.Agent;

/* ------------------------------------------------------------------ */
/* Assinatura PAdES / PDF                                             */
/* ------------------------------------------------------------------ */

public sealed record PdfSignOptions(int Page, float X, float Y, float Width, float Height, string Reason, string Location);

public static class PadesSigner
{
    /// <summary>
    /// Passed to SignaturePolicyInfo together with the digest from PolicyHash; ReadPaDer finds that
    /// document by the same file name that ends PolicyUri.
    /// </summary>
    private const string PolicyOid = "2.16.76.1.7.1.11.1.3";
    private const string PolicyUri = "http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB_v1_3.der";

    public static byte[] Sign(byte[] pdf, X509Certificate2 signerCert, PdfSignOptions options)
    {
        // Input must be at least 8 bytes long and start with two fixed bytes; anything else is
        // rejected before iText parses it.
        if (pdf.Length < 8 || pdf[0] != 0x25 || pdf[1] != 0x50)
        {
            throw new InvalidOperationException("arquivo nao e PDF");
        }
        try
        {
            return SignCore(pdf, signerCert, options);
        }
        // PDF trailerless ou com buraco -> re-serializa e resigna uma vez
        catch (Exception ex) when (PrecisaReescrever(ex))
        {
            // Retried only once: if the rewritten PDF fails too, that exception reaches the
            // caller.
            return SignCore(ReescreverPdf(pdf), signerCert, options);
        }
    }

    private static bool PrecisaReescrever(Exception ex)
    {
        var message = ex.Message ?? "";
        // Matches on the exception text, ignoring case; for any other exception the filter is
        // false and it propagates unchanged.
        return message.Contains("Append mode requires", StringComparison.OrdinalIgnoreCase)
            || message.Contains("document without errors", StringComparison.OrdinalIgnoreCase);
    }

    private static byte[] ReescreverPdf(byte[] pdf)
    {
        using var input = new MemoryStream(pdf);
        using var output = new MemoryStream();
        using (var reader = new PdfReader(input))
        using (var writer = new PdfWriter(output))
        {
            writer.SetCloseStream(false);
            // Opening and disposing a document with both reader and writer writes the whole file
            // again, without append mode; the inner block must end before ToArray so that the
            // rewrite is complete.
            using var doc = new PdfDocument(reader, writer);
        }
        var normalized = output.ToArray();
        if (normalized.Length < 8 || normalized[0] != 0x25 || normalized[1] != 0x50)
        {
            throw new InvalidOperationException("falha ao normalizar PDF antes da assinatura");
        }
        return normalized;
    }

    private static byte[] SignCore(byte[] pdf, X509Certificate2 signerCert, PdfSignOptions options)
    {
        // Only RSA keys are accepted here. The key is disposed when SignCore returns, so
        // CngRsaSignature may use it only during SignDetached.
        using var rsa = signerCert.GetRSAPrivateKey() ?? throw new InvalidOperationException("chave RSA privada indisponivel");
        var chain = BuildChain(signerCert);
        var policy = new SignaturePolicyInfo(PolicyOid, PolicyHash(), "SHA-256", PolicyUri);

        using var input = new MemoryStream(pdf);
        using var output = new MemoryStream();
        using var reader = new PdfReader(input);
        // Append mode keeps the original bytes and adds the signature as an incremental update;
        // the message PrecisaReescrever checks names this mode.
        var signer = new PdfSigner(reader, output, new StampingProperties().UseAppendMode());
        var doc = signer.GetDocument();
        var pageCount = doc.GetNumberOfPages();
        // On a 3-page document, Page 0 becomes 1 and Page 9 becomes 3.
        var page = Math.Clamp(options.Page, 1, pageCount);
        var pageSize = doc.GetPage(page).GetPageSize();
        // Width or height of 1 or less falls back to 180 by 50.
        var width = options.Width > 1 ? options.Width : 180f;
        var height = options.Height > 1 ? options.Height : 50f;
        // Keeps the box on the page: with left 0, right 595 and width 180, X 500 becomes 415 and X
        // -20 becomes 0. The box must fit inside the page, since Math.Clamp throws when its
        // minimum exceeds its maximum.
        var x = Math.Clamp(options.X, pageSize.GetLeft(), pageSize.GetRight() - width);
        var y = Math.Clamp(options.Y, pageSize.GetBottom(), pageSize.GetTop() - height);
        var commonName = signerCert.GetNameInfo(X509NameType.SimpleName, false);
        if (string.IsNullOrWhiteSpace(commonName))
        {
            commonName = "Assinante";
        }

        signer.SetCertificationLevel(PdfSigner.NOT_CERTIFIED);
        // A UTC timestamp to the millisecond gives each signing its own field name, unless two
        // signings fall in the same millisecond.
        signer.SetFieldName("Assinatura_" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff"));
        signer.SetSignDate(DateTime.Now);
        signer.SetPageNumber(page);
        signer.SetPageRect(new Rectangle(x, y, width, height));
        signer.SetReason(string.IsNullOrWhiteSpace(options.Reason) ? "Assinatura digital ICP-Brasil" : options.Reason);
        signer.SetLocation(string.IsNullOrWhiteSpace(options.Location) ? "Brasil" : options.Location);
        signer.SetContact(commonName);

        // CNG private key. PIN is requested by the token/Windows cryptographic
        // provider when the key is first used, not by this application.
        signer.SignDetached(new CngRsaSignature(rsa), chain, null, null, null, 0x8000, PdfSigner.CryptoStandard.CADES, policy);
        // The bytes are the original file plus the appended revision; SignDetached reserved 0x8000
        // bytes for the CAdES container and was given no CRL, OCSP or timestamp client.
        return output.ToArray();
    }

    private static byte[] ReadPaDer()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("PA_PAdES_AD_RB_v1_3.der", StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("PA PAdES AD-RB nao embutida");
        using var stream = assembly.GetManifestResourceStream(name) ?? throw new InvalidOperationException("PA PAdES AD-RB nao embutida");
        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Reads the digest stored at the end of the policy document rather than hashing the document.
    /// For a 100-byte file, byte 66 must be the tag, byte 67 must be the length, and bytes 68 to 99
    /// are returned.
    /// </summary>
    private static byte[] PolicyHash()
    {
        var pa = ReadPaDer();
        // Ultimos 34 bytes = tag OCTET STRING (2) + 32 bytes
        if (pa.Length < 34 || pa[^34] != 0x04 || pa[^33] != 0x20)
        {
            throw new InvalidOperationException("hash interno da PA invalido");
        }
        return pa[^32..];
    }

    /// <summary>
    /// When IcpBrasilPki returns an empty chain, the leaf alone is used, re-parsed from its DER by
    /// BouncyCastle.
    /// </summary>
    private static IX509Certificate[] BuildChain(X509Certificate2 leaf)
    {
        var chain = IcpBrasilPki.MontarCadeia(leaf).Select(c => (IX509Certificate)new X509CertificateBC(c)).ToArray();
        if (chain.Length == 0)
        {
            chain = [new X509CertificateBC(new X509CertificateParser().ReadCertificate(leaf.RawData))];
        }
        return chain;
    }

    /// <summary>
    /// iText calls Sign with the bytes to be signed. Sign hashes them with SHA-256 and applies
    /// PKCS#1 v1.5 padding, which matches the declared SHA-256 and RSA names.
    /// </summary>
    private sealed class CngRsaSignature : IExternalSignature
    {
        private readonly RSA _rsa;
        public CngRsaSignature(RSA rsa) => _rsa = rsa;
        public string GetDigestAlgorithmName() => "SHA-256";
        public string GetSignatureAlgorithmName() => "RSA";
        public ISignatureMechanismParams? GetSignatureMechanismParameters() => null;
        public byte[] Sign(byte[] message) => _rsa.SignData(message, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }
}

/*
 * Finds certificates with private keys in the current user's personal store and signs PDFs, raw
 * data and precomputed SHA-256 digests with them. A certificate is addressed by the Id that
 * Describe builds for it, which Find and SignPdf compare with the caller's id. Every call opens
 * the store again. SignData and SignHash check the certificate with CertValidator.EnsureUsable,
 * sign with Sign, check the signature against the public key in Verify, and package everything
 * through Result.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Assinador.Agent;

/* ------------------------------------------------------------------ */
/* Store Windows CurrentUser\My                                       */
/* ------------------------------------------------------------------ */

public sealed class StoreBackend
{
    /// <summary>
    /// Filters only by PodeListar, while the lookups below consider only certificates with a
    /// private key, so a listed certificate can still be reported as not found.
    /// </summary>
    public IReadOnlyList<CertInfo> List()
    {
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        return store.Certificates.Cast<X509Certificate2>()
            .Where(CertValidator.PodeListar)
            .Select(Describe)
            .ToList();
    }

    public CertInfo Get(string id)
    {
        return Find(id, out _) ?? throw new InvalidOperationException("certificado nao encontrado");
    }

    public ResultadoValidacao Validar(string id)
    {
        // Find sets cert whenever it returns non-null, so the null-forgiving operator below holds.
        if (Find(id, out var cert) is null)
        {
            throw new InvalidOperationException("certificado nao encontrado");
        }
        return IcpBrasilPki.Validar(cert!);
    }

    public byte[] SignPdf(string id, byte[] pdf, PdfSignOptions options)
    {
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        // Same match as Find; the certificate then goes to PadesSigner, which needs an RSA private
        // key and rejects one without it.
        var cert = store.Certificates.Cast<X509Certificate2>().Where(x => x.HasPrivateKey).FirstOrDefault(x => Describe(x).Id == id)
            ?? throw new InvalidOperationException("certificado nao encontrado");
        CertValidator.EnsureUsable(cert);
        return PadesSigner.Sign(pdf, cert, options);
    }

    public SignResult SignData(string id, byte[] data)
    {
        var info = Find(id, out var cert) ?? throw new InvalidOperationException("certificado nao encontrado");
        CertValidator.EnsureUsable(cert!);
        // The digest is computed only for the report; prehashed is false, so Sign and Verify hash
        // data again themselves.
        var digest = System.Security.Cryptography.SHA256.HashData(data);
        var signature = Sign(cert!, data, digest, false);
        // Verifying right after signing makes the Valid flag show whether the token's signature
        // matches the certificate's public key.
        var valid = Verify(cert!, signature, data, digest, false);
        return Result("sign-data", info, digest, signature, valid, false);
    }

    public SignResult SignHash(string id, byte[] digest)
    {
        // Only 32-byte digests pass; a 20- or 48-byte digest is rejected before the store is
        // opened.
        if (digest.Length != 32)
        {
            throw new InvalidOperationException("sign-hash nesta etapa aceita somente SHA-256 (32 bytes)");
        }
        var info = Find(id, out var cert) ?? throw new InvalidOperationException("certificado nao encontrado");
        CertValidator.EnsureUsable(cert!);
        // data is left empty because, with prehashed true, Sign and Verify read only digest.
        var signature = Sign(cert!, Array.Empty<byte>(), digest, true);
        var valid = Verify(cert!, signature, Array.Empty<byte>(), digest, true);
        return Result("sign-hash", info, digest, signature, valid, true);
    }

    public SignBatchResult SignBatch(string id, List<byte[]> payloads)
    {
        // Each payload goes through SignData separately, so the store is searched once per payload
        // and the first exception aborts the batch. The aggregate flag is true only when every
        // item verified; an empty list gives a count of 0 and true.
        var items = payloads.Select(p => SignData(id, p)).ToList();
        return new SignBatchResult("sign-batch", 1, true, items.Count, items.All(r => r.Valid), items, "Windows CNG: PIN pedido pelo token/Windows na primeira chave privada, nao pelo nosso app.");
    }

    /* ------------------------------------------------------------- */

    private CertInfo? Find(string id, out X509Certificate2? cert)
    {
        // Returns the first private-key certificate whose Id equals id, with cert set to it, or
        // null with cert null. Describe runs for each candidate until one matches.
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        foreach (var c in store.Certificates.Cast<X509Certificate2>().Where(x => x.HasPrivateKey))
        {
            var info = Describe(c);
            if (info.Id == id) { cert = c; return info; }
        }
        cert = null;
        return null;
    }

    /// <summary>CNG RSA: SHA256withRSA PKCS1. PIN pedido pelo token/Windows (CKU) pela primeira chave privada.</summary>
    private static byte[] Sign(X509Certificate2 cert, byte[] data, byte[] digest, bool prehashed)
    {
        // RSA CNG: SHA256withRSA / PKCS1. PIN cobrado pelo token/Windows na primeira use da chave privada.
        using var rsa = cert.GetRSAPrivateKey();
        // RSA is tried before ECDSA. With prehashed the digest is signed as given; otherwise the
        // data is hashed with SHA-256. The ECDSA SignHash overload takes no algorithm name.
        if (rsa is not null)
        {
            return prehashed
                ? rsa.SignHash(digest, HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1)
                : rsa.SignData(data, HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
        }
        using var ecdsa = cert.GetECDsaPrivateKey();
        if (ecdsa is not null)
        {
            return prehashed ? ecdsa.SignHash(digest) : ecdsa.SignData(data, HashAlgorithmName.SHA256);
        }
        throw new InvalidOperationException("chave privada RSA/EC nao disponivel");
    }

    /// <summary>
    /// Follows Sign's key order. A certificate with neither key, or any exception during
    /// verification such as a malformed signature, gives false instead of throwing.
    /// </summary>
    private static bool Verify(X509Certificate2 cert, byte[] signature, byte[] data, byte[] digest, bool prehashed)
    {
        try
        {
            using var rsa = cert.GetRSAPublicKey();
            if (rsa is not null)
            {
                return prehashed
                    ? rsa.VerifyHash(digest, signature, HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1)
                    : rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
            }
            using var ecdsa = cert.GetECDsaPublicKey();
            if (ecdsa is not null)
            {
                return prehashed ? ecdsa.VerifyHash(digest, signature) : ecdsa.VerifyData(data, signature, HashAlgorithmName.SHA256);
            }
        }
        catch { return false; }
        return false;
    }

    /// <summary>
    /// The digest is reported twice, as lowercase hex and as Base64; prehashed changes only the two
    /// label strings.
    /// </summary>
    private static SignResult Result(string mode, CertInfo info, byte[] digest, byte[] signature, bool valid, bool prehashed) =>
        new(mode,
            prehashed ? "Windows CNG SHA-256 precomputado" : "Windows CNG SHA-256",
            prehashed ? "precomputed" : "cng",
            "SHA-256",
            Convert.ToHexString(digest).ToLowerInvariant(),
            Convert.ToBase64String(digest),
            Convert.ToBase64String(signature),
            valid ? "SIGNATURE VALID" : "SIGNATURE INVALID",
            valid,
            false,
            "windows-cng",
            info.Id, info.FingerprintSha256, info.TokenLabel);

    /// <summary>
    /// fp, the lowercase hex SHA-256 of the DER, fills both the first and the seventh CertInfo
    /// slots. The algorithm is RSA, EC plus the key size (for example EC-256), or the OID friendly
    /// name, with unknown when that is null.
    /// </summary>
    private static CertInfo Describe(X509Certificate2 cert)
    {
        var der = cert.RawData;
        var fp = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(der)).ToLowerInvariant();
        var pem = Pem("CERTIFICATE", der);
        using var rsa = cert.GetRSAPublicKey();
        using var ecdsa = cert.GetECDsaPublicKey();
        var algorithm = rsa is not null ? "RSA" : ecdsa is not null ? $"EC-{ecdsa.KeySize}" : cert.PublicKey.Oid.FriendlyName ?? "unknown";
        var bits = rsa?.KeySize ?? ecdsa?.KeySize;
        var provider = ProviderName(cert);
        return new CertInfo(fp, cert.Subject, cert.Issuer, cert.SerialNumber, cert.NotBefore.ToUniversalTime().ToString("o"), cert.NotAfter.ToUniversalTime().ToString("o"), fp, provider, provider, algorithm, bits, pem, Cn(cert.Subject), Cpf(cert.Subject), Cnpj(cert.Subject), CertValidator.IsIcpBrasil(cert));
    }

    /// <summary>
    /// Distinguishes only whether a private key is present; the result fills two CertInfo slots.
    /// </summary>
    private static string ProviderName(X509Certificate2 cert)
    {
        if (!cert.HasPrivateKey)
        {
            return "sem chave";
        }
        return "Windows CNG/CSP";
    }

    /// <summary>
    /// Base64 wrapped by InsertLineBreaks every 76 characters, between BEGIN and END lines of the
    /// given type, each ending in a newline.
    /// </summary>
    private static string Pem(string type, byte[] der)
    {
        var b64 = Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks);
        return $"-----BEGIN {type}-----\n{b64}\n-----END {type}-----\n";
    }

    /// <summary>
    /// Takes the first CN= value up to the next comma; for example, CN=Example, O=Org gives
    /// Example. Returns null when the subject has no CN=.
    /// </summary>
    private static string? Cn(string subject)
    {
        var match = Regex.Match(subject, @"CN=([^,]+)");
        return match.Success ? match.Groups[1].Value : null;
    }

    private static string? Cpf(string subject)
    {
        // First run of exactly 11 digits anywhere in the subject; longer runs, such as a 14-digit
        // CNPJ, are skipped.
        var match = Regex.Match(subject, @"(?<!\d)(\d{11})(?!\d)");
        return match.Success ? match.Groups[1].Value : null;
    }

    private static string? Cnpj(string subject)
    {
        // First run of exactly 14 digits anywhere in the subject, regardless of attribute.
        var match = Regex.Match(subject, @"(?<!\d)(\d{14})(?!\d)");
        return match.Success ? match.Groups[1].Value : null;
    }
}

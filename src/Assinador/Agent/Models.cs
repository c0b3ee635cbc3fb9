/*
 * Positional records that carry data only: one describes a certificate, one the outcome of a
 * single signing, and one a batch that holds a list of single results.
 */
namespace Assinador.Agent;

/// <summary>
/// Dates, serial and fingerprint are plain strings; key details, PEM, Nome, Cpf and Cnpj may be
/// null.
/// </summary>
public sealed record CertInfo(
    string Id,
    string Subject,
    string Issuer,
    string Serial,
    string NotBefore,
    string NotAfter,
    string FingerprintSha256,
    string TokenLabel,
    string SlotId,
    string? PublicKeyAlgorithm,
    int? PublicKeySize,
    string? Pem,
    string? Nome,
    string? Cpf,
    string? Cnpj,
    bool IcpBrasil);

/// <summary>
/// The digest appears twice, as hex and as Base64; Login and the certificate identifiers may be
/// null.
/// </summary>
public sealed record SignResult(
    string Mode,
    string Algorithm,
    string Hashing,
    string HashAlg,
    string DigestHex,
    string DigestB64,
    string SignatureB64,
    string Verification,
    bool Valid,
    bool PinPrompted,
    string? Login,
    string? CertId,
    string? FingerprintSha256,
    string? SlotId);

/// <summary>
/// Count and AllValid are stored separately, so the record itself does not keep them in step with
/// Results.
/// </summary>
public sealed record SignBatchResult(
    string Mode,
    int PinPromptsInAgent,
    bool SessionReused,
    int Count,
    bool AllValid,
    List<SignResult> Results,
    string Note);

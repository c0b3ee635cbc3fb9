/*
 * Request records for hash signing, batch signing and verification, each naming its certificate
 * through cert_id.
 */
using System.Collections.Generic;

public sealed record SignHashReq(string cert_id, string digest_b64, string hash_alg, string pin);
public sealed record SignBatchReq(string cert_id, List<string> payloads, string pin);
public sealed record VerifyReq(string cert_id, string cert_pem, string signature_b64, string mode, string data, string digest_b64);

using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Pkix;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Assinador.Agent;

/// <summary>
/// Valida certificados contra a cadeia oficial da ICP-Brasil.
///
/// Fonte das ACs: pacote "ACcompactado.zip" publicado pelo ITI, conferido pelo
/// SHA-512 que o ITI publica ao lado, baixado por HTTPS. Só aceitamos certificados que encadeiam até
/// a AC Raiz que veio do ITI.
///
/// Revogação: OCSP e LCR são consultados; basta um deles responder.
/// </summary>
public static class IcpBrasilPki
{
    private const string AcZipHttp =
        "http://acraiz.icpbrasil.gov.br/credenciadas/CertificadosAC-ICP-Brasil/ACcompactado.zip";
    private const string AcHashHttps =
        "https://acraiz.icpbrasil.gov.br/credenciadas/CertificadosAC-ICP-Brasil/hashsha512.txt";

    private static readonly DerObjectIdentifier OidCaIssuers =
        new("1.3.6.1.5.5.7.48.2");
    private static readonly DerObjectIdentifier OidOcsp =
        new("1.3.6.1.5.5.7.48.1");

    private static readonly HttpClient Http = CriarHttp();
    private static readonly object Gate = new();
    private static List<X509Certificate>? _acs;
    private static List<X509Certificate>? _ultimaCadeia;
    private static string? _ultimoFp;

    /// <summary>Carrega as ACs do ITI antecipadamente.</summary>
    public static void Aquecer()
    {
        try { ObterAcs(); }
        catch { /* aquecimento é oportunista */ }
    }

    public static void EnsureUsable(X509Certificate2 cert)
    {
        if (!cert.HasPrivateKey)
            throw new InvalidOperationException("O certificado não possui chave privada neste computador.");
        var r = Validar(cert);
        if (!r.valido)
            throw new InvalidOperationException(r.erro ?? "Certificado rejeitado pela ICP-Brasil.");
    }

    /// <summary>Filtro local para listagem — não faz rede.</summary>
    public static bool PodeListar(X509Certificate2 cert)
    {
        if (!cert.HasPrivateKey) return false;
        // NotBefore and NotAfter are local times, so they are compared with DateTime.Now.
        if (DateTime.Now < cert.NotBefore || DateTime.Now > cert.NotAfter) return false;
        // EmissorConhecido only helps once the package is loaded, for example after Aquecer.
        // Before that, the name and policy heuristic alone decides.
        return PareceIcpBrasil(cert) || EmissorConhecido(cert);
    }

    public static bool PareceIcpBrasil(X509Certificate2 cert)
    {
        static bool Hit(string s) =>
            s.Contains("ICP-Brasil", StringComparison.OrdinalIgnoreCase) ||
            s.Contains("ICP Brasil", StringComparison.OrdinalIgnoreCase);

        if (Hit(cert.Issuer) || Hit(cert.Subject)) return true;

        var pols = cert.Extensions["2.5.29.32"];
        if (pols == null) return false;
        var txt = pols.Format(false);
        return txt.Contains("2.16.76.1", StringComparison.Ordinal);
    }

    public static IReadOnlyList<X509Certificate> MontarCadeia(X509Certificate2 cert)
    {
        // A validação deixa a cadeia verificada cacheada
        // pelo fingerprint do certificado.
        var fp = Fp(cert);
        // The cache lookup and the later store each take the lock, but validation runs outside it
        // because it does network I/O. Two callers with the same certificate can therefore both
        // validate.
        lock (Gate)
        {
            if (_ultimoFp == fp && _ultimaCadeia != null)
                return _ultimaCadeia;
        }
        EnsureUsable(cert);
        lock (Gate)
        {
            // EnsureUsable já preenche _ultimaCadeia em sucesso.
            return _ultimaCadeia ?? new List<X509Certificate> { ToBc(cert) };
        }
    }

    public static ResultadoValidacao Validar(X509Certificate2 cert)
    {
        try
        {
            if (DateTime.Now < cert.NotBefore)
                return Falha("O certificado ainda não é válido.");
            if (DateTime.Now > cert.NotAfter)
                return Falha("O certificado está vencido.");

            var end = ToBc(cert);
            // Self-issuance is judged by DN only. A certificate whose issuer equals its subject is
            // refused as a signer.
            if (EhRaiz(end))
                return Falha("Não use a AC raiz para assinar.");

            // Sem as ACs oficiais não há como validar — falha fechado.
            var acs = ObterAcs();
            if (acs.Count == 0)
                return Falha("Não foi possível carregar as ACs da ICP-Brasil no repositório do ITI.");

            // 1) Tenta completar a cadeia pelas URLs AIA do próprio certificado.
            var extras = CompletarPorAia(end, acs);

            // 2) Valida do certificado até a raiz oficial.
            var roots = new HashSet<TrustAnchor>();
            // Every self-issued certificate in the package becomes a trust anchor.
            foreach (var ac in acs.Where(EhRaiz))
                roots.Add(new TrustAnchor(ac, null));
            if (roots.Count == 0)
                return Falha("O pacote do ITI não contém a AC Raiz da ICP-Brasil.");

            var sel = new X509CertStoreSelector { Certificate = end };
            var pars = new PkixBuilderParameters(roots, sel);
            // Revocation is disabled in the builder because it is checked per pair below, with
            // OCSP and CRL.
            pars.IsRevocationEnabled = false; // revogação é checada à parte abaixo
            var interm = new List<X509Certificate> { end };
            interm.AddRange(acs);
            interm.AddRange(extras);
            pars.AddStoreCert(CollectionUtilities.CreateStore(interm));
            pars.Date = DateTime.UtcNow;

            List<X509Certificate> caminho;
            try
            {
                var res = new PkixCertPathBuilder().Build(pars);
                // O CertPath do PKIX nao traz a ancora: a raiz entra no fim da cadeia.
                caminho = res.CertPath.Certificates.Cast<X509Certificate>().Append(res.TrustAnchor.TrustedCert).ToList();
            }
            catch (Exception ex)
            {
                // The inner exception usually carries the builder's specific reason, so it is
                // preferred.
                var motivo = ex.InnerException?.Message ?? ex.Message;
                return Falha("O certificado não encadeia até a AC Raiz da ICP-Brasil. " + motivo);
            }

            if (caminho.Count < 2)
                return Falha("Cadeia incompleta: o certificado não chega à AC Raiz da ICP-Brasil.");

            // 3) Revogação, certificado por certificado, assinada pelo emissor.
            var fontes = new List<string>();
            // The loop stops before the last element. The root has no issuer in the path, so its
            // own revocation status is never checked.
            for (var i = 0; i < caminho.Count - 1; i++)
            {
                var c = caminho[i];
                var emissor = caminho[i + 1];
                var fonte = ChecarRevogacao(c, emissor);
                if (fonte == null)
                    return Falha("Não foi possível verificar a revogação (LCR/OCSP) de " + Dn(c) + ".");
                fontes.Add(fonte);
            }

            lock (Gate)
            {
                // Only a successful validation stores a chain. A failure leaves the previous entry
                // in place.
                _ultimaCadeia = caminho;
                _ultimoFp = Fp(cert);
            }
            return new ResultadoValidacao(true, null, caminho.Select(Dn).ToList(),
                Dn(caminho[^1]), fontes);
        }
        catch (Exception ex)
        {
            return Falha(ex.InnerException?.Message ?? ex.Message);
        }
    }

    // ------------------------------------------------------------------
    // Revogação
    // ------------------------------------------------------------------
    private static string? ChecarRevogacao(X509Certificate cert, X509Certificate emissor)
    {
        // A revoked answer from OCSP throws right away. The throw reaches the outer catch in
        // Validar and becomes the failure message.
        var ocsp = TentarOcsp(cert, emissor);
        if (ocsp == "revogado")
            throw new InvalidOperationException("O certificado está revogado (OCSP).");

        // The CRL is consulted even when OCSP answered good, so either channel can reject the
        // certificate.
        var lcr = TentarLcr(cert, emissor);
        if (lcr == "revogado")
            throw new InvalidOperationException("O certificado está revogado (LCR).");

        // Sem resposta de nenhum canal, retorna null e o chamador recusa.
        if (ocsp != null) return ocsp;
        return lcr;
    }

    private static string? TentarOcsp(X509Certificate cert, X509Certificate emissor)
    {
        foreach (var url in UrlsAia(cert, OidOcsp))
        {
            try
            {
                var gen = new OcspReqGenerator();
                // The same id is compared at the response loop, so only the entry for this serial
                // under this issuer counts.
                var id = new CertificateID(CertificateID.HashSha1, emissor, cert.SerialNumber);
                gen.AddRequest(id);
                var req = gen.Generate().GetEncoded();

                using var msg = new HttpRequestMessage(HttpMethod.Post, url);
                msg.Content = new ByteArrayContent(req);
                msg.Content.Headers.ContentType = new MediaTypeHeaderValue("application/ocsp-request");
                msg.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/ocsp-response"));

                using var resp = Http.Send(msg);
                resp.EnsureSuccessStatusCode();
                var bytes = resp.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                var ocspResp = new OcspResp(bytes);
                if (ocspResp.Status != OcspRespStatus.Successful) continue;

                if (ocspResp.GetResponseObject() is not BasicOcspResp basic) continue;
                var assinou = false;
                // The response must be signed directly by the issuer's key. A response signed by a
                // separate responder key fails here and moves on to the next URL.
                try { basic.Verify(emissor.GetPublicKey()); assinou = true; } catch { /* tenta a próxima */ }
                if (!assinou) continue;

                foreach (var single in basic.Responses)
                {
                    // Só vale a resposta deste certificado, ainda dentro da validade.
                    if (!id.Equals(single.GetCertID())) continue;
                    // A response without NextUpdate is never treated as expired, because
                    // Vencida(null) is false.
                    if (Vencida(single.NextUpdate)) continue;
                    var st = single.GetCertStatus();
                    if (st is RevokedStatus) return "revogado";
                    // A null status means good. Any other non-revoked status, such as unknown,
                    // yields nothing from this response.
                    if (st == null) return "OCSP " + url;
                }
            }
            catch { /* tenta a próxima */ }
        }
        return null;
    }

    private static string? TentarLcr(X509Certificate cert, X509Certificate emissor)
    {
        var parser = new X509CrlParser();
        foreach (var url in UrlsCrl(cert))
        {
            try
            {
                // The CRL may come from a disk cache up to 6 hours old.
                var crl = parser.ReadCrl(Baixar(url, TimeSpan.FromHours(6)));
                if (crl == null) continue;

                // LCR em cache já vencida: baixa uma nova, sem cache.
                if (Vencida(crl.NextUpdate))
                {
                    // TimeSpan.Zero skips the cache read, but the fresh copy still overwrites the
                    // cached file.
                    crl = parser.ReadCrl(Baixar(url, TimeSpan.Zero));
                }
                // A nova também vencida não prova nada: tenta a próxima URL.
                if (Vencida(crl.NextUpdate)) continue;

                // Verify throws when the CRL is not signed by the issuer. The catch then moves on
                // to the next URL.
                crl.Verify(emissor.GetPublicKey());
                if (crl.IsRevoked(cert)) return "revogado";
                return "LCR " + url;
            }
            catch { /* tenta a próxima */ }
        }
        return null;
    }

    // ------------------------------------------------------------------
    // Cadeia oficial
    // ------------------------------------------------------------------
    /// <summary>
    /// Percorre AIA caIssuers a partir do certificado de ponta até chegar a uma AC
    /// que o ZIP do ITI já reconhece (ou até a AC Raiz).
    /// </summary>
    private static List<X509Certificate> CompletarPorAia(
        X509Certificate end, List<X509Certificate> acs)
    {
        var extras = new List<X509Certificate>();
        var visitadas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var atual = end;
        // The walk is capped at 10 downloaded levels so that a chain of AIA links cannot grow
        // without bound.
        for (var prof = 0; prof < 10; prof++)
        {
            if (EhRaiz(atual)) break;

            // Se o emissor já está no repositório do ITI, não precisa baixar mais nada.
            if (acs.Concat(extras).Any(a => a.SubjectDN.Equivalent(atual.IssuerDN)))
                break;

            var encontrou = false;
            foreach (var url in UrlsAia(atual, OidCaIssuers))
            {
                // URLs are compared case-insensitively. A URL seen before is skipped, which breaks
                // cycles between certificates.
                if (!visitadas.Add(url)) continue; // evita loop
                try
                {
                    // When one URL yields several certificates, all of them are kept, and the walk
                    // continues from the last one parsed.
                    foreach (var c in ParseCerts(Baixar(url, TimeSpan.FromDays(1))))
                    {
                        extras.Add(c);
                        atual = c;
                        encontrou = true;
                    }
                }
                catch { /* tenta a próxima URL */ }
                if (encontrou) break;
            }
            if (!encontrou) break;
        }
        return extras;
    }

    private static List<X509Certificate> ObterAcs()
    {
        lock (Gate)
        {
            // The package is loaded at most once per process. After a failure, _acs stays null and
            // the next call tries again.
            if (_acs != null) return _acs;

            var pasta = Path.Combine(CacheDir(), "iti");
            Directory.CreateDirectory(pasta);
            var zip = Path.Combine(pasta, "ACcompactado.zip");

            // O ITI publica o SHA-512 do arquivo no mesmo servidor, lido por HTTPS; se
            // divergir, baixamos o zip de novo. Evita carregar âncoras alteradas em disco.
            var hashTxt = Baixar(AcHashHttps, TimeSpan.FromHours(12));
            var esperado = LerHash(Encoding.ASCII.GetString(hashTxt));
            // A zip already on disk is reused only if its SHA-512 matches the published value,
            // which is checked on every load.
            var atualizar = !File.Exists(zip)
                || !string.Equals(Sha512Hex(File.ReadAllBytes(zip)), esperado, StringComparison.OrdinalIgnoreCase);
            if (atualizar)
            {
                var zipRaw = Baixar(AcZipHttp, TimeSpan.Zero);
                if (!string.Equals(Sha512Hex(zipRaw), esperado, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("O pacote de ACs do ITI falhou na verificação SHA-512.");
                // The file is written only after the downloaded bytes have passed the hash check.
                File.WriteAllBytes(zip, zipRaw);
            }

            _acs = LerCertificadosDoZip(zip);
            return _acs;
        }
    }

    private static List<X509Certificate> LerCertificadosDoZip(string zipPath)
    {
        var certs = new List<X509Certificate>();
        using var arquivo = System.IO.Compression.ZipFile.OpenRead(zipPath);
        foreach (var entrada in arquivo.Entries)
        {
            // Directory entries and empty entries are skipped.
            if (entrada.Length == 0 || entrada.FullName.EndsWith('/')) continue;
            using var s = entrada.Open();
            using var ms = new MemoryStream();
            s.CopyTo(ms);
            certs.AddRange(ParseCerts(ms.ToArray()));
        }
        return certs;
    }

    private static List<X509Certificate> ParseCerts(byte[] raw)
    {
        var lista = new List<X509Certificate>();
        var parser = new X509CertificateParser();

        // DER / PEM / PKCS#7 pelo parser do BouncyCastle.
        try
        {
            using var ms = new MemoryStream(raw);
            X509Certificate? c;
            while ((c = parser.ReadCertificate(ms)) != null)
                lista.Add(c);
            // The .NET import is tried only when the BouncyCastle parser produced no certificate
            // at all.
            if (lista.Count > 0) return lista;
        }
        catch { /* tenta .NET abaixo */ }

        try
        {
            var cc = new X509Certificate2Collection();
            cc.Import(raw);
            foreach (var x509 in cc)
            {
                var c = parser.ReadCertificate(x509.RawData);
                if (c != null) lista.Add(c);
            }
        }
        catch { /* segue */ }

        return lista;
    }

    private static List<string> UrlsAia(X509Certificate cert, DerObjectIdentifier metodo)
    {
        var res = new List<string>();
        var obj = Ext(cert, X509Extensions.AuthorityInfoAccess);
        if (obj == null) return res;
        var aia = AuthorityInformationAccess.GetInstance(obj);
        foreach (var ad in aia.GetAccessDescriptions())
        {
            if (!metodo.Equals(ad.AccessMethod)) continue;
            var u = UriDe(ad.AccessLocation);
            if (u != null) res.Add(u);
        }
        return res;
    }

    private static List<string> UrlsCrl(X509Certificate cert)
    {
        var res = new List<string>();
        var obj = Ext(cert, X509Extensions.CrlDistributionPoints);
        if (obj == null) return res;
        var cdp = CrlDistPoint.GetInstance(obj);
        foreach (var dp in cdp.GetDistributionPoints())
        {
            // Only full names are used; relative distribution point names are skipped.
            if (dp.DistributionPointName?.Name is not GeneralNames gn) continue;
            foreach (var n in gn.GetNames())
            {
                var u = UriDe(n);
                if (u != null) res.Add(u);
            }
        }
        return res;
    }

    private static Asn1Object? Ext(X509Certificate cert, DerObjectIdentifier oid)
    {
        var raw = cert.GetExtensionValue(oid);
        if (raw == null) return null;
        return Asn1Object.FromByteArray(raw.GetOctets());
    }

    private static string? UriDe(GeneralName n)
    {
        if (n.TagNo != GeneralName.UniformResourceIdentifier) return null;
        var u = DerIA5String.GetInstance(n.Name).GetString();
        // Only http and https locations are returned; every other URI scheme is dropped.
        return u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
               u.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? u : null;
    }

    /// <summary>
    /// Download com cache em disco. O ITI expõe este pacote em HTTP claro;
    /// o conteúdo é verificado pelo SHA-512 publicado, que só vem por HTTPS.
    /// LCR e AIA seguem a mesma premissa — o canal não carrega confiança,
    /// só os bytes que serão verificados depois.
    /// </summary>
    private static byte[] Baixar(string url, TimeSpan cache)
    {
        var pasta = Path.Combine(CacheDir(), "http");
        Directory.CreateDirectory(pasta);
        // The cache file name is the lowercase SHA-256 hex of the URL, 64 characters, so each URL
        // gets exactly one file.
        var path = Path.Combine(pasta, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url))).ToLowerInvariant());
        // A zero cache window always downloads again.
        if (cache > TimeSpan.Zero && File.Exists(path) && File.GetLastWriteTimeUtc(path) > DateTime.UtcNow - cache)
            return File.ReadAllBytes(path);

        byte[] dados;
        try
        {
            dados = Http.GetByteArrayAsync(url).GetAwaiter().GetResult();
        }
        catch (Exception) when (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) && url != AcHashHttps)
        {
            // Algumas PKIs só publicam AIA/LCR em HTTP.
            dados = Http.GetByteArrayAsync("http://" + url[8..]).GetAwaiter().GetResult();
        }
        // Only successful downloads are cached. Failures propagate to the caller.
        File.WriteAllBytes(path, dados);
        return dados;
    }

    /// <summary>Próxima atualização (LCR ou OCSP) já passada, com 5 minutos de tolerância.</summary>
    private static bool Vencida(DateTime? proxima) =>
        proxima.HasValue && proxima.Value.ToUniversalTime() < DateTime.UtcNow.AddMinutes(-5);

    private static bool EmissorConhecido(X509Certificate2 cert)
    {
        List<X509Certificate>? acs;
        lock (Gate) acs = _acs;
        if (acs == null) return false;
        var bc = ToBc(cert);
        return acs.Any(a => a.SubjectDN.Equivalent(bc.IssuerDN));
    }

    private static HttpClient CriarHttp()
    {
        var h = new HttpClientHandler
        {
            AllowAutoRedirect = true,
            AutomaticDecompression = DecompressionMethods.All,
        };
        var c = new HttpClient(h) { Timeout = TimeSpan.FromSeconds(30) };
        c.DefaultRequestHeaders.UserAgent.ParseAdd("AssinadorJaltedor/3.1");
        return c;
    }

    private static string CacheDir() => Path.Combine(Installer.InstallDir, "pki-cache");

    private static bool EhRaiz(X509Certificate c) => c.IssuerDN.Equivalent(c.SubjectDN);
    private static X509Certificate ToBc(X509Certificate2 cert) =>
        new X509CertificateParser().ReadCertificate(cert.RawData);
    private static string Dn(X509Certificate c) => c.SubjectDN.ToString();
    private static string Fp(X509Certificate2 cert) =>
        Convert.ToHexString(SHA256.HashData(cert.RawData)).ToLowerInvariant();
    private static string Sha512Hex(byte[] data) =>
        Convert.ToHexString(SHA512.HashData(data)).ToLowerInvariant();
    /// <summary>Os arquivos do ITI trazem o hash seguido do nome do arquivo.</summary>
    private static string LerHash(string txt) =>
        txt.Split((char[]?)null!, StringSplitOptions.RemoveEmptyEntries)[0].Trim().ToLowerInvariant();

    private static ResultadoValidacao Falha(string erro) =>
        new(false, erro, Array.Empty<string>(), null, Array.Empty<string>());
}

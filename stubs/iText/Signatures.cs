// Substituto do iText 7 (iText.Signatures, iText.Commons.Bouncycastle.Cert,
// iText.Bouncycastle.X509): assinatura PAdES destacada em modo incremental. O PDF e
// montado pelo iTextSharp.LGPLv2.Core; o CMS (CAdES) pelo BouncyCastle.
using iText.Bouncycastle.X509;
using iText.Commons.Bouncycastle.Cert;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using System.util;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using CertificadoBc = Org.BouncyCastle.X509.X509Certificate;
using PdfDocument = iText.Kernel.Pdf.PdfDocument;
using PdfReader = iText.Kernel.Pdf.PdfReader;
using Rectangle = iText.Kernel.Geom.Rectangle;

namespace iText.Commons.Bouncycastle.Cert
{
    public interface IX509Certificate
    {
    }
}

namespace iText.Bouncycastle.X509
{
    public class X509CertificateBC : IX509Certificate
    {
        internal readonly CertificadoBc Certificado;

        public X509CertificateBC(CertificadoBc certificate) => Certificado = certificate;
    }
}

namespace iText.Signatures
{
    public interface ISignatureMechanismParams
    {
    }

    public interface IExternalSignature
    {
        string GetDigestAlgorithmName();
        string GetSignatureAlgorithmName();
        ISignatureMechanismParams GetSignatureMechanismParameters();
        byte[] Sign(byte[] message);
    }

    public class SignaturePolicyInfo
    {
        internal readonly string Oid, Algoritmo, Uri;
        internal readonly byte[] Hash;

        public SignaturePolicyInfo(string policyIdentifier, byte[] policyHash, string policyDigestAlgorithm, string policyUri)
        {
            Oid = policyIdentifier;
            Hash = policyHash;
            Algoritmo = policyDigestAlgorithm;
            Uri = policyUri;
        }
    }

    public class PdfSigner
    {
        public const int NOT_CERTIFIED = 0;

        public enum CryptoStandard { CMS, CADES }

        private readonly PdfStamper _stamper;
        private readonly PdfDocument _documento;
        private string _campo, _motivo, _local, _contato;
        private DateTime _data = DateTime.Now;
        private int _pagina = 1, _certificacao;
        private Rectangle _retangulo;

        /// <summary>
        /// Em modo incremental, um PDF cuja tabela de referencias cruzadas teve de ser
        /// reconstruida e recusado pelo iTextSharp ("Append mode requires a document without
        /// errors...").
        /// </summary>
        public PdfSigner(PdfReader reader, Stream outputStream, StampingProperties properties)
        {
            _stamper = PdfStamper.CreateSignature(reader.Leitor, outputStream, '\0', null, properties.Anexar);
            _documento = new PdfDocument(reader);
        }

        public PdfDocument GetDocument() => _documento;
        public void SetCertificationLevel(int certificationLevel) => _certificacao = certificationLevel;
        public void SetFieldName(string fieldName) => _campo = fieldName;
        public void SetSignDate(DateTime signDate) => _data = signDate;
        public void SetPageNumber(int pageNumber) => _pagina = pageNumber;
        public void SetPageRect(Rectangle pageRect) => _retangulo = pageRect;
        public void SetReason(string reason) => _motivo = reason;
        public void SetLocation(string location) => _local = location;
        public void SetContact(string contact) => _contato = contact;

        /// <summary>
        /// Assina os intervalos de bytes do PDF com um CMS SignedData destacado e o grava em
        /// /Contents, dentro do tamanho estimado. CRL, OCSP e carimbo de tempo nao sao usados.
        /// </summary>
        public void SignDetached(IExternalSignature externalSignature, IX509Certificate[] chain, object crlList,
            object ocspClient, object tsaClient, int estimatedSize, CryptoStandard sigtype, SignaturePolicyInfo signaturePolicy)
        {
            var cadeia = chain.Select(c => ((X509CertificateBC)c).Certificado).ToArray();
            var ap = _stamper.SignatureAppearance;
            ap.SetCrypto(null, cadeia, null, PdfSignatureAppearance.SelfSigned);
            ap.Acro6Layers = true;
            ap.CertificationLevel = _certificacao;
            ap.Reason = _motivo;
            ap.Location = _local;
            ap.Contact = _contato;
            ap.SignDate = _data;
            // The field name is applied only together with a rectangle, so without one
            // SetFieldName has no effect here, whereas iText 7 also uses it to name an invisible
            // signature field.
            if (_retangulo != null)
            {
                ap.SetVisibleSignature(new iTextSharp.text.Rectangle(_retangulo.GetLeft(), _retangulo.GetBottom(),
                    _retangulo.GetRight(), _retangulo.GetTop()), _pagina, _campo);
            }

            var dic = new PdfSignature(PdfName.AdobePpklite,
                new PdfName(sigtype == CryptoStandard.CADES ? "ETSI.CAdES.detached" : "adbe.pkcs7.detached"))
            {
                Reason = _motivo,
                Location = _local,
                Contact = _contato,
                Date = new PdfDate(_data),
            };
            ap.CryptoDictionary = dic;
            var reservas = new NullValueDictionary<PdfName, int>();
            // A zero estimatedSize is not replaced by a default here: it reserves only the two hex
            // delimiters, and the size check below then throws, unlike iText 7, which computes its
            // own estimate when given 0.
            reservas[PdfName.Contents] = estimatedSize * 2 + 2;
            ap.PreClose(reservas);

            using var intervalos = new MemoryStream();
            // Leitura em blocos pequenos: com o buffer grande do CopyTo, o FRangeStream do
            // iTextSharp devolve mais bytes do que o pedido.
            var faixa = ap.RangeStream;
            var buffer = new byte[8192];
            int lidos;
            while ((lidos = faixa.Read(buffer, 0, buffer.Length)) > 0)
                intervalos.Write(buffer, 0, lidos);
            // The signed attributes are built the same way for CMS and CADES, and sigtype only
            // chooses the SubFilter name, whereas iText 7 adds signing-certificate-v2 only for
            // CADES.
            var cms = Cms(intervalos.ToArray(), externalSignature, cadeia, signaturePolicy);
            if (cms.Length > estimatedSize)
                throw new IOException("Not enough space");

            var conteudo = new byte[estimatedSize];
            Array.Copy(cms, conteudo, cms.Length);
            var atualizacao = new PdfDictionary();
            atualizacao.Put(PdfName.Contents, new PdfString(conteudo).SetHexWriting(true));
            ap.Close(atualizacao);
        }

        /// <summary>
        /// SignedData com os atributos assinados content-type, message-digest,
        /// signing-certificate-v2 e signature-policy-identifier.
        /// </summary>
        private static byte[] Cms(byte[] dados, IExternalSignature externa, CertificadoBc[] cadeia, SignaturePolicyInfo politica)
        {
            var signatario = cadeia[0];
            var algResumo = new AlgorithmIdentifier(DigestUtilities.GetObjectIdentifier(externa.GetDigestAlgorithmName()), DerNull.Instance);
            var resumo = DigestUtilities.CalculateDigest(externa.GetDigestAlgorithmName(), dados);
            var emissorSerie = new IssuerSerial(new GeneralNames(new GeneralName(signatario.IssuerDN)), new DerInteger(signatario.SerialNumber));

            var atributos = new Asn1EncodableVector
            {
                new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.ContentType, new DerSet(CmsObjectIdentifiers.Data)),
                new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(resumo))),
                new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAASigningCertificateV2, new DerSet(new SigningCertificateV2(
                    new EssCertIDv2(DigestUtilities.CalculateDigest("SHA-256", signatario.GetEncoded()), emissorSerie)))),
            };
            if (politica != null)
            {
                var algPolitica = new AlgorithmIdentifier(DigestUtilities.GetObjectIdentifier(politica.Algoritmo), DerNull.Instance);
                atributos.Add(new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAAEtsSigPolicyID, new DerSet(
                    new SignaturePolicyIdentifier(new SignaturePolicyId(new DerObjectIdentifier(politica.Oid),
                        new OtherHashAlgAndValue(algPolitica, new DerOctetString(politica.Hash)),
                        new SigPolicyQualifierInfo(PkcsObjectIdentifiers.IdSpqEtsUri, new DerIA5String(politica.Uri)))))));
            }
            var assinados = new DerSet(atributos);
            var valor = externa.Sign(assinados.GetEncoded(Asn1Encodable.Der));

            // So RSA (PKCS#1 v1.5), o unico algoritmo que PdfSign.cs entrega.
            var signerInfo = new SignerInfo(
                new SignerIdentifier(new IssuerAndSerialNumber(signatario.IssuerDN, signatario.SerialNumber)),
                algResumo, assinados, new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance),
                new DerOctetString(valor), null);
            var certificados = new Asn1EncodableVector();
            foreach (var c in cadeia)
                certificados.Add(c.CertificateStructure);
            var signedData = new SignedData(new DerSet(algResumo), new ContentInfo(CmsObjectIdentifiers.Data, null),
                new DerSet(certificados), null, new DerSet(signerInfo));
            return new ContentInfo(CmsObjectIdentifiers.SignedData, signedData).GetEncoded(Asn1Encodable.Der);
        }
    }
}

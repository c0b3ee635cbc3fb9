using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Assinador
{
    /// <summary>
    /// Assinatura digital com os certificados do repositorio CurrentUser\My, numerados como
    /// Certificado.Listar os numera.
    /// </summary>
    public class AlbetorAD
    {
        public string XMLStringAssinado;
        public string mensagemResultado;

        public X509Certificate2 Certificado(int id)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            try
            {
                return store.Certificates[id];
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Assina (XMLDSig envelopado, RSA-SHA1, C14N) cada elemento com atributo Id, como
        /// infNFe, infCte, infMDFe, infEvento e infInut. A assinatura entra como ultimo filho
        /// do pai do elemento assinado, como pedem os leiautes da NF-e, do CT-e e do MDF-e.
        /// </summary>
        public void Assinar(XmlDocument xml, int idCertificado)
        {
            X509Certificate2 certificado = Certificado(idCertificado);
            XmlNodeList elementos = xml.SelectNodes("//*[@Id]");
            foreach (XmlElement elemento in elementos)
            {
                SignedXml assinatura = new SignedXml(xml);
                assinatura.SigningKey = certificado.GetRSAPrivateKey();
                assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

                Reference referencia = new Reference("#" + elemento.GetAttribute("Id"));
                referencia.DigestMethod = SignedXml.XmlDsigSHA1Url;
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinatura.AddReference(referencia);

                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                assinatura.KeyInfo = keyInfo;

                assinatura.ComputeSignature();
                elemento.ParentNode.AppendChild(xml.ImportNode(assinatura.GetXml(), true));
            }
            XMLStringAssinado = xml.OuterXml;
            mensagemResultado = elementos.Count + " elemento(s) assinado(s) com sucesso!";
        }

        /// <summary>Assinatura RSA-SHA1 do texto, em Base64 (parametro sign do QR Code).</summary>
        public string AssinarString(string texto, int idCertificado)
        {
            using (RSA rsa = Certificado(idCertificado).GetRSAPrivateKey())
            {
                byte[] assinatura = rsa.SignData(Encoding.UTF8.GetBytes(texto), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                return Convert.ToBase64String(assinatura);
            }
        }
    }
}

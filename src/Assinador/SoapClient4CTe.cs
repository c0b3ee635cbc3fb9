/*
 * Sends version 4.00 CT-e documents to the web service whose address is urlWsdl. The constructor
 * parses dados.xml into xdados and sets TLS 1.2. Each override then creates a generated SOAP
 * proxy, attaches the certificate AlbetorAD.Certificado returns for idCertificado, sends xdados
 * and returns the reply's OuterXml. Operations not overridden here, such as inutilizar, return "".
 */
using System.Net;
using System.IO.Compression;
using System.Xml;
using System.Web.Services;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using Albetor.Cte4.Consulta;
using Albetor.Cte4.CteRecepcaoEvento;
using Albetor.Cte4.Recepcao;
using Albetor.Cte4.StatusServico;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Assinador
{
    public class SoapClient4CTe : AbstracSoapClient
    {
        public SoapClient4CTe(DadosXml dados)
        {
            lerDados(dados);
            // This property is process-wide, so every later HTTPS connection in the program uses
            // only TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public override string transmitir()
        {
            CTeRecepcaoSincV4 cte = new CTeRecepcaoSincV4(dadosXml.urlWsdl);

            AlbetorAD ad = new AlbetorAD();
            X509Certificate2 cert = ad.Certificado(dadosXml.idCertificado);
            cte.ClientCertificates.Add(cert);
            // Transmission sends the document as gzip-compressed text from AlbetorUtil rather than
            // as an XML node.
            return cte.cteRecepcao(AlbetorUtil.CompactarGzip(xdados.OuterXml)).OuterXml;
        }

        public override string consultarSituacao()
        {
            CTeConsultaV4 consulta = new CTeConsultaV4(dadosXml.urlWsdl);
            AlbetorAD ad = new AlbetorAD();
            X509Certificate2 cert = ad.Certificado(dadosXml.idCertificado);
            consulta.ClientCertificates.Add(cert);
            // Clone hands the proxy a deep copy of the parsed document, which keeps xdados itself
            // out of the call.
            return consulta.cteConsultaCT(xdados.Clone()).OuterXml;
        }

        public override string registrarEvento()
        {
            CTeRecepcaoEventoV4 recepcaoEvento = new CTeRecepcaoEventoV4(dadosXml.urlWsdl);
            AlbetorAD ad = new AlbetorAD();
            X509Certificate2 cert = ad.Certificado(dadosXml.idCertificado);
            recepcaoEvento.ClientCertificates.Add(cert);
            return recepcaoEvento.cteRecepcaoEvento(xdados.Clone()).OuterXml;
        }

        public override string consultarStatusServico()
        {
            CTeStatusServicoV4 soap = new CTeStatusServicoV4(dadosXml.urlWsdl);
            AlbetorAD ad = new AlbetorAD();
            X509Certificate2 cert = ad.Certificado(dadosXml.idCertificado);
            soap.ClientCertificates.Add(cert);
            return soap.cteStatusServicoCT(xdados.Clone()).OuterXml;
        }
    }
}

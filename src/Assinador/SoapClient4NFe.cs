/*
 * Wraps the NF-e version 4 SOAP services behind AbstracSoapClient: the constructor loads the
 * request data and a client certificate, and each override builds one generated service proxy on
 * dadosXml.urlWsdl, attaches that certificate, sends part of xdados and returns the response
 * node's OuterXml. A new proxy is built per call, so only the certificate is shared between
 * operations.
 */
using System;
using System.Xml;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Albetor.Autoriza4;
using Albetor.Status;
using Albetor.Consulta4;
using Albetor.Inutilizacao4;
using Albetor.RecepcaoEvento4;
using Albetor.RetAutoriza4;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Assinador
{
    public class SoapClient4NFe : AbstracSoapClient
    {
        protected X509Certificate2 certificate;

        /// <summary>
        /// Builds the client from the request data. The parse and the two number conversions keep
        /// no result, but malformed XML or an unconvertible value throws here, before any
        /// certificate lookup or network setup.
        /// </summary>
        public static AbstracSoapClient CreateInstance(DadosXml dados)
        {
            XmlDocument documento = new XmlDocument() { PreserveWhitespace = false };
            documento.LoadXml(dados.xml);

            int tipoEmissao = Convert.ToInt32(dados.tipoEmissao);
            int codigoFiscal = Convert.ToInt32(dados.codigoFiscal);

            return new SoapClient4NFe(dados);
        }

        public SoapClient4NFe(DadosXml dados)
            : base()
        {
            // Must run first: the certificate lookup below reads dadosXml.idCertificado, which
            // this call fills.
            this.lerDados(dados);
            AlbetorAD ad = new AlbetorAD();
            this.certificate = ad.Certificado(dadosXml.idCertificado);
            // ServicePointManager is process-wide, so this forces TLS 1.2 for every later
            // connection in the process, not just this client's.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public override string transmitir()
        {
            NFeAutorizacao4 autorizacao = new NFeAutorizacao4(dadosXml.urlWsdl);
            autorizacao.ClientCertificates.Add(certificate);

            // Sends only the first enviNFe element; if there is none, Item(0) gives null and the
            // call receives null.
            return autorizacao.nfeAutorizacaoLote(xdados.GetElementsByTagName("enviNFe").Item(0)).OuterXml;
        }

        public override string consultar()
        {
            NFeRetAutorizacao4 autorizacao = new NFeRetAutorizacao4(dadosXml.urlWsdl);
            autorizacao.ClientCertificates.Add(certificate);

            return autorizacao.nfeRetAutorizacaoLote(xdados.GetElementsByTagName("consReciNFe").Item(0)).OuterXml;
        }

        public override string inutilizar()
        {
            NFeInutilizacao4 inutilizacao = new NFeInutilizacao4(dadosXml.urlWsdl);
            inutilizacao.ClientCertificates.Add(this.certificate);
          
            // Sends a clone of the whole xdados, not a named element, unlike transmitir and
            // consultar.
            var inutNFe = xdados.Clone();
            return inutilizacao.nfeInutilizacaoNF(inutNFe).OuterXml;
        }

        public override string registrarEvento()
        {
            NFeRecepcaoEvento4 recepcaoEvento = new NFeRecepcaoEvento4(dadosXml.urlWsdl);
            recepcaoEvento.ClientCertificates.Add(certificate);

            var envEvento = xdados.Clone();
            return recepcaoEvento.nfeRecepcaoEvento(envEvento).OuterXml;
        }

        public override string consultarSituacao()
        {
            NFeConsultaProtocolo4 consultaProtocolo = new NFeConsultaProtocolo4(dadosXml.urlWsdl);
            consultaProtocolo.ClientCertificates.Add(certificate);

            var consSitNFe = xdados.Clone();
            return consultaProtocolo.nfeConsultaNF(consSitNFe).OuterXml;
        }

        public override string consultarStatusServico()
        {
            NFeStatusServico4 statusServico = new NFeStatusServico4(dadosXml.urlWsdl);
            statusServico.ClientCertificates.Add(certificate);

            var statServ = xdados.GetElementsByTagName("consStatServ").Item(0);
            return statusServico.nfeStatusServicoNF(statServ).OuterXml;
        }


    }
}

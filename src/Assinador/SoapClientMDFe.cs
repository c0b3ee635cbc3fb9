/*
 * Calls the MDF-e SOAP services with the same per-call steps as the CT-e client: new proxy on
 * dadosXml.urlWsdl, client certificate from dadosXml.idCertificado, a server-certificate check, a
 * header filled from dadosXml, then the reply's OuterXml. What gets sent differs by method.
 * transmitir and consultar send one named element found in xdados, consultarSituacao sends xdados
 * as is, and the others send a deep copy. Unlike the CT-e client, nothing here sets the TLS
 * protocol.
 */
using Albetor.SoapClient.MDFe.ConsNaoEnc;
using Albetor.SoapClient.MDFe.Consulta;
using Albetor.SoapClient.MDFe.Recepcao;
using Albetor.SoapClient.MDFe.RecepcaoEvento;
using Albetor.SoapClient.MDFe.RetRecepacao;
using Albetor.SoapClient.MDFe.StatusServico;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ServicePointManager = System.Net.ServicePointManager;

namespace Assinador{
   public class SoapClientMDFe : AbstracSoapClient{
      /// <summary>
      /// SecurityProtocol is left untouched, so TLS uses whatever the process already has, for
      /// example Tls12 if a SoapClientCTe was constructed earlier.
      /// </summary>
      public SoapClientMDFe(DadosXml dados){
         lerDados(dados);
      }

      /// <summary>
      /// Sends only the first enviMDFe element in document order, not the whole xdados.
      /// </summary>
      public override string transmitir(){
         MDFeRecepcao recepcao = new MDFeRecepcao(dadosXml.urlWsdl);
         AlbetorAD albetorAD = new AlbetorAD();
         X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
         recepcao.ClientCertificates.Add(certificado);

         // Same process-wide check as the other clients: a server certificate is accepted only
         // with no SslPolicyErrors.
         ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
            return erros == SslPolicyErrors.None;
         };

         // The namespace-qualified header type must match this proxy's mdfeCabecMsgValue property.
         Albetor.SoapClient.MDFe.Recepcao.mdfeCabecMsg cabecalho = new Albetor.SoapClient.MDFe.Recepcao.mdfeCabecMsg();
         cabecalho.cUF = dadosXml.uf;
         cabecalho.versaoDados = dadosXml.versaoXml;
         recepcao.mdfeCabecMsgValue = cabecalho;
         // If xdados has no enviMDFe element, Item(0) returns null and that null is what
         // mdfeRecepcaoLote receives.
         XmlNode result = recepcao.mdfeRecepcaoLote(xdados.GetElementsByTagName("enviMDFe").Item(0));
         return result.OuterXml;
      }

      /// <summary>
      /// Sends the first consReciMDFe element to mdfeRetRecepcao. When that tag is absent, null is
      /// passed, as in transmitir.
      /// </summary>
      public override string consultar(){
         MDFeRetRecepcao recepcao = new MDFeRetRecepcao(dadosXml.urlWsdl);
         AlbetorAD albetorAD = new AlbetorAD();
         X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
         recepcao.ClientCertificates.Add(certificado);

         ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
            return erros == SslPolicyErrors.None;
         };

         Albetor.SoapClient.MDFe.RetRecepacao.mdfeCabecMsg cabecalho = new Albetor.SoapClient.MDFe.RetRecepacao.mdfeCabecMsg();
         cabecalho.cUF = dadosXml.uf;
         cabecalho.versaoDados = dadosXml.versaoXml;
         recepcao.mdfeCabecMsgValue = cabecalho;
         XmlNode result = recepcao.mdfeRetRecepcao(xdados.GetElementsByTagName("consReciMDFe").Item(0));
         return result.OuterXml;
      }

      public override string consultarSituacao(){
         MDFeConsulta recepcao = new MDFeConsulta(dadosXml.urlWsdl);
         AlbetorAD albetorAD = new AlbetorAD();
         X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
         recepcao.ClientCertificates.Add(certificado);

         ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
            return erros == SslPolicyErrors.None;
         };

         Albetor.SoapClient.MDFe.Consulta.mdfeCabecMsg cabecalho = new Albetor.SoapClient.MDFe.Consulta.mdfeCabecMsg();
         cabecalho.cUF = dadosXml.uf;
         cabecalho.versaoDados = dadosXml.versaoXml;
         recepcao.mdfeCabecMsgValue = cabecalho;
         // xdados is passed directly rather than as a Clone(), so the proxy gets the original
         // node, just as the element lookups in transmitir and consultar hand over nodes that
         // still belong to xdados.
         XmlNode result = recepcao.mdfeConsultaMDF(xdados);
         return result.OuterXml;
      }

      /// <summary>
      /// Sends a deep copy of the whole xdados to mdfeRecepcaoEvento.
      /// </summary>
      public override string registrarEvento(){
         MDFeRecepcaoEvento recepcao = new MDFeRecepcaoEvento(dadosXml.urlWsdl);
         AlbetorAD albetorAD = new AlbetorAD();
         X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
         recepcao.ClientCertificates.Add(certificado);

         ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
            return erros == SslPolicyErrors.None;
         };

         Albetor.SoapClient.MDFe.RecepcaoEvento.mdfeCabecMsg cabecalho = new Albetor.SoapClient.MDFe.RecepcaoEvento.mdfeCabecMsg();
         cabecalho.cUF = dadosXml.uf;
         cabecalho.versaoDados = dadosXml.versaoXml;
         recepcao.mdfeCabecMsgValue = cabecalho;
         XmlNode result = recepcao.mdfeRecepcaoEvento(xdados.Clone());
         return result.OuterXml;
      }

      /// <summary>
      /// Declared without override, unlike the other operations, so callers need a SoapClientMDFe
      /// reference. It sends a deep copy of xdados to mdfeConsNaoEnc.
      /// </summary>
      public string consultarNaoEncerrados(){
         MDFeConsNaoEnc recepcao = new MDFeConsNaoEnc(dadosXml.urlWsdl);
         AlbetorAD albetorAD = new AlbetorAD();
         X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
         recepcao.ClientCertificates.Add(certificado);

         ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
            return erros == SslPolicyErrors.None;
         };

         Albetor.SoapClient.MDFe.ConsNaoEnc.mdfeCabecMsg cabecalho = new Albetor.SoapClient.MDFe.ConsNaoEnc.mdfeCabecMsg();
         cabecalho.cUF = dadosXml.uf;
         cabecalho.versaoDados = dadosXml.versaoXml;
         recepcao.mdfeCabecMsgValue = cabecalho;
         XmlNode result = recepcao.mdfeConsNaoEnc(xdados.Clone());
         return result.OuterXml;
      }

      /// <summary>
      /// Sends a copy of the whole xdados, while the NF-e status call sends only its consStatServ
      /// element.
      /// </summary>
      public override string consultarStatusServico(){
         MDFeStatusServico recepcao = new MDFeStatusServico(dadosXml.urlWsdl);
         AlbetorAD albetorAD = new AlbetorAD();
         X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
         recepcao.ClientCertificates.Add(certificado);

         ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
            return erros == SslPolicyErrors.None;
         };

         Albetor.SoapClient.MDFe.StatusServico.mdfeCabecMsg cabecalho = new Albetor.SoapClient.MDFe.StatusServico.mdfeCabecMsg();
         cabecalho.cUF = dadosXml.uf;
         cabecalho.versaoDados = dadosXml.versaoXml;
         recepcao.mdfeCabecMsgValue = cabecalho;
         XmlNode result = recepcao.mdfeStatusServicoMDF(xdados.Clone());
         // A null reply would make OuterXml throw a NullReferenceException.
         return result.OuterXml;
      }
   }
}

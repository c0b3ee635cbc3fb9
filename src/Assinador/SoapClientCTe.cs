/*
 * Calls the CT-e SOAP services through generated proxy classes, one method per proxy, and returns
 * each reply as an XML string. Every method runs the same steps. It builds the proxy on
 * dadosXml.urlWsdl and attaches the certificate looked up by dadosXml.idCertificado. It registers
 * a server-certificate check, fills that proxy's own header from dadosXml.uf and
 * dadosXml.versaoXml, sends a deep copy of xdados and returns the reply's OuterXml. dadosXml and
 * xdados are inherited, and the constructor runs lerDados(dados) before anything else.
 */
using Albetor.Cte.CteRecepcaoEvento;
using Albetor.Cte.Consulta;
using Albetor.Cte.Inutilizacao;
using Albetor.Cte.Recepcao;
using Albetor.Cte.RetRecepcao;
using Albetor.Cte.StatusServico;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ServicePointManager = System.Net.ServicePointManager;

namespace Assinador{
   /// <summary>
   /// A new proxy and certificate are obtained on every call. The only state that carries over
   /// between operations is the inherited data and the static ServicePointManager settings.
   /// </summary>
   public class SoapClientCTe : AbstracSoapClient{

      public SoapClientCTe(DadosXml dados){
         lerDados(dados);
         // SecurityProtocol is static, so setting Tls12 here applies to every later
         // ServicePointManager-based connection in the process, including those of the other
         // clients, and replaces any value set earlier.
         ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
      }

      /// <summary>
      /// Sends the copied xdados to cteRecepcaoLote and returns the service's reply as text.
      /// </summary>
      public override string transmitir(){
         CteRecepcao recepcao = new CteRecepcao(dadosXml.urlWsdl);
         AlbetorAD albetorAD = new AlbetorAD();
         X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
         // Putting the certificate in ClientCertificates makes the proxy offer it to the server
         // during the TLS handshake.
         recepcao.ClientCertificates.Add(certificado);

         // The server's certificate is accepted only when SslPolicyErrors is None. Because the
         // callback sits on the static ServicePointManager, it also judges connections made by
         // other code in the process.
         ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
            return erros == SslPolicyErrors.None;
         };

         // Each proxy namespace defines its own header class, so the fully qualified type has to
         // match the proxy it is assigned to.
         Albetor.Cte.Recepcao.CTeCabecMsg cabecalho = new Albetor.Cte.Recepcao.CTeCabecMsg();
         cabecalho.cUF = dadosXml.uf;
         cabecalho.versaoDados = dadosXml.versaoXml;
         recepcao.cteCabecMsg = cabecalho;
         // Clone() makes a deep copy, so the proxy receives a separate node and xdados itself is
         // never handed over.
         XmlNode result = recepcao.cteRecepcaoLote(xdados.Clone());
         // A null reply would make OuterXml throw a NullReferenceException.
         return result.OuterXml;
      }

      /// <summary>
      /// Same steps against cteRetRecepcao.
      /// </summary>
      public override string consultar(){
         CteRetRecepcao recepcao = new CteRetRecepcao(dadosXml.urlWsdl);
         AlbetorAD albetorAD = new AlbetorAD();
         X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
         recepcao.ClientCertificates.Add(certificado);

         ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
            return erros == SslPolicyErrors.None;
         };

         Albetor.Cte.RetRecepcao.CTeCabecMsg cabecalho = new Albetor.Cte.RetRecepcao.CTeCabecMsg();
         cabecalho.cUF = dadosXml.uf;
         cabecalho.versaoDados = dadosXml.versaoXml;
         recepcao.cteCabecMsg = cabecalho;
         XmlNode result = recepcao.cteRetRecepcao(xdados.Clone());
         return result.OuterXml;
      }

      /// <summary>
      /// Same steps against cteConsultaCT.
      /// </summary>
      public override string consultarSituacao(){
         CteConsulta recepcao = new CteConsulta(dadosXml.urlWsdl);
         AlbetorAD albetorAD = new AlbetorAD();
         X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
         recepcao.ClientCertificates.Add(certificado);

         ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
            return erros == SslPolicyErrors.None;
         };

         Albetor.Cte.Consulta.CTeCabecMsg cabecalho = new Albetor.Cte.Consulta.CTeCabecMsg();
         cabecalho.cUF = dadosXml.uf;
         cabecalho.versaoDados = dadosXml.versaoXml;
         recepcao.cteCabecMsg = cabecalho;
         XmlNode result = recepcao.cteConsultaCT(xdados.Clone());
         return result.OuterXml;
      }

      public override string registrarEvento(){
         CteRecepcaoEvento recepcao = new CteRecepcaoEvento(dadosXml.urlWsdl);
         AlbetorAD albetorAD = new AlbetorAD();
         X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
         recepcao.ClientCertificates.Add(certificado);

         ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
            return erros == SslPolicyErrors.None;
         };

         // This proxy's header class is named cteCabecMsg and is set through cteCabecMsgValue,
         // unlike the CTeCabecMsg and cteCabecMsg pair used by the other CT-e proxies.
         Albetor.Cte.CteRecepcaoEvento.cteCabecMsg cabecalho = new Albetor.Cte.CteRecepcaoEvento.cteCabecMsg();
         cabecalho.cUF = dadosXml.uf;
         cabecalho.versaoDados = dadosXml.versaoXml;
         recepcao.cteCabecMsgValue = cabecalho;
         XmlNode result = recepcao.cteRecepcaoEvento(xdados.Clone());
         return result.OuterXml;
      }

      public override string inutilizar(){
         CteInutilizacao recepcao = new CteInutilizacao(dadosXml.urlWsdl);
         AlbetorAD albetorAD = new AlbetorAD();
         X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
         recepcao.ClientCertificates.Add(certificado);

         ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
            return erros == SslPolicyErrors.None;
         };

         Albetor.Cte.Inutilizacao.CTeCabecMsg cabecalho = new Albetor.Cte.Inutilizacao.CTeCabecMsg();
         cabecalho.cUF = dadosXml.uf;
         cabecalho.versaoDados = dadosXml.versaoXml;
         recepcao.cteCabecMsg = cabecalho;
         XmlNode result = recepcao.cteInutilizacaoCT(xdados.Clone());
         return result.OuterXml;
      }

      /// <summary>
      /// Same steps against cteStatusServicoCT, again sending a copy of the whole xdados.
      /// </summary>
      public override string consultarStatusServico(){
         CteStatusServico recepcao = new CteStatusServico(dadosXml.urlWsdl);
         AlbetorAD albetorAD = new AlbetorAD();
         X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
         recepcao.ClientCertificates.Add(certificado);

         ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
            return erros == SslPolicyErrors.None;
         };

         Albetor.Cte.StatusServico.CTeCabecMsg cabecalho = new Albetor.Cte.StatusServico.CTeCabecMsg();
         cabecalho.cUF = dadosXml.uf;
         cabecalho.versaoDados = dadosXml.versaoXml;
         recepcao.cteCabecMsg = cabecalho;
         XmlNode result = recepcao.cteStatusServicoCT(xdados.Clone());
         return result.OuterXml;
      }
   }
}

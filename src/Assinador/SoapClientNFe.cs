/*
 * Calls the NF-e SOAP services, plus two extra operations that register and cancel an exit, each
 * through its own generated proxy. Each method builds the proxy on dadosXml.urlWsdl and attaches
 * the certificate looked up by dadosXml.idCertificado. It then registers the process-wide
 * server-certificate check, fills that proxy's nfeCabecMsg from dadosXml.uf and
 * dadosXml.versaoXml, sends part or all of xdados and returns the reply's OuterXml. transmitir,
 * consultar and consultarStatusServico send the first element with a given tag, and the rest send
 * a deep copy of xdados. Nothing here sets the TLS protocol.
 */
using Albetor.Autoriza;
using Albetor.Consulta;
using Albetor.Inutilizacao;
using Albetor.RecepcaoEvento;
using Albetor.RetAutoriza;
using Albetor.Status;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ServicePointManager = System.Net.ServicePointManager;

namespace Assinador{
    /// <summary>
    /// No connection or proxy is kept between calls. Each operation only reads the inherited
    /// dadosXml and xdados, so the same instance can run several operations in sequence.
    /// </summary>
    public class SoapClientNFe : AbstracSoapClient{
        /// <summary>
        /// Only lerDados(dados) runs here. The TLS version comes from whatever the process has
        /// already set on ServicePointManager.
        /// </summary>
        public SoapClientNFe(DadosXml dados){
            lerDados(dados);
        }

        public override string transmitir(){
            NfeAutorizacao recepcao = new NfeAutorizacao(dadosXml.urlWsdl);
            AlbetorAD albetorAD = new AlbetorAD();
            X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
            // The certificate is offered to the server through the proxy's ClientCertificates
            // during the TLS handshake.
            recepcao.ClientCertificates.Add(certificado);

            // The server's certificate is accepted only when SslPolicyErrors is None. The callback
            // is on the static ServicePointManager, so it covers other connections in the process
            // too.
            ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
                return erros == SslPolicyErrors.None;
            };

            // Each proxy namespace has its own nfeCabecMsg class, so the qualified type has to
            // match the proxy.
            Albetor.Autoriza.nfeCabecMsg cabecalho = new Albetor.Autoriza.nfeCabecMsg();
            cabecalho.cUF = dadosXml.uf;
            cabecalho.versaoDados = dadosXml.versaoXml;
            recepcao.nfeCabecMsgValue = cabecalho;
            // Sends the first enviNFe element in document order. Without one, Item(0) returns null
            // and null is passed on.
            XmlNode result = recepcao.nfeAutorizacaoLote(xdados.GetElementsByTagName("enviNFe").Item(0));
            return result.OuterXml;
        }

        public override string consultar(){
            NfeRetAutorizacao recepcao = new NfeRetAutorizacao(dadosXml.urlWsdl);
            AlbetorAD albetorAD = new AlbetorAD();
            X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
            recepcao.ClientCertificates.Add(certificado);

            ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
                return erros == SslPolicyErrors.None;
            };

            Albetor.RetAutoriza.nfeCabecMsg cabecalho = new Albetor.RetAutoriza.nfeCabecMsg();
            cabecalho.cUF = dadosXml.uf;
            cabecalho.versaoDados = dadosXml.versaoXml;
            recepcao.nfeCabecMsgValue = cabecalho;
            // Sends the first consReciNFe element to nfeRetAutorizacaoLote, with the same null
            // outcome if the tag is absent.
            XmlNode result = recepcao.nfeRetAutorizacaoLote(xdados.GetElementsByTagName("consReciNFe").Item(0));
            return result.OuterXml;
        }

        public override string inutilizar(){
            NfeInutilizacao2 recepcao = new NfeInutilizacao2(dadosXml.urlWsdl);
            AlbetorAD albetorAD = new AlbetorAD();
            X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
            recepcao.ClientCertificates.Add(certificado);

            ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
                return erros == SslPolicyErrors.None;
            };

            Albetor.Inutilizacao.nfeCabecMsg cabecalho = new Albetor.Inutilizacao.nfeCabecMsg();
            cabecalho.cUF = dadosXml.uf;
            cabecalho.versaoDados = dadosXml.versaoXml;
            recepcao.nfeCabecMsgValue = cabecalho;
            // Sends a deep copy of xdados, so the original document is not the node handed to
            // nfeInutilizacaoNF2.
            XmlNode result = recepcao.nfeInutilizacaoNF2(xdados.Clone());
            return result.OuterXml;
        }

        public override string registrarEvento(){
            RecepcaoEvento recepcao = new RecepcaoEvento(dadosXml.urlWsdl);
            AlbetorAD albetorAD = new AlbetorAD();
            X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
            recepcao.ClientCertificates.Add(certificado);

            ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
                return erros == SslPolicyErrors.None;
            };

            Albetor.RecepcaoEvento.nfeCabecMsg cabecalho = new Albetor.RecepcaoEvento.nfeCabecMsg();
            cabecalho.versaoDados = dadosXml.versaoXml;
            cabecalho.cUF = dadosXml.uf;
            recepcao.nfeCabecMsgValue = cabecalho;
            // Sends a deep copy of the whole xdados to nfeRecepcaoEvento.
            XmlNode result = recepcao.nfeRecepcaoEvento(xdados.Clone());
            return result.OuterXml;
        }

        public override string consultarSituacao(){
            NfeConsulta2 recepcao = new NfeConsulta2(dadosXml.urlWsdl);
            AlbetorAD albetorAD = new AlbetorAD();
            X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
            recepcao.ClientCertificates.Add(certificado);

            ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
                return erros == SslPolicyErrors.None;
            };

            Albetor.Consulta.nfeCabecMsg cabecalho = new Albetor.Consulta.nfeCabecMsg();
            cabecalho.cUF = dadosXml.uf;
            cabecalho.versaoDados = dadosXml.versaoXml;
            recepcao.nfeCabecMsgValue = cabecalho;
            // Sends a deep copy of xdados to nfeConsultaNF2.
            XmlNode result = recepcao.nfeConsultaNF2(xdados.Clone());
            return result.OuterXml;
        }

        public override string consultarStatusServico(){
            NfeStatusServico2 recepcao = new NfeStatusServico2(dadosXml.urlWsdl);
            AlbetorAD albetorAD = new AlbetorAD();
            X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
            recepcao.ClientCertificates.Add(certificado);

            ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
                return erros == SslPolicyErrors.None;
            };

            Albetor.Status.nfeCabecMsg cabecalho = new Albetor.Status.nfeCabecMsg();
            cabecalho.cUF = dadosXml.uf;
            cabecalho.versaoDados = dadosXml.versaoXml;
            recepcao.nfeCabecMsgValue = cabecalho;
            // Only the first consStatServ element is sent, unlike the MDF-e status call, which
            // sends all of xdados. A missing tag yields null.
            XmlNode result = recepcao.nfeStatusServicoNF2(xdados.GetElementsByTagName("consStatServ").Item(0));
            return result.OuterXml;
        }

        /// <summary>
        /// Declared without override, so it is called through a SoapClientNFe reference. Its proxy
        /// namespace has no using directive, so the types are written in full.
        /// </summary>
        public string registrarSaida(){
            Albetor.RegistroSaida.RegistroSaida2 recepcao = new Albetor.RegistroSaida.RegistroSaida2(dadosXml.urlWsdl);
            AlbetorAD albetorAD = new AlbetorAD();
            X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
            recepcao.ClientCertificates.Add(certificado);

            ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
                return erros == SslPolicyErrors.None;
            };

            Albetor.RegistroSaida.nfeCabecMsg cabecalho = new Albetor.RegistroSaida.nfeCabecMsg();
            cabecalho.versaoDados = dadosXml.versaoXml;
            cabecalho.cUF = dadosXml.uf;
            recepcao.nfeCabecMsgValue = cabecalho;
            // Sends a deep copy of xdados to registrarSaida and returns the reply's OuterXml.
            XmlNode result = recepcao.registrarSaida(xdados.Clone());
            return result.OuterXml;
        }

        /// <summary>
        /// Also declared without override, and it follows the same steps as registrarSaida with the
        /// CancRegSaida proxy.
        /// </summary>
        public string cancelarSaida(){
            Albetor.CancRegSaida.CancRegSaida2 recepcao = new Albetor.CancRegSaida.CancRegSaida2(dadosXml.urlWsdl);
            AlbetorAD albetorAD = new AlbetorAD();
            X509Certificate2 certificado = albetorAD.Certificado(dadosXml.idCertificado);
            recepcao.ClientCertificates.Add(certificado);

            ServicePointManager.ServerCertificateValidationCallback += (remetente, certificadoServidor, cadeia, erros) => {
                return erros == SslPolicyErrors.None;
            };

            Albetor.CancRegSaida.nfeCabecMsg cabecalho = new Albetor.CancRegSaida.nfeCabecMsg();
            cabecalho.versaoDados = dadosXml.versaoXml;
            cabecalho.cUF = dadosXml.uf;
            recepcao.nfeCabecMsgValue = cabecalho;
            // Sends a deep copy of xdados to cancRegSaida2. A null reply would make the next line
            // throw.
            XmlNode result = recepcao.cancRegSaida2(xdados.Clone());
            return result.OuterXml;
        }
    }
}

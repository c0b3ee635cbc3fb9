/*
 * Serves a local HTTP API that browser pages use to list the user's certificates, sign fiscal XML
 * and pass documents to the tax web services. Every request first goes through the Before hook,
 * which answers 403 for an Origin that is not permitted, and the After hook adds CORS headers to
 * the reply. POST bodies are bound to DadosXml. The service routes build a client through
 * AbstracSoapClient.CreateInstance or a fixed subclass and return its text in a JSON string array.
 * On an exception a route shows a desktop message box and rethrows.
 */
using Nancy;
using Nancy.Helpers;
using Nancy.ModelBinding;
using System;
using System.Configuration;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Assinador
{
    public class AssinadorNancyModule : NancyModule
    {
        public AssinadorNancyModule()
        {
            // Returning a Response stops the request before the route runs, and returning null
            // lets it continue. A request with no Origin header gets "" and so passes.
            Before.AddItemToEndOfPipeline((ctx) => {
                return OrigemPermitida(ctx.Request) == null ? new Response { StatusCode = HttpStatusCode.Forbidden } : null;
            });
            After.AddItemToEndOfPipeline((ctx) => {
                // The header echoes the permitted origin, or is empty when there is none or it is
                // not permitted.
                ctx.Response.WithHeader("Access-Control-Allow-Origin", OrigemPermitida(ctx.Request) ?? "")
                            .WithHeader("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS")
                            .WithHeader("Access-Control-Allow-Headers", "Accept, Origin, Content-type, Authorization, X-Requested-With");
            });
            // Only /transmitir has an OPTIONS route for preflight. It still passes through the
            // Before hook first, so a disallowed origin gets 403 here too.
            Options["/transmitir"] = _ =>
            {
                return Response.AsJson(new { }, HttpStatusCode.OK)
                      .WithHeader("Access-Control-Allow-Origin", OrigemPermitida(this.Request) ?? "")
                      .WithHeader("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS")
                      .WithHeader("Access-Control-Allow-Headers", "Accept, Origin, Content-type, Authorization, X-Requested-With");

            };
            Get["/listar"] = parameters =>
            {
                try
                {
                    // Each entry's id is its position in the store enumeration, so it identifies a
                    // certificate only while the store's contents stay the same.
                    return Response.AsJson(Certificado.Listar(), HttpStatusCode.OK);
                }
                catch (Exception e)
                {
                    // MessageBox.Show blocks this request until the user closes the box. The
                    // exception is then rethrown, so the caller gets an error response instead of
                    // a list.
                    System.Windows.Forms.MessageBox.Show("Erro ao obter os certificados do computador. Mensagem: " + e.Message, "Alerta", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    throw e;
                }

            };
            Post["/assinar"] = parameters =>
            {
                var dados = this.Bind<DadosXml>();
                XmlDocument xdados = new XmlDocument();
                // Whitespace is kept as received, so the signed XML returned keeps the caller's
                // formatting.
                xdados.PreserveWhitespace = true;
                xdados.LoadXml(dados.xml);
                string[] result;
                // If an element named exactly Signature appears anywhere in the document, the XML
                // is treated as already signed and returned unchanged.
                if (xdados.GetElementsByTagName("Signature").Count == 0)
                {
                    AlbetorAD ad = new AlbetorAD();
                    // Upper-cases all but the last letter of tipo: "nfe" becomes "NFe", "mdfe"
                    // becomes "MDFe" and "cte" becomes "CTe". This gives tag names such as
                    // qrCodNFe and query keys such as chNFe; an empty tipo makes Substring throw.
                    string nomeDocumentoFiscal = dados.tipo.Substring(0, (dados.tipo.Length - 1)).ToUpper() + dados.tipo.Substring(dados.tipo.Length - 1).ToLower();
                    if (xdados.GetElementsByTagName("qrCod"+ nomeDocumentoFiscal).Count > 0)
                    {
                        // Only emission types "2", "4" and "5" get a sign parameter on the QR code
                        // URL; any other value leaves the URL as it is.
                        if (dados.tipoEmissao == "2" || dados.tipoEmissao == "4" || dados.tipoEmissao == "5")
                        {
                            string stringUrl = xdados.GetElementsByTagName("qrCod" + nomeDocumentoFiscal).Item(0).InnerText;
                            // Uri throws if the element text is not an absolute URL, which ends
                            // this request with an error.
                            Uri url = new Uri(stringUrl);

                            var parametros = HttpUtility.ParseQueryString(url.Query);
                            var chave = parametros.Get("ch" + nomeDocumentoFiscal);
                            // For a URL ending in "?chNFe=123&x=1", the key read is "123", and
                            // "&sign=" plus the signature of that key is appended. The "&" expects
                            // the URL to already carry a query.
                            stringUrl = stringUrl + "&sign=" + ad.AssinarString(chave, dados.idCertificado);
                            xdados.GetElementsByTagName("qrCod" + nomeDocumentoFiscal).Item(0).InnerText = stringUrl;
                        }
                    }
                    // The QR code text is changed before Assinar, so the signed document contains
                    // the updated URL.
                    ad.Assinar(xdados, dados.idCertificado);
                    result = new string[] {
                    ad.XMLStringAssinado, ad.mensagemResultado
                };
                }
                else
                {
                    // Uses the same two-slot shape as the signed case: the XML as received, then a
                    // fixed message.
                    result = new string[] {
                    dados.xml,"Xml já assinado anteriormente!"
                };
                }


                return Response.AsJson(result, HttpStatusCode.OK);
            };
            // Sends dados.xml as given, without signing, through the client CreateInstance picks;
            // the reply is a one-element array.
            Post["/transmitir"] = parameters =>
            {
                try
                {
                    var dados = this.Bind<DadosXml>();
                    AbstracSoapClient soap = AbstracSoapClient.CreateInstance(dados);
                    string resultado = soap.transmitir();
                    string[] result = { resultado };
                    return Response.AsJson(result, HttpStatusCode.OK);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Erro de comunicação com a Sefaz. Mensagem: " + e.Message, "Alerta", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    throw e;
                }
            };

            Post["/consultar"] = parameters =>
            {
                try
                {
                    var dados = this.Bind<DadosXml>();
                    AbstracSoapClient soap = AbstracSoapClient.CreateInstance(dados);
                    string resultado = soap.consultar();
                    string[] result = { resultado };
                    return Response.AsJson(result, HttpStatusCode.OK);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Erro de comunicação com a Sefaz. Mensagem: " + e.Message, "Alerta", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    throw e;
                }
            };

            Post["/registrarEvento"] = parameters =>
            {
                try
                {

                    var dados = this.Bind<DadosXml>();
                    XmlDocument xdados = new XmlDocument();
                    xdados.PreserveWhitespace = true;
                    xdados.LoadXml(dados.xml);
                    AlbetorAD ad = new AlbetorAD();
                    ad.Assinar(xdados, dados.idCertificado);
                    // dados.xml must be replaced with the signed text before CreateInstance,
                    // because a client such as SoapClient4CTe reads dados.xml in its constructor.
                    // Swapping these steps would send the unsigned document.
                    dados.xml = ad.XMLStringAssinado;
                    AbstracSoapClient soap = AbstracSoapClient.CreateInstance(dados);
                    string resultado = soap.registrarEvento();
                    // The reply holds the signed XML first, then the service response.
                    string[] result = { ad.XMLStringAssinado, resultado };
                    return Response.AsJson(result, HttpStatusCode.OK);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Erro de comunicação com a Sefaz. Mensagem: " + e.Message, "Alerta", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    throw e;
                }
            };

            // Follows the same sign-then-send order as registrarEvento, with inutilizar as the
            // operation and the same two-slot reply.
            Post["/inutilizar"] = parameters =>
            {
                try
                {
                    var dados = this.Bind<DadosXml>();
                    XmlDocument xdados = new XmlDocument();
                    xdados.PreserveWhitespace = true;
                    xdados.LoadXml(dados.xml);
                    AlbetorAD ad = new AlbetorAD();
                    ad.Assinar(xdados, dados.idCertificado);
                    dados.xml = ad.XMLStringAssinado;
                    AbstracSoapClient soap = AbstracSoapClient.CreateInstance(dados);
                    string resultado = soap.inutilizar();
                    string[] result = { ad.XMLStringAssinado, resultado };
                    return Response.AsJson(result, HttpStatusCode.OK);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Erro de comunicação com a Sefaz. Mensagem: " + e.Message, "Alerta", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    throw e;
                }
            };

            Post["/consultarSituacao"] = parameters =>
            {
                try
                {
                    var dados = this.Bind<DadosXml>();
                    XmlDocument xdados = new XmlDocument();
                    xdados.PreserveWhitespace = true;
                    xdados.LoadXml(dados.xml);
                    AbstracSoapClient soap = AbstracSoapClient.CreateInstance(dados);
                    string resultado = soap.consultarSituacao();
                    // The empty first slot keeps the two-slot layout of the signing routes, since
                    // nothing is signed here.
                    string[] result = { "", resultado };
                    return Response.AsJson(result, HttpStatusCode.OK);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Erro de comunicação com a Sefaz. Mensagem: " + e.Message, "Alerta", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    throw e;
                }
            };

            Post["/consultarStatusServico"] = parameters =>
            {
                try
                {
                    var dados = this.Bind<DadosXml>();
                    AbstracSoapClient soap = AbstracSoapClient.CreateInstance(dados);
                    string resultado = soap.consultarStatusServico();
                    string[] result = { resultado };
                    return Response.AsJson(result, HttpStatusCode.OK);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Erro de comunicação com a Sefaz. Mensagem: " + e.Message, "Alerta", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    throw e;
                }
            };
            Post["/consultarNaoEncerrados"] = parameters =>
            {
                try
                {
                    var dados = this.Bind<DadosXml>();
                    // Uses the MDFe client directly, whatever tipo holds.
                    SoapClientMDFe soap = new SoapClientMDFe(dados);
                    string resultado = soap.consultarNaoEncerrados();
                    string[] result = { resultado };
                    return Response.AsJson(result, HttpStatusCode.OK);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Erro de comunicação com a Sefaz. Mensagem: " + e.Message, "Alerta", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    throw e;
                }
            };
            Post["/registrarSaida"] = parameters =>
            {
                try
                {
                    var dados = this.Bind<DadosXml>();
                    XmlDocument xdados = new XmlDocument();
                    xdados.PreserveWhitespace = true;
                    xdados.LoadXml(dados.xml);
                    AlbetorAD ad = new AlbetorAD();
                    ad.Assinar(xdados, dados.idCertificado);
                    // Reloading the signed text lets the signature be moved as a node.
                    xdados.LoadXml(ad.XMLStringAssinado);
                    // xdados.LastChild is the root element when nothing follows it, and its last
                    // child is taken as the signature. That node is moved into the element before
                    // it. For example, a root holding an event element followed by the signature
                    // ends up holding only the event element, with the signature as its last
                    // child.
                    System.Xml.XmlNode assinatura = xdados.LastChild.LastChild;
                    xdados.LastChild.RemoveChild(assinatura);
                    xdados.LastChild.LastChild.AppendChild(assinatura);
                    // The document's InnerXml is its full serialized text, which becomes dados.xml
                    // for the NFe client.
                    dados.xml = xdados.InnerXml;
                    SoapClientNFe soap = new SoapClientNFe(dados);
                    string resultado = soap.registrarSaida();
                    // The reply order is response first, then the XML sent, which is the reverse
                    // of registrarEvento and inutilizar.
                    string[] result = { resultado, dados.xml };
                    return Response.AsJson(result, HttpStatusCode.OK);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Erro de comunicação com a Sefaz. Mensagem: " + e.Message, "Alerta", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    throw e;
                }
            };
            Post["/cancelarSaida"] = parameters =>
            {
                try
                {
                    var dados = this.Bind<DadosXml>();
                    XmlDocument xdados = new XmlDocument();
                    xdados.PreserveWhitespace = true;
                    xdados.LoadXml(dados.xml);
                    AlbetorAD ad = new AlbetorAD();
                    // Signs the document as registrarSaida does, but without moving the signature.
                    ad.Assinar(xdados, dados.idCertificado);
                    dados.xml = ad.XMLStringAssinado;
                    SoapClientNFe soap = new SoapClientNFe(dados);
                    string resultado = soap.cancelarSaida();
                    string[] result = { resultado, dados.xml };
                    return Response.AsJson(result, HttpStatusCode.OK);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Erro de comunicação com a Sefaz. Mensagem: " + e.Message, "Alerta", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    throw e;
                }
            };
        }

        /// <summary>
        /// Origem da pagina que chama, quando permitida: paginas desta maquina (localhost e
        /// 127.0.0.1) e as listadas em OrigensPermitidas no Assinador.exe.config. Sem Origin (fora
        /// do navegador) devolve ""; uma origem nao permitida, null.
        /// </summary>
        private static string OrigemPermitida(Request request)
        {
            // FirstOrDefault gives null when the header is missing, and that case is treated as a
            // caller outside a browser.
            string origem = request.Headers["Origin"].FirstOrDefault();
            if (string.IsNullOrEmpty(origem)) return "";
            Uri uri;
            bool local = Uri.TryCreate(origem, UriKind.Absolute, out uri) && (uri.Host == "localhost" || uri.Host == "127.0.0.1");
            // The setting is split on spaces and commas, and a missing setting gives an empty
            // list. Each entry must equal the Origin text exactly, including case, scheme, host
            // and port.
            string[] lista = (ConfigurationManager.AppSettings["OrigensPermitidas"] ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            return local || lista.Contains(origem) ? origem : null;
        }
    }
}

/*
 * Builds the client that talks to a fiscal web service for one request and holds the request data
 * that client reads. CreateInstance picks a subclass from tipo and versaoXml. A subclass is
 * expected to call lerDados in its constructor, which keeps the DadosXml and parses its xml into
 * xdados. The route then calls one virtual operation, and any operation a subclass does not
 * override returns an empty string.
 */
using System;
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
    public abstract class AbstracSoapClient
    {
        protected DadosXml dadosXml;
        protected XmlDocument xdados;
        public static AbstracSoapClient CreateInstance(DadosXml dados)
        {
            // Matching is exact and case-sensitive. For example, tipo "cte" with versaoXml "4.00"
            // gives SoapClient4CTe, while "cte" with "3.00" gives SoapClientCTe; "CTE", an unknown
            // value or null falls to the default NFe client.
            switch (dados.tipo)
            {
                case "nfe":
                    {
                        if (dados.versaoXml == "4.00")
                        {
                            return SoapClient4NFe.CreateInstance(dados);
                        }
                        return new SoapClientNFe(dados);
                    }
                case "cte":
                    {
                        if (dados.versaoXml == "4.00")
                        {
                            return new SoapClient4CTe(dados);
                        }
                        return new SoapClientCTe(dados);
                    }
                case "mdfe":
                    {
                        return new SoapClientMDFe(dados);
                    }
                default:
                    {
                        return new SoapClientNFe(dados);
                    }
            }
        }
        protected void lerDados(DadosXml dados)
        {
            dadosXml = dados;
            xdados = new XmlDocument();
            // Whitespace-only text nodes are dropped while loading, so XML later taken from xdados
            // is re-serialized without them.
            xdados.PreserveWhitespace = false;
            // LoadXml throws on empty or malformed xml, so a bad document makes the subclass
            // constructor fail before any web service call.
            xdados.LoadXml(dados.xml);
        }

        public virtual String consultar()
        {
            return "";
        }

        public virtual String transmitir()
        {
            return "";
        }

        public virtual String registrarEvento()
        {
            return "";
        }

        public virtual String inutilizar()
        {
            return "";
        }

        public virtual String encerrar()
        {
            return "";
        }

        public virtual String consultarSituacao()
        {
            return "";
        }

        public virtual String consultarStatusServico()
        {
            return "";
        }

    }
}

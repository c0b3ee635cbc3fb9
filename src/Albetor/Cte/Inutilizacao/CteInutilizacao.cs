#pragma warning disable 1591

namespace Albetor.Cte.Inutilizacao {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CteInutilizacaoSoap12", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao")]
    public class CteInutilizacao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public CTeCabecMsg cteCabecMsg;
        
        public CteInutilizacao(string sUrl) {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = sUrl;
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("cteCabecMsg")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao/cteInutilizacaoCT", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("cteInutilizacaoCTResult", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao")]
        public System.Xml.XmlNode cteInutilizacaoCT([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao")] System.Xml.XmlNode cteDadosMsg) {
            object[] results = this.Invoke("cteInutilizacaoCT", new object[] {
                        cteDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao")]
    [System.Xml.Serialization.XmlRootAttribute("cTeCabecMsg", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao", IsNullable=false)]
    public class CTeCabecMsg : System.Web.Services.Protocols.SoapHeader {
        
        public string cUF;
        
        public string versaoDados;
    }
}

#pragma warning restore 1591

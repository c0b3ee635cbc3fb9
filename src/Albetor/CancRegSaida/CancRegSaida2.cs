#pragma warning disable 1591

namespace Albetor.CancRegSaida {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CancRegSaida2Soap12", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CancRegSaida2")]
    public class CancRegSaida2 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeCabecMsg nfeCabecMsgValue;
        
        public CancRegSaida2(string sUrl) {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = sUrl;
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("nfeCabecMsgValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/nfe/wsdl/CancRegSaida2/cancRegSaida2", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("cancRegSaida2Result", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CancRegSaida2")]
        public System.Xml.XmlNode cancRegSaida2([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CancRegSaida2")] System.Xml.XmlNode nfeDadosMsg) {
            object[] results = this.Invoke("cancRegSaida2", new object[] {
                        nfeDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CancRegSaida2")]
    [System.Xml.Serialization.XmlRootAttribute("nfeCabecMsg", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CancRegSaida2", IsNullable=false)]
    public class nfeCabecMsg : System.Web.Services.Protocols.SoapHeader {
        
        public string cUF;
        
        public string versaoDados;
    }
}

#pragma warning restore 1591

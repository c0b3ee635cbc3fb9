#pragma warning disable 1591

namespace Albetor.RegistroSaida {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RegistroSaida2Soap12", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/RegistroSaida2")]
    public class RegistroSaida2 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public nfeCabecMsg nfeCabecMsgValue;
        
        public RegistroSaida2(string sUrl) {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = sUrl;
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("nfeCabecMsgValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/nfe/wsdl/RegistroSaida2/registrarSaida", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("registrarSaidaResult", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/RegistroSaida2")]
        public System.Xml.XmlNode registrarSaida([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/RegistroSaida2")] System.Xml.XmlNode nfeDadosMsg) {
            object[] results = this.Invoke("registrarSaida", new object[] {
                        nfeDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/RegistroSaida2")]
    [System.Xml.Serialization.XmlRootAttribute("nfeCabecMsg", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/RegistroSaida2", IsNullable=false)]
    public class nfeCabecMsg : System.Web.Services.Protocols.SoapHeader {
        
        public string cUF;
        
        public string versaoDados;
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace Albetor.Cte4.StatusServico {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CTeStatusServicoV4Soap12", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4")]
    public class CTeStatusServicoV4 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public CTeStatusServicoV4(string sUrl) {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = sUrl;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4/cteStatusServicoCT", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("cteStatusServicoCTResult", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4")]
        public System.Xml.XmlNode cteStatusServicoCT([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4")] System.Xml.XmlNode cteDadosMsg) {
            object[] results = this.Invoke("cteStatusServicoCT", new object[] {
                        cteDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}

#pragma warning restore 1591

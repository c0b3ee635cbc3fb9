#pragma warning disable 1591

namespace Albetor.Cte4.Recepcao {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CTeRecepcaoSincV4Soap12", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4")]
    public class CTeRecepcaoSincV4 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public CTeRecepcaoSincV4(string sUrl) {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = sUrl;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4/cteRecepcao", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("cteRecepcaoResult", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4")]
        public System.Xml.XmlNode cteRecepcao([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4")] string cteDadosMsg) {
            object[] results = this.Invoke("cteRecepcao", new object[] {
                        cteDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}

#pragma warning restore 1591

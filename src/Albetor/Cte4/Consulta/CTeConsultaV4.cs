#pragma warning disable 1591

namespace Albetor.Cte4.Consulta {
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CTeConsultaV4Soap12", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4")]
    public class CTeConsultaV4 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback cteConsultaCTOperationCompleted;
        
        public CTeConsultaV4(string sUrl) {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = sUrl;
        }
        
        public event cteConsultaCTCompletedEventHandler cteConsultaCTCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4/cteConsultaCT", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4")]
        public System.Xml.XmlNode cteConsultaCT([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4")] System.Xml.XmlNode cteDadosMsg) {
            object[] results = this.Invoke("cteConsultaCT", new object[] {
                        cteDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        public void cteConsultaCTAsync(System.Xml.XmlNode cteDadosMsg) {
            this.cteConsultaCTAsync(cteDadosMsg, null);
        }
        
        public void cteConsultaCTAsync(System.Xml.XmlNode cteDadosMsg, object userState) {
            if ((this.cteConsultaCTOperationCompleted == null)) {
                this.cteConsultaCTOperationCompleted = new System.Threading.SendOrPostCallback(this.OncteConsultaCTOperationCompleted);
            }
            this.InvokeAsync("cteConsultaCT", new object[] {
                        cteDadosMsg}, this.cteConsultaCTOperationCompleted, userState);
        }
        
        private void OncteConsultaCTOperationCompleted(object arg) {
            if ((this.cteConsultaCTCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.cteConsultaCTCompleted(this, new cteConsultaCTCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}

#pragma warning restore 1591

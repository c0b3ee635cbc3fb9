#pragma warning disable 1591

namespace Albetor.Cte4.CteRecepcaoEvento {
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "0.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CTeRecepcaoEventoV4Soap12", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4")]
    public class CTeRecepcaoEventoV4 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback cteRecepcaoEventoOperationCompleted;
        
        public CTeRecepcaoEventoV4(string sUrl) {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = sUrl;
        }
        
        public event cteRecepcaoEventoCompletedEventHandler cteRecepcaoEventoCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4/cteRecepcaoEvento", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4")]
        public System.Xml.XmlNode cteRecepcaoEvento([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4")] System.Xml.XmlNode cteDadosMsg) {
            object[] results = this.Invoke("cteRecepcaoEvento", new object[] {
                        cteDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        public void cteRecepcaoEventoAsync(System.Xml.XmlNode cteDadosMsg) {
            this.cteRecepcaoEventoAsync(cteDadosMsg, null);
        }
        
        public void cteRecepcaoEventoAsync(System.Xml.XmlNode cteDadosMsg, object userState) {
            if ((this.cteRecepcaoEventoOperationCompleted == null)) {
                this.cteRecepcaoEventoOperationCompleted = new System.Threading.SendOrPostCallback(this.OncteRecepcaoEventoOperationCompleted);
            }
            this.InvokeAsync("cteRecepcaoEvento", new object[] {
                        cteDadosMsg}, this.cteRecepcaoEventoOperationCompleted, userState);
        }
        
        private void OncteRecepcaoEventoOperationCompleted(object arg) {
            if ((this.cteRecepcaoEventoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.cteRecepcaoEventoCompleted(this, new cteRecepcaoEventoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}

#pragma warning restore 1591

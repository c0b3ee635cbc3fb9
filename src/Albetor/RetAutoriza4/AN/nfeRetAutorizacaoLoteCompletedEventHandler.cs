namespace Albetor.RetAutoriza4.AN {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3761.0")]
    public delegate void nfeRetAutorizacaoLoteCompletedEventHandler(object sender, nfeRetAutorizacaoLoteCompletedEventArgs e);
}

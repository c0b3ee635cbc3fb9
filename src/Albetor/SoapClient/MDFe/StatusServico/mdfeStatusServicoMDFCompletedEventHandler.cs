namespace Albetor.SoapClient.MDFe.StatusServico {
    
    
    /// <remarks/>
    public delegate void mdfeStatusServicoMDFCompletedEventHandler(object sender, mdfeStatusServicoMDFCompletedEventArgs args);
}

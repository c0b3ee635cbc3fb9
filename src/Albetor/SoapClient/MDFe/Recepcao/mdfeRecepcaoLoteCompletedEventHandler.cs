namespace Albetor.SoapClient.MDFe.Recepcao {
    
    
    /// <remarks/>
    public delegate void mdfeRecepcaoLoteCompletedEventHandler(object sender, mdfeRecepcaoLoteCompletedEventArgs args);
}

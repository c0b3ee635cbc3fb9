namespace Albetor.SoapClient.MDFe.RecepcaoEvento {
    
    
    /// <remarks/>
    public delegate void mdfeRecepcaoEventoCompletedEventHandler(object sender, mdfeRecepcaoEventoCompletedEventArgs args);
}

namespace Albetor.SoapClient.MDFe.RetRecepacao {
    
    
    /// <remarks/>
    public delegate void mdfeRetRecepcaoCompletedEventHandler(object sender, mdfeRetRecepcaoCompletedEventArgs args);
}

namespace Albetor.CancRegSaida {
    
    
    /// <remarks/>
    public delegate void cancRegSaida2CompletedEventHandler(object sender, cancRegSaida2CompletedEventArgs args);
}

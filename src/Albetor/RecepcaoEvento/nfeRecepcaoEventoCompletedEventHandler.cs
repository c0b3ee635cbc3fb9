namespace Albetor.RecepcaoEvento {
    
    
    /// <remarks/>
    public delegate void nfeRecepcaoEventoCompletedEventHandler(object sender, nfeRecepcaoEventoCompletedEventArgs args);
}

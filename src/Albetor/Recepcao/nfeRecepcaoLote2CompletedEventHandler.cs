namespace Albetor.Recepcao {
    
    
    /// <remarks/>
    public delegate void nfeRecepcaoLote2CompletedEventHandler(object sender, nfeRecepcaoLote2CompletedEventArgs args);
}

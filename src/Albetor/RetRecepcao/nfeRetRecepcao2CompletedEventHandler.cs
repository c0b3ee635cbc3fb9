namespace Albetor.RetRecepcao {
    
    
    /// <remarks/>
    public delegate void nfeRetRecepcao2CompletedEventHandler(object sender, nfeRetRecepcao2CompletedEventArgs args);
}

namespace Albetor.Autoriza {
    
    
    /// <remarks/>
    public delegate void nfeAutorizacaoLoteZipCompletedEventHandler(object sender, nfeAutorizacaoLoteZipCompletedEventArgs args);
}

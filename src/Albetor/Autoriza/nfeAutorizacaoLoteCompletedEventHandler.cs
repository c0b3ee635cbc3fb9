namespace Albetor.Autoriza {
    
    
    /// <remarks/>
    public delegate void nfeAutorizacaoLoteCompletedEventHandler(object sender, nfeAutorizacaoLoteCompletedEventArgs args);
}

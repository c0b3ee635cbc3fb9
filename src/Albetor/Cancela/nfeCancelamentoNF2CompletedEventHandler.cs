namespace Albetor.Cancela {
    
    
    /// <remarks/>
    public delegate void nfeCancelamentoNF2CompletedEventHandler(object sender, nfeCancelamentoNF2CompletedEventArgs args);
}

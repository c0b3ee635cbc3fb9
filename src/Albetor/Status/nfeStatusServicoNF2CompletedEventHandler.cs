namespace Albetor.Status {
    
    
    /// <remarks/>
    public delegate void nfeStatusServicoNF2CompletedEventHandler(object sender, nfeStatusServicoNF2CompletedEventArgs args);
}

namespace Albetor.Inutilizacao {
    
    
    /// <remarks/>
    public delegate void nfeInutilizacaoNF2CompletedEventHandler(object sender, nfeInutilizacaoNF2CompletedEventArgs args);
}

namespace Albetor.Cte.Recepcao {
    
    
    /// <remarks/>
    public delegate void cteRecepcaoLoteCompletedEventHandler(object sender, cteRecepcaoLoteCompletedEventArgs args);
}

namespace Albetor.Cte.CteRecepcaoEvento {
    
    
    /// <remarks/>
    public delegate void cteRecepcaoEventoCompletedEventHandler(object sender, cteRecepcaoEventoCompletedEventArgs args);
}

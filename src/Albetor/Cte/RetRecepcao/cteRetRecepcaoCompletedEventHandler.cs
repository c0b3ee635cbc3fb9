namespace Albetor.Cte.RetRecepcao {
    
    
    /// <remarks/>
    public delegate void cteRetRecepcaoCompletedEventHandler(object sender, cteRetRecepcaoCompletedEventArgs args);
}

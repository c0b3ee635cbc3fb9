namespace Albetor.Cte.StatusServico {
    
    
    /// <remarks/>
    public delegate void cteStatusServicoCTCompletedEventHandler(object sender, cteStatusServicoCTCompletedEventArgs args);
}

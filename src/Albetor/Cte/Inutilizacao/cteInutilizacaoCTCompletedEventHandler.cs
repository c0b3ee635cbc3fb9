namespace Albetor.Cte.Inutilizacao {
    
    
    /// <remarks/>
    public delegate void cteInutilizacaoCTCompletedEventHandler(object sender, cteInutilizacaoCTCompletedEventArgs args);
}

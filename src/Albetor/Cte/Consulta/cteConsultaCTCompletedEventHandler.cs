namespace Albetor.Cte.Consulta {
    
    
    /// <remarks/>
    public delegate void cteConsultaCTCompletedEventHandler(object sender, cteConsultaCTCompletedEventArgs args);
}

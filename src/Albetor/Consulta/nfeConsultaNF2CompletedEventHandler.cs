namespace Albetor.Consulta {
    
    
    /// <remarks/>
    public delegate void nfeConsultaNF2CompletedEventHandler(object sender, nfeConsultaNF2CompletedEventArgs args);
}

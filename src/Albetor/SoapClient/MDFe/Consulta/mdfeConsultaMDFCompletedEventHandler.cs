namespace Albetor.SoapClient.MDFe.Consulta {
    
    
    /// <remarks/>
    public delegate void mdfeConsultaMDFCompletedEventHandler(object sender, mdfeConsultaMDFCompletedEventArgs args);
}

namespace Albetor.ConsutaDPEC {
    
    
    /// <remarks/>
    public delegate void sceConsultaDPECCompletedEventHandler(object sender, sceConsultaDPECCompletedEventArgs args);
}

namespace Albetor.LicencaService {
    
    
    /// <remarks/>
    public delegate void GetXmlCompletedEventHandler(object sender, GetXmlCompletedEventArgs args);
}

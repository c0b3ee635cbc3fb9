namespace Albetor.LicencaService {
    using System.ComponentModel;
    
    
    /// <remarks/>
    public delegate void InformaVersaoCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs args);
}

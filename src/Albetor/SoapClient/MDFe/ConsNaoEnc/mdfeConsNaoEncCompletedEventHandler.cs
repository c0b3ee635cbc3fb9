namespace Albetor.SoapClient.MDFe.ConsNaoEnc {
    
    
    /// <remarks/>
    public delegate void mdfeConsNaoEncCompletedEventHandler(object sender, mdfeConsNaoEncCompletedEventArgs args);
}

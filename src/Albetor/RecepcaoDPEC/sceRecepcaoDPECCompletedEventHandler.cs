namespace Albetor.RecepcaoDPEC {
    
    
    /// <remarks/>
    public delegate void sceRecepcaoDPECCompletedEventHandler(object sender, sceRecepcaoDPECCompletedEventArgs args);
}

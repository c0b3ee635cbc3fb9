namespace Albetor.Cte.Cancela {
    
    
    /// <remarks/>
    public delegate void cteCancelamentoCTCompletedEventHandler(object sender, cteCancelamentoCTCompletedEventArgs args);
}

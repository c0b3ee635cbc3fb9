namespace Albetor.RetAutoriza {
    
    
    /// <remarks/>
    public delegate void nfeRetAutorizacaoLoteCompletedEventHandler(object sender, nfeRetAutorizacaoLoteCompletedEventArgs args);
}

namespace Albetor.RegistroSaida {
    
    
    /// <remarks/>
    public delegate void registrarSaidaCompletedEventHandler(object sender, registrarSaidaCompletedEventArgs args);
}

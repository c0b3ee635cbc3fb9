namespace Albetor.Cte.CadConsulta {
    
    
    /// <remarks/>
    public delegate void consultaCadastroCompletedEventHandler(object sender, consultaCadastroCompletedEventArgs args);
}

using Nancy.Hosting.Self;
using System;
using System.Windows.Forms;

namespace Assinador
{
    static class Program
    {
        public const string Endereco = "http://localhost:8766/";

        /// <summary>
        /// Sobe as rotas do AssinadorNancyModule no endereco local fixo e mantem o laco de
        /// mensagens do Windows Forms para as caixas de alerta das rotas.
        /// </summary>
        [STAThread]
        static void Main()
        {
            using (NancyHost host = new NancyHost(new Uri(Endereco)))
            {
                host.Start();
                Application.Run();
            }
        }
    }
}

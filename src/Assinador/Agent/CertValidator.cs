/*
 * Each of the three methods passes its certificate unchanged to IcpBrasilPki and returns that
 * result; EnsureUsable returns nothing, so it reports no outcome itself.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Assinador.Agent
{
    /// <summary>
    /// Utilitario de certificados; delega os criterios a IcpBrasilPki.
    /// </summary>
    public static class CertValidator
    {
        public static void EnsureUsable(X509Certificate2 cert) => IcpBrasilPki.EnsureUsable(cert);
        public static bool PodeListar(X509Certificate2 cert) => IcpBrasilPki.PodeListar(cert);
        public static bool IsIcpBrasil(X509Certificate2 cert) => IcpBrasilPki.PareceIcpBrasil(cert);
    }

}

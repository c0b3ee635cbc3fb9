/*
 * Request body that Nancy binds for each POST route, filled from fields with matching names.
 */
namespace Assinador
{
    public class DadosXml
    {

        public int idCertificado;
        public string xml;
        public string uf;
        public string versaoXml;
        public string urlWsdl;
        public string tipo;
        public string tipoEmissao;
        public string codigoFiscal;

    }
}

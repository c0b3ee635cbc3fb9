/*
 * Compresses UTF-8 text with GZip and returns the result as Base64, so the compressed bytes fit in
 * a string field.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Assinador
{
    public static class AlbetorUtil
    {
        /// <summary>Base64 do GZip do texto em UTF-8 (envio sincrono do CT-e 4.00).</summary>
        public static string CompactarGzip(string texto)
        {
            byte[] dados = Encoding.UTF8.GetBytes(texto);
            using (MemoryStream saida = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(saida, CompressionMode.Compress))
                {
                    gzip.Write(dados, 0, dados.Length);
                }
                // Read only after the inner using disposes the GZip stream, which flushes its
                // final block; ToArray still works on the now-closed MemoryStream.
                return Convert.ToBase64String(saida.ToArray());
            }
        }
    }
}

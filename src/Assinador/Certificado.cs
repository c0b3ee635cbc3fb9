/*
 * Lists the certificates in the current user's personal store as pairs of id and name.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Assinador
{
    public class Certificado
    {

        public int id;
        public string nome;

        public static List<Certificado> Listar()
        {
            List<Certificado> result = new List<Certificado>();
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // With OpenExistingOnly, Open throws when the store does not exist instead of creating
            // it.
            store.Open(OpenFlags.OpenExistingOnly);
            int count = 0;
            foreach (X509Certificate2 cert in store.Certificates)
            {
                Certificado c = new Certificado();
                Console.Write(store.Location);
                // nome is the subject distinguished name, so two certificates for the same subject
                // show the same text and differ only by id.
                c.nome = cert.SubjectName.Name;
                c.id = count;
                result.Add(c);
                count++;
            }
            store.Close();
            return result;
        }
    }
}

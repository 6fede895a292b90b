/*
 * Checks a signed document or a certificate named on the command line and turns the outcome into
 * an exit code. Main splits the arguments into positional words and three options, then builds one
 * RevocationVerify from the options. It sends the type word to verificarDocumento or
 * verificarCertificado, depending on which lookup table holds it. The document path fills a
 * SignParameters, runs the verifier from VerifySignFactory and prints its messages and signer
 * details. The certificate path fills a CertificateParameters and prints the subject of the
 * certificate it gets back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.commons;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.certificates;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.verify.signatures;
using co.com.lorvoro.verify.signatures.model;

namespace co.com.lorvoro.example
{
    /// <summary>
    /// Ejemplo: verifica un documento firmado o un certificado nombrado en la linea de comandos.
    /// Sale con 0 si es valido, 1 si no y 2 si los argumentos no son correctos.
    /// </summary>
    class Program
    {
        private const string uso = "uso: <pdf|pkcs7|pkcs7-stream|pkcs7-detached|xml-enveloped|xml-enveloping|p12-bytes|p12-path|x509> <archivo> [<extra>]"
            + " [--mode CRL_ONLY|OCSP_ONLY|CRL_OCSP|OCSP_CRL] [--crl <carpeta>] [--ocsp <url>]";

        /// <summary>
        /// Maps the type word to a VerifySignFactory key. pkcs7 and pkcs7-stream share
        /// PKCS7AttachedFile and differ only in how verificarDocumento fills the parameters: bytes
        /// in memory versus file streams.
        /// </summary>
        private static readonly Dictionary<string, string> documentos = new Dictionary<string, string>
        {
            { "pdf", VerifySignFactory.PDFFile },
            { "pkcs7", VerifySignFactory.PKCS7AttachedFile },
            { "pkcs7-stream", VerifySignFactory.PKCS7AttachedFile },
            { "pkcs7-detached", VerifySignFactory.PKCS7DetachedFile },
            { "xml-enveloped", VerifySignFactory.XmlEnvelopedFile },
            { "xml-enveloping", VerifySignFactory.XmlEnvelopingFile }
        };

        /// <summary>
        /// For all three certificate type words, the optional third argument is handed on as the
        /// PKCS#12 password.
        /// </summary>
        private static readonly Dictionary<string, string> certificados = new Dictionary<string, string>
        {
            { "p12-bytes", VerifyCertificatesFactory.certificateFromFileBytes },
            { "p12-path", VerifyCertificatesFactory.certificateFromFilePath },
            { "x509", VerifyCertificatesFactory.certificateFromFileX509 }
        };

        static int Main(string[] args)
        {
            List<string> argumentos = new List<string>();
            // The defaults are CRL_ONLY, an empty CRL folder and an empty OCSP address. These keys
            // are also the only options the loop below accepts.
            Dictionary<string, string> opciones = new Dictionary<string, string> { { "--mode", VerifyType.CRL_ONLY }, { "--crl", "" }, { "--ocsp", "" } };
            for (int i = 0; i < args.Length; i++)
            {
                // Words without -- are kept in order as positionals, and a known option takes the
                // next word as its value through ++i. An unknown option, or one with no word after
                // it, ends in usage. For example, "pdf a.pdf --mode OCSP_ONLY" gives positionals
                // [pdf, a.pdf] and mode OCSP_ONLY.
                if (!args[i].StartsWith("--"))
                    argumentos.Add(args[i]);
                else if (opciones.ContainsKey(args[i]) && i + 1 < args.Length)
                    opciones[args[i]] = args[++i];
                else
                    return usage();
            }
            string modo = opciones["--mode"];
            // Needs a type and a file plus at most one extra word, and a mode that is one of the
            // four VerifyType values.
            if (argumentos.Count < 2 || argumentos.Count > 3 || Array.IndexOf(new[] { VerifyType.CRL_ONLY, VerifyType.OCSP_ONLY, VerifyType.CRL_OCSP, VerifyType.OCSP_CRL }, modo) < 0)
                return usage();
            string tipo = argumentos[0], archivo = argumentos[1], extra = argumentos.Count > 2 ? argumentos[2] : null;
            // These two types need the extra word: the file that receives the signed content, or
            // the file with the detached content.
            if ((tipo == "pkcs7-stream" || tipo == "pkcs7-detached") && extra == null)
                return usage();

            RevocationVerify revocacion = new RevocationVerify(modo, DateTime.Now, opciones["--crl"], opciones["--ocsp"]);
            try
            {
                // A type word found in neither table falls through to usage below, after the try.
                if (documentos.ContainsKey(tipo))
                    return verificarDocumento(tipo, archivo, extra, revocacion);
                if (certificados.ContainsKey(tipo))
                    return verificarCertificado(tipo, archivo, extra, revocacion);
            }
            catch (Exception e)
            {
                // The failure text goes to standard output, unlike the usage text, which goes to
                // standard error.
                Console.WriteLine(e.Message);
                return 1;
            }
            return usage();
        }

        private static int usage()
        {
            Console.Error.WriteLine(uso);
            return 2;
        }

        private static int verificarDocumento(string tipo, string archivo, string extra, RevocationVerify revocacion)
        {
            SignParameters parametros = new SignParameters();
            parametros.RevocationValidation = revocacion;
            if (tipo == "pkcs7-stream")
            {
                // FileMode.Create makes the output file, or empties an existing one.
                parametros.DocumentStream = new FileStream(archivo, FileMode.Open, FileAccess.Read);
                parametros.DocumentClearStream = new FileStream(extra, FileMode.Create);
            }
            else
            {
                parametros.DocumentSigned = File.ReadAllBytes(archivo);
                // For pdf the extra word is the PDF password and may be absent; pkcs7 and both xml
                // types ignore it.
                if (tipo == "pdf")
                    parametros.PdfPasswordCypher = extra;
                if (tipo == "pkcs7-detached")
                    parametros.SignedContentDetached = File.ReadAllBytes(extra);
            }

            ProcessResponseVerify respuesta = VerifySignFactory.GetVerifier(documentos[tipo], parametros).verifyDocument(true);
            // Only the stream type opens DocumentStream, so for the other types it is null and
            // nothing is closed.
            parametros.DocumentStream?.Close();

            Console.WriteLine(respuesta.isExito() ? "Documento válido." : "Documento no válido.");
            foreach (MessageResponse mensaje in respuesta.getMessageResponse())
            {
                Console.WriteLine("Código: " + mensaje.getCodigo());
                Console.WriteLine("Mensaje: " + mensaje.getMensaje());
            }
            foreach (Certificate cert in respuesta.getSigners())
            {
                Console.WriteLine("INFORMACION CERTIFICADO FIRMANTE....");
                foreach (string key in cert.SignerInformation.SignerDN.Keys)
                    Console.WriteLine(key + " = " + cert.SignerInformation.SignerDN.getElement(key));
                Console.WriteLine("INFORMACION CERTIFICADO EMISOR....");
                foreach (string key in cert.SignerInformation.IssuerDN.Keys)
                    Console.WriteLine(key + " = " + cert.SignerInformation.IssuerDN.getElement(key));
                Console.WriteLine("Fecha de firma: " + cert.SignerInformation.SignDate);
                if (cert.TimeStamped)
                    Console.WriteLine("Estampa de tiempo: " + cert.TimeStamp);
                foreach (string nombre in cert.SignerInformation.Metadata.Keys)
                    Console.WriteLine("Metadato: " + nombre);
            }
            if (respuesta.getOriginalFileName() != null)
                Console.WriteLine("Nombre original: " + respuesta.getOriginalFileName());
            if (respuesta.getDocumentClear() != null)
                Console.WriteLine("Contenido: " + respuesta.getDocumentClear().Length + " bytes");
            return respuesta.isExito() ? 0 : 1;
        }

        private static int verificarCertificado(string tipo, string archivo, string clave, RevocationVerify revocacion)
        {
            CertificateParameters parametros = new CertificateParameters();
            parametros.RevocationVerify = revocacion;
            parametros.PasswordCertificatePKCS12 = clave;
            // The field that is filled must match the factory key chosen from the type word. clave
            // is set on every path and is null when no third word was given.
            if (tipo == "p12-bytes")
                parametros.BytesCertificatePKCS12 = File.ReadAllBytes(archivo);
            else if (tipo == "p12-path")
                parametros.PathCertificatePKCS12 = archivo;
            else
                parametros.CertificateX509 = X509CertificateLoader.LoadCertificateFromFile(archivo);

            // verify hands back the certificate when it passes, and the tests expect a rejection
            // to arrive as an exception, which Main catches. So this method returns 0 whenever it
            // returns.
            X509Certificate2 certificado = VerifyCertificatesFactory.GetVerifier(certificados[tipo], parametros).verify();
            Console.WriteLine("Certificado válido: " + certificado.Subject);
            return 0;
        }
    }
}

/*
 * Converts certificates between the .NET X509Certificate2 type and BouncyCastle's X509Certificate,
 * and formats dates as text. The conversion to BouncyCastle re-parses the certificate's DER bytes,
 * and the conversion back goes through DotNetUtilities.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace co.com.lorvoro.verify.certificates
{
    [Serializable]
    public class Utils
    {
        public static Org.BouncyCastle.X509.X509Certificate GetBouncyCastleCertificate(X509Certificate2 certificate)
        {
            // RawData is the DER encoding, so the single ASN.1 object read from it is the whole
            // certificate structure.
            MemoryStream memoryStream = new MemoryStream(certificate.RawData);
            Org.BouncyCastle.X509.X509Certificate bouncyCertificate = new Org.BouncyCastle.X509.X509Certificate(
                Org.BouncyCastle.Asn1.X509.X509CertificateStructure.GetInstance(new Asn1InputStream(memoryStream).ReadObject()));
            return bouncyCertificate;
        }

        public static X509Certificate2 GetX509Certificate2(Org.BouncyCastle.X509.X509Certificate certificate)
        {
            return new X509Certificate2(Org.BouncyCastle.Security.DotNetUtilities.ToX509Certificate(certificate));
        }

        public static string dateToString (DateTime date)
        {
            // Puts the day first and uses a 24-hour clock; the '/' in a custom format becomes the
            // current culture's date separator.
            string formatoConversion = "dd/MM/yyyy HH:mm:ss";
            return date.ToString(formatoConversion);
        }
    }
}

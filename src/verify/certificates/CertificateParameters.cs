/*
 * Carries the inputs for working with a certificate: a PKCS#12 file path or its bytes, the
 * password for it, a ready X509Certificate2 and a revocation setting. Each property reads or
 * writes its backing field with no checks, so every value is null until set and the consumer picks
 * which source to use.
 */
using co.com.lorvoro.verify.certificates.revocation;
using System;
using System.Security.Cryptography.X509Certificates;

namespace co.com.lorvoro.verify.certificates
{
    [Serializable]
    public class CertificateParameters
    {
        private string pathCertificatePKCS12;
        private byte[] bytesCertificatePKCS12;
        private string passwordCertificatePKCS12;
        private X509Certificate2 certificateX509;
        private RevocationVerify revocationVerify;

        public string PathCertificatePKCS12 { get => pathCertificatePKCS12; set => pathCertificatePKCS12 = value; }

        public byte[] BytesCertificatePKCS12 { get => bytesCertificatePKCS12; set => bytesCertificatePKCS12 = value; }

        public string PasswordCertificatePKCS12 { get => passwordCertificatePKCS12; set => passwordCertificatePKCS12 = value; }

        public X509Certificate2 CertificateX509 { get => certificateX509; set => certificateX509 = value; }
        
        public RevocationVerify RevocationVerify { get => revocationVerify; set => revocationVerify = value; }
    }
}

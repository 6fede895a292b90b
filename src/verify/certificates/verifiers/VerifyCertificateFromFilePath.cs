/*
 * Works like the byte-array verifier, except that the PKCS#12 data is read from
 * PathCertificatePKCS12, and a missing path or password fails with code VC04.
 */
using co.com.lorvoro.verify.certificates.exception;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace co.com.lorvoro.verify.certificates.verifiers
{
    [Serializable]
    class VerifyCertificateFromFilePath : VerifyCertificate
    {
        public VerifyCertificateFromFilePath(CertificateParameters certParams) : base(certParams)
        {
            if (certParams.PathCertificatePKCS12 == null || certParams.PathCertificatePKCS12.Length == 0 || certParams.PasswordCertificatePKCS12 == null || certParams.PasswordCertificatePKCS12.Length == 0)
            {
                throw new VerifyCertificateInitException(VerifyCertificateException.getMessage("VC04"));
            }
            try
            {
                // The file is read inside the try, so I/O errors such as a missing file go to VC02
                // with their message, while a bad password or corrupt content still reaches VC01.
                cert = new X509Certificate2(File.ReadAllBytes(certParams.PathCertificatePKCS12), certParams.PasswordCertificatePKCS12);
            }
            catch (CryptographicException)
            {
                throw new VerifyCertificateInitException(VerifyCertificateException.getMessage("VC01"));
            }
            catch (Exception ex)
            {
                throw new VerifyCertificateInitException(VerifyCertificateException.getMessage("VC02") + " " + ex.Message);
            }
        }
    }
}

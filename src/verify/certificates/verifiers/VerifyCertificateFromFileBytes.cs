/*
 * Builds a verifier whose certificate comes from a PKCS#12 byte array and its password, setting
 * the inherited cert field after the base constructor has run. A null or empty array or password
 * fails at once with code VC03. While loading, a CryptographicException, such as a wrong password
 * or corrupt data, maps to VC01, and any other exception maps to VC02 with its own message
 * appended.
 */
using co.com.lorvoro.verify.certificates.exception;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace co.com.lorvoro.verify.certificates.verifiers
{
    [Serializable]
    public class VerifyCertificateFromFileBytes : VerifyCertificate
    {
        public VerifyCertificateFromFileBytes(CertificateParameters certParams) : base(certParams)
        {
            if (certParams.BytesCertificatePKCS12 == null || certParams.BytesCertificatePKCS12.Length == 0 || certParams.PasswordCertificatePKCS12 == null || certParams.PasswordCertificatePKCS12.Length == 0)
            {
                throw new VerifyCertificateInitException(VerifyCertificateException.getMessage("VC03"));
            }
            try
            {
                cert = new X509Certificate2(certParams.BytesCertificatePKCS12, certParams.PasswordCertificatePKCS12);
            } catch (CryptographicException)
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

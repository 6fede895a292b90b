/*
 * Builds a verifier around the X509Certificate2 already held in CertificateParameters and rejects
 * a null one with code VC05; it needs no PKCS#12 data or password.
 */
using System;

namespace co.com.lorvoro.verify.certificates.verifiers
{
    [Serializable]
    class VerifyCertificatesFromX509 : VerifyCertificate
    {
        public VerifyCertificatesFromX509(CertificateParameters certParams) : base(certParams)
        {
            if (certParams.CertificateX509 == null)
            {
                throw new exception.VerifyCertificateInitException(exception.VerifyCertificateException.getMessage("VC05"));
            }

            cert = certParams.CertificateX509;
        }
    }
}

/*
 * Checks one X.509 certificate held in the cert field at the date set in the revocation settings.
 * It checks the validity dates, then a chain built by the platform, then revocation by OCSP, CRL
 * or both in the configured order. verify runs the steps, and the chain step also yields the
 * issuer used for the OCSP query. On the CRL path downloadCRL must fill the crls dictionary before
 * getCrlCertificate looks up the issuer CN. Every failure is a VerifyCertificateException carrying
 * coded message text, and the fallback branches choose their next step by matching that text.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.verify.certificates.exception;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.verify.certificates.crl;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using co.com.lorvoro.verify.certificates.ocsp;

namespace co.com.lorvoro.verify.certificates
{
    [Serializable]
    public abstract class VerifyCertificate
    {
        /// <summary>
        /// verify reads cert without a null check, so it must be assigned before verify runs.
        /// </summary>
        protected X509Certificate2 cert;

        /// <summary>
        /// Set once by the constructor; its RevocationVerify gives the check date, the verifier
        /// type, the OCSP URL and the CRL access settings.
        /// </summary>
        protected CertificateParameters certParams;

        /// <summary>
        /// Filled by downloadCRL and read by getCrlCertificate, keyed by issuer CN in the "CN=..."
        /// form that getCNFromCertificate returns, so the lookup only matches keys in that form.
        /// </summary>
        private Dictionary<String, Org.BouncyCastle.X509.X509Crl> crls;

        /// <summary>
        /// BouncyCastle copy of cert, made in verify after the chain check and passed to the OCSP
        /// and CRL checks, which work on BouncyCastle types.
        /// </summary>
        private Org.BouncyCastle.X509.X509Certificate certBouncy;

        public VerifyCertificate(CertificateParameters certParams)
        {
            // Rejecting a missing revocation configuration here lets verify dereference
            // certParams.RevocationVerify everywhere without further checks.
            if (certParams.RevocationVerify == null)
                throw new VerifyCertificateInitException("Error al inicializar el verificador. Debe ingresar el tipo de verificacion de revocación.");
            this.certParams = certParams;
        }

        /// <summary>
        /// Metodo que verifica si el certificado es válido
        /// </summary>
        /// <returns></returns>
        public X509Certificate2 verify()
        {
            // Both values keep the "CN=" prefix; the subject CN goes to the CRL manager and the
            // issuer CN is the key for the CRL lookup.
            string CN = getCNFromCertificate(cert.Subject);
            string CNEmisor = getCNFromCertificate(cert.IssuerName.Name);

            // Runs before the chain check, so an expired or not-yet-valid certificate fails with
            // the date message even when its chain is also bad.
            verifyDate(cert, certParams.RevocationVerify.Calendar);

            X509Certificate2[] certChain = null;

            try
            {
                // Holds at most the certificate and its direct issuer; the last element is the
                // issuer handed to the OCSP query.
                certChain = verifyCA(cert, "VC14");
            }
            catch (VerifyCertificateException e)
            {
                // Rethrown unchanged, so no revocation check runs when the chain cannot be built.
                throw;

            }

            certBouncy = Utils.GetBouncyCastleCertificate(cert);

            // The verifier type is compared as a string with the VerifyType constants; any other
            // value reaches the final else and throws.
            if (certParams.RevocationVerify.VerifierType.Equals(VerifyType.OCSP_ONLY))
            {
                this.verifyOCSP(certBouncy, certChain, certParams.RevocationVerify.OscpServer, certParams.RevocationVerify.Calendar);
            }
            else if (certParams.RevocationVerify.VerifierType.Equals(VerifyType.CRL_ONLY))
            {
                // The CRL manager receives a one-element array holding only the certificate being
                // checked.
                X509Certificate2[] certificate = { cert };
                this.downloadCRL(certificate, certParams.RevocationVerify.CrlAccess, certParams.RevocationVerify.CrlPathDirectory,
                        CN);
                Org.BouncyCastle.X509.X509Crl crlEncontrado = this.getCrlCertificate(CNEmisor);
                this.verifyCertificateAgainstCrl(crlEncontrado, certBouncy, certParams.RevocationVerify.Calendar);
            }
            else if (certParams.RevocationVerify.VerifierType.Equals(VerifyType.OCSP_CRL))
            {
                try
                {
                    this.verifyOCSP(certBouncy, certChain, certParams.RevocationVerify.OscpServer, certParams.RevocationVerify.Calendar);
                }
                catch (VerifyCertificateException e)
                {
                    // A revocation found by OCSP is final and is rethrown; any other OCSP failure,
                    // such as no URL, a query error or an unknown status, falls back to the CRL
                    // check. The test matches message text, so it depends on getMessage returning
                    // the same text now as when the error was thrown.
                    if (e.Message.Contains(VerifyCertificateException.getMessage("VC07")))
                    {
                        throw e;
                    }
                    else
                    {
                        X509Certificate2[] certificate = { cert };
                        this.downloadCRL(certificate, certParams.RevocationVerify.CrlAccess,
                                certParams.RevocationVerify.CrlPathDirectory, CN);
                        Org.BouncyCastle.X509.X509Crl crlEncontrado = this.getCrlCertificate(CNEmisor);
                        this.verifyCertificateAgainstCrl(crlEncontrado, certBouncy, certParams.RevocationVerify.Calendar);
                    }
                }
            }
            else if (certParams.RevocationVerify.VerifierType.Equals(VerifyType.CRL_OCSP))
            {
                try
                {
                    X509Certificate2[] certificate = { cert };
                    this.downloadCRL(certificate, certParams.RevocationVerify.CrlAccess,
                            certParams.RevocationVerify.CrlPathDirectory, CN);
                    Org.BouncyCastle.X509.X509Crl crlEncontrado = this.getCrlCertificate(CNEmisor);
                    this.verifyCertificateAgainstCrl(crlEncontrado, certBouncy, certParams.RevocationVerify.Calendar);
                }
                catch (VerifyCertificateException e)
                {
                    // Mirror of the OCSP_CRL branch: a revocation found in the CRL stops here,
                    // while any other VerifyCertificateException from the CRL steps, such as no
                    // CRL for the issuer or an outdated CRL, falls back to OCSP.
                    if (e.Message.Contains(VerifyCertificateException.getMessage("VC07")))
                    {
                        throw e;
                    }
                    else
                    {
                        this.verifyOCSP(certBouncy, certChain, certParams.RevocationVerify.OscpServer,
                                certParams.RevocationVerify.Calendar);
                    }
                }
            }
            else
            {
                throw new VerifyCertificateException("No ha seleccionado ningún tipo de verificación correcto.");
                
            }
            // Returns the same certificate instance on success; failure is signalled only by
            // exceptions.
            return cert;
        }

        /// <summary>
        /// Splits the DN on commas and returns the first trimmed part that starts with "CN=",
        /// prefix included; for "CN=Example, O=Org" it returns "CN=Example". Returns an empty
        /// string when no part matches.
        /// </summary>
        private String getCNFromCertificate(String subjectDN)
        {
            String[] dnParts = subjectDN.Split(',');
            for (int i = 0; i < dnParts.Length; i++)
            {
                if (dnParts[i].Trim().StartsWith("CN="))
                {
                    return dnParts[i].Trim();
                }
            }
            return "";
        }

        /**
	 * Metodo que valida la cadena de certificacion de un certificado.
	 *
	 * @param certificate Certificado.
	 * @return Certificado.
	 * @throws VerifyCertificateException Exception del Servicio.
	 */
        private X509Certificate2[] verifyCA(X509Certificate2 cert, String codeError)
        {
            // Platform revocation checking is off, leaving revocation to the OCSP and CRL branches
            // in verify; the chain is judged at the configured date rather than the current time.
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationTime = certParams.RevocationVerify.Calendar;

            // Any build failure throws with the caller's code, which verify passes as VC14.
            if (!chain.Build(cert))
                throw new VerifyCertificateException(VerifyCertificateException.getMessage(codeError));

            List<X509Certificate2> certList = new List<X509Certificate2>();
            int counter = 0;
            foreach (X509ChainElement actual in chain.ChainElements)
            {
                // Keeps only the first two chain elements, the leaf and its issuer; for a
                // self-signed certificate the array has one element, so the OCSP issuer is the
                // certificate itself.
                if (counter == 2)
                {
                    break;
                }
                certList.Add(actual.Certificate);
                counter += 1;
            }

            return certList.ToArray();
        }

        /// <summary>
        /// Both bounds are inclusive: a check date equal to NotBefore or NotAfter passes, while one
        /// earlier or later throws the same message with the date appended.
        /// </summary>
        private void verifyDate(X509Certificate2 cert, DateTime calendar)
        {

            //verificacion fecha
            if (calendar.CompareTo(cert.NotAfter) > 0)
                throw new VerifyCertificateException(VerifyCertificateException.getMessage("VC06") + " " + Utils.dateToString(calendar));

            if (calendar.CompareTo(cert.NotBefore) < 0)
                throw new VerifyCertificateException(VerifyCertificateException.getMessage("VC06") + " " + Utils.dateToString(calendar));

        }

        /// <summary>
        /// Metodo que permite descargar la crl 
        /// </summary>
        /// <param name="certificateChain"></param>
        /// <param name="downloadType"></param>
        /// <param name="rutaCrl"></param>
        /// <param name="cnName"></param>
        private void downloadCRL(X509Certificate2[] certificateChain, String downloadType, String rutaCrl, String cnName)
        {
            // Replaces crls with what the manager loads, so each call discards CRLs from an
            // earlier call.
            CRLManager crlManager = new CRLManager(certificateChain, downloadType, rutaCrl, cnName);
            crls = crlManager.loadCRL();
        }

        /// <summary>
        /// Metodo que obtiene la crl 
        /// </summary>
        /// <param name="issuerDN"></param>
        /// <returns></returns>
        /// <throws>VerifyCertificateException</throws>
        private Org.BouncyCastle.X509.X509Crl getCrlCertificate(String issuerDN)
        {
            // Throws when no CRL is stored under the issuer CN; in the CRL_OCSP order this failure
            // makes verify fall back to OCSP.
            if (crls.ContainsKey(issuerDN))
            {
                return crls[issuerDN];
            }
            else
                throw new VerifyCertificateException(VerifyCertificateException.getMessage("VC11"));
        }

        /// <summary>
        /// Metodo que valida si el cerificado ha sido revocado
        /// </summary>
        /// <param name="crl"></param>
        /// <param name="certBouncy"></param>
        /// <param name="calendar"></param>
        /// <throws>VerifyCertificateException</throws>
        private void verifyCertificateAgainstCrl(Org.BouncyCastle.X509.X509Crl crl, Org.BouncyCastle.X509.X509Certificate certBouncy, DateTime calendar)
        {
            //Validacion de la vigencia de la crl
            if (crl.NextUpdate.Value.CompareTo(calendar.ToUniversalTime()) > 0)
            {
                //Validacion del estado del certificado
                X509CrlEntry x509CrlEntry = crl.GetRevokedCertificate(certBouncy.SerialNumber);
                // A serial number absent from the CRL means the certificate is not revoked.
                if (x509CrlEntry != null)
                {
                    // A revocation counts only if the check date is after the revocation date, so
                    // a certificate revoked after a signature's timestamp still passes when that
                    // timestamp is the check date.
                    if (calendar.ToUniversalTime().CompareTo(x509CrlEntry.RevocationDate) > 0)
                    {
                        throw new VerifyCertificateException(VerifyCertificateException.getMessage("VC07")
                            + Utils.dateToString(x509CrlEntry.RevocationDate));
                    }
                }
            }
            else
            {
                // Reached when NextUpdate is not after the check date in UTC, that is, the CRL was
                // already due for renewal at the check date.
                throw new VerifyCertificateException(VerifyCertificateException.getMessage("VC17") +
                    " La fecha de actualización era: " + Utils.dateToString(crl.NextUpdate.Value));
            }

        }

        /// <summary>
        /// Queries OCSP for certBouncy with the last chain element as issuer; it throws for a
        /// revocation dated before the check date or for an unknown status, and any other status
        /// returns normally.
        /// </summary>
        private void verifyOCSP(Org.BouncyCastle.X509.X509Certificate certBouncy, X509Certificate2[] certChain, String ocspUrl, DateTime calendar)
        {
            OcspClient ocspClient = new OcspClient();
            String servicioOCSP = "";

            // A configured OCSP server overrides the certificate's own; otherwise the first OCSP
            // URL from its Authority Information Access extension is used.
            if (ocspUrl != null && ocspUrl.Length > 0)
            {
                servicioOCSP = ocspUrl;
            }
            else
            {
                List<String> ocspUrls = null;
                try
                {
                    ocspUrls = OcspClient.GetAuthorityInformationAccessOcspUrl(certBouncy);
                }
                catch (Exception e)
                {
                    // A failure to read the extension and the lack of any URL give the same
                    // message.
                    throw new VerifyCertificateException(VerifyCertificateException.getMessage("VC18"));
                }

                if (ocspUrls != null && ocspUrls.Count > 0)
                {
                    servicioOCSP = ocspUrls[0];
                }
                else
                {
                    throw new VerifyCertificateException(VerifyCertificateException.getMessage("VC18"));
                }
            }
            CertificateStatus result = CertificateStatus.Unknown;

            try
            {
                result = ocspClient.Query(certBouncy, Utils.GetBouncyCastleCertificate(certChain[certChain.Length - 1]),
                    servicioOCSP);
            }
            catch (Exception e)
            {
                // Query and response errors are wrapped with the URL appended, and the OCSP_CRL
                // order then falls back to the CRL check.
                throw new VerifyCertificateException(
                        VerifyCertificateException.getMessage("VC20") + " " + servicioOCSP);
            }

            if (result == CertificateStatus.Revoked)
            {
                // Same rule as for CRLs: only a revocation date earlier than the check date in UTC
                // fails the certificate.
                if (calendar.ToUniversalTime() > ocspClient.RevokedDate)
                {

                    throw new VerifyCertificateException(
                            VerifyCertificateException.getMessage("VC07")
                            +Utils.dateToString(ocspClient.RevokedDate));
                }

            }
            else if (result == CertificateStatus.Unknown)
            {
                // An unknown status is an error, which the OCSP_CRL order turns into a CRL
                // fallback.
                throw new VerifyCertificateException(VerifyCertificateException.getMessage("VC19"));
            }

        }

    }
}

/*
 * Tests the certificate verifier from VerifyCertificatesFactory against the TestCA fixtures:
 * certificates, CRL folders and revocation settings. The Verify helper wraps an X509 certificate.
 * Fails and InitFails catch the exception that verify or GetVerifier must throw and return its
 * text. The tests match that text against VerifyCertificateException.getMessage codes or words
 * such as revocado. The cases cover PKCS#12 loading, CRL and OCSP revocation, fallback between
 * sources, the trust chain, dates and bad configuration.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.verify.certificates;
using co.com.lorvoro.verify.certificates.exception;
using co.com.lorvoro.verify.certificates.revocation;
using NUnit.Framework;

namespace co.com.lorvoro.tests
{
    [TestFixture]
    public class CertificatesTest
    {
        /// <summary>
        /// When calendar is given, it replaces the Calendar on the settings from TestCA.Revocation,
        /// so the certificate is judged at that moment instead.
        /// </summary>
        private static X509Certificate2 Verify(string mode, string crlFolder, X509Certificate2 certificate, string ocsp = "", DateTime? calendar = null)
        {
            CertificateParameters parameters = new CertificateParameters();
            parameters.CertificateX509 = certificate;
            parameters.RevocationVerify = TestCA.Revocation(mode, crlFolder, ocsp);
            if (calendar != null)
                parameters.RevocationVerify.Calendar = calendar.Value;
            return VerifyCertificatesFactory.GetVerifier(VerifyCertificatesFactory.certificateFromFileX509, parameters).verify();
        }

        /// <summary>
        /// Fails the test when verify returns normally or throws an exception of another type.
        /// </summary>
        private static string Fails(string mode, string crlFolder, X509Certificate2 certificate, string ocsp = "")
        {
            return Assert.Throws<VerifyCertificateException>(() => Verify(mode, crlFolder, certificate, ocsp)).Message;
        }

        /// <summary>
        /// Catches errors from GetVerifier itself, before any verify call is reached.
        /// </summary>
        private static string InitFails(string type, CertificateParameters parameters)
        {
            return Assert.Throws<VerifyCertificateInitException>(() => VerifyCertificatesFactory.GetVerifier(type, parameters)).Message;
        }

        [Test]
        public void CertificadoBuenoDesdeBytesPKCS12()
        {
            CertificateParameters parameters = new CertificateParameters();
            // The export password must match PasswordCertificatePKCS12 for the bytes to load.
            parameters.BytesCertificatePKCS12 = TestCA.Good.Export(X509ContentType.Pkcs12, "clave");
            parameters.PasswordCertificatePKCS12 = "clave";
            parameters.RevocationVerify = TestCA.Revocation(VerifyType.CRL_ONLY, TestCA.CrlFolder);

            X509Certificate2 certificate = VerifyCertificatesFactory.GetVerifier(VerifyCertificatesFactory.certificateFromFileBytes, parameters).verify();

            Assert.AreEqual(TestCA.Good.Thumbprint, certificate.Thumbprint);
        }

        [Test]
        public void RevocacionPorCRL()
        {
            StringAssert.Contains("revocado", Fails(VerifyType.CRL_ONLY, TestCA.CrlFolder, TestCA.Revoked));
            // StartsWith allows more text after the VC17 message, while the empty-folder case must
            // equal the VC11 text exactly.
            StringAssert.StartsWith(VerifyCertificateException.getMessage("VC17"), Fails(VerifyType.CRL_ONLY, TestCA.StaleCrlFolder, TestCA.Good));
            Assert.AreEqual(VerifyCertificateException.getMessage("VC11"), Fails(VerifyType.CRL_ONLY, TestCA.EmptyFolder, TestCA.Good));
        }

        [Test]
        public void RevocacionPorOCSPDeLaAIA()
        {
            // No OCSP address is given here, so the test relies on the address in the
            // certificate's AIA extension.
            Assert.AreEqual(TestCA.Good, Verify(VerifyType.OCSP_ONLY, "", TestCA.Good));
            StringAssert.Contains("revocado", Fails(VerifyType.OCSP_ONLY, "", TestCA.Revoked));
        }

        [Test]
        public void LaSegundaFuenteDecideCuandoLaPrimeraFalla()
        {
            // OCSP_CRL with the OCSP service unreachable: the CRL finds the revocation.
            StringAssert.Contains("revocado", Fails(VerifyType.OCSP_CRL, TestCA.CrlFolder, TestCA.Revoked, "http://127.0.0.1:1/"));
            // CRL_OCSP without a CRL: the OCSP service decides.
            StringAssert.Contains("revocado", Fails(VerifyType.CRL_OCSP, TestCA.EmptyFolder, TestCA.Revoked));
        }

        [Test]
        public void CadenaDeConfianzaYFechas()
        {
            StringAssert.Contains("confianza", Fails(VerifyType.CRL_ONLY, TestCA.CrlFolder, TestCA.Untrusted));
            StringAssert.StartsWith(VerifyCertificateException.getMessage("VC06"), Fails(VerifyType.CRL_ONLY, TestCA.CrlFolder, TestCA.Expired));

            // At a date when it was still valid, the expired certificate passes, chain included.
            Assert.AreEqual(TestCA.Expired, Verify(VerifyType.CRL_ONLY, TestCA.CrlFolder, TestCA.Expired, "", DateTime.Now.AddDays(-20)));
        }

        [Test]
        public void ErroresDeConfiguracion()
        {
            CertificateParameters parameters = new CertificateParameters();
            parameters.RevocationVerify = TestCA.Revocation(VerifyType.CRL_ONLY, TestCA.CrlFolder);
            // With no certificate input set, each factory key reports its own missing-input code:
            // VC03, VC04 or VC05.
            Assert.AreEqual(VerifyCertificateException.getMessage("VC03"), InitFails(VerifyCertificatesFactory.certificateFromFileBytes, parameters));
            Assert.AreEqual(VerifyCertificateException.getMessage("VC04"), InitFails(VerifyCertificatesFactory.certificateFromFilePath, parameters));
            Assert.AreEqual(VerifyCertificateException.getMessage("VC05"), InitFails(VerifyCertificatesFactory.certificateFromFileX509, parameters));

            parameters.BytesCertificatePKCS12 = TestCA.Good.Export(X509ContentType.Pkcs12, "clave");
            parameters.PasswordCertificatePKCS12 = "otra";
            // GetVerifier reports a wrong PKCS#12 password as VC01.
            Assert.AreEqual(VerifyCertificateException.getMessage("VC01"), InitFails(VerifyCertificatesFactory.certificateFromFileBytes, parameters));

            parameters.RevocationVerify = null;
            // For a missing RevocationVerify only the exception type is asserted, and its message
            // is not checked.
            InitFails(VerifyCertificatesFactory.certificateFromFileBytes, parameters);
        }
    }
}

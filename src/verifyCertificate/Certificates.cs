/*
 * Runs the certificate verifiers end to end on PKCS#12 files under
 * ..\..\test\resources\certificates. Each file is loaded as bytes and passed to
 * VerifyCertificatesFactory with the certificateFromFileBytes choice and a RevocationVerify built
 * for one of the CRL_OCSP, CRL_ONLY or OCSP_ONLY modes. Every test goes through two phases in
 * order: building the verifier, where a VerifyCertificateInitException fails the test, then
 * calling verify. At that point the test expects either no exception or a
 * VerifyCertificateException whose message holds a Spanish keyword. Results depend on the
 * certificate files and folders on the machine and on DateTime.Now, passed as RevocationVerify's
 * second argument.
 */
using System;
using System.IO;
using System.Linq;
using co.com.lorvoro.verify.certificates;
using co.com.lorvoro.verify.certificates.exception;
using co.com.lorvoro.verify.certificates.revocation;
using NUnit.Framework;

namespace co.com.lorvoro.verifyCertificate
{
    [TestFixture]
    public class Certificates
    {
        [Test]
        public void CertificadoPruebasBueno()
        {
            var cetificateParam = new CertificateParameters();
            // The path is relative to the runner's working directory, two levels up, so the test
            // fails at this read when run from another folder.
            var bytesCerts = File.ReadAllBytes(@"..\..\test\resources\certificates\certificadoVencidoSinCupo.p12");
            cetificateParam.BytesCertificatePKCS12 = bytesCerts;
            cetificateParam.PasswordCertificatePKCS12 = "Password1";

            // Only this test uses the normal subfolder; the other tests share C:/temp/crl itself.
            String crlTempFilePath = "C:/temp/crl/normal";
            // Only this test uses CRL_OCSP. The CRL_ONLY tests pass an OCSP URL too, while the
            // OCSP_ONLY tests pass null.
            RevocationVerify revocationValidation = new RevocationVerify(VerifyType.CRL_OCSP, DateTime.Now, crlTempFilePath, "http://ocspdemo.example");
            cetificateParam.RevocationVerify = revocationValidation;
         
            VerifyCertificate verifyCertificate = null;
            try
            {
                // Bad parameters surface in this first phase, so the catch fails the test with the
                // init message before verify is reached.
                verifyCertificate = VerifyCertificatesFactory.GetVerifier(VerifyCertificatesFactory.certificateFromFileBytes, cetificateParam);
            }
            catch (VerifyCertificateInitException ex) //This exception occurs when a error about parameters okay, first you need to fix this
            {
                Assert.Fail(ex.Message);
                // Assert.Fail throws in NUnit, so this return is never reached; it only shows that
                // verify is not called on a null verifier.
                return;
            }
            try
            {
               // This test expects no exception. A VerifyCertificateException fails it with the
               // verifier's message, and any other exception type fails it as an error.
               verifyCertificate.verify();
            }
            catch (VerifyCertificateException ex) //This exception indicates the certificate its revoked or something as above..
            {
                Assert.Fail(ex.Message);
            }
        }

        [Test]
        public void CertificadoRevocado()
        {
            var cetificateParam = new CertificateParameters();
            var bytesCerts = File.ReadAllBytes(@"..\..\test\resources\certificates\certificado_z49DRX3b.p12");
            cetificateParam.BytesCertificatePKCS12 = bytesCerts;
            cetificateParam.PasswordCertificatePKCS12 = "z49DRX3b";

            // The CRL tests share this folder with the OCSP_ONLY tests, which also pass the path.
            String crlTempFilePath = "C:/temp/crl";

            RevocationVerify revocationValidation = new RevocationVerify(VerifyType.CRL_ONLY, DateTime.Now, crlTempFilePath, "http://ocspdemo.example");
            cetificateParam.RevocationVerify = revocationValidation;

            VerifyCertificate verifyCertificate = null;
            try
            {
                verifyCertificate = VerifyCertificatesFactory.GetVerifier(VerifyCertificatesFactory.certificateFromFileBytes, cetificateParam);
            }
            catch (VerifyCertificateInitException ex) //This exception occurs when a error about parameters okay, first you need to fix this
            {
                Assert.Fail(ex.Message);
                return;
            }
            try
            {
                verifyCertificate.verify();
                // Runs only if verify returns normally. Assert.Fail throws an AssertionException,
                // which the catch below does not take, so an accepted certificate fails the test.
                Assert.Fail("El certificado revocado fue aceptado.");
            }
            catch (VerifyCertificateException ex) //This exception indicates the certificate its revoked or something as above..
            {
                // Only the message is matched, by the word revocado; a VerifyCertificateException
                // raised for any other reason fails this assertion.
                Assert.IsTrue(ex.Message.Contains("revocado"));
            }
        }

        [Test]
        public void CertificadoRevocadoPruebas()
        {
            var cetificateParam = new CertificateParameters();
            var bytesCerts = File.ReadAllBytes(@"..\..\test\resources\certificates\USER2_USER2_Password1.p12");
            cetificateParam.BytesCertificatePKCS12 = bytesCerts;
            cetificateParam.PasswordCertificatePKCS12 = "Password1";

            String crlTempFilePath = "C:/temp/crl";

            RevocationVerify revocationValidation = new RevocationVerify(VerifyType.CRL_ONLY, DateTime.Now, crlTempFilePath, "http://ocspdemo.example");
            cetificateParam.RevocationVerify = revocationValidation;

            VerifyCertificate verifyCertificate = null;
            try
            {
                verifyCertificate = VerifyCertificatesFactory.GetVerifier(VerifyCertificatesFactory.certificateFromFileBytes, cetificateParam);
            }
            catch (VerifyCertificateInitException ex) //This exception occurs when a error about parameters okay, first you need to fix this
            {
                Assert.Fail(ex.Message);
                return;
            }
            try
            {
                verifyCertificate.verify();
                Assert.Fail("El certificado revocado fue aceptado.");
            }
            catch (VerifyCertificateException ex) //This exception indicates the certificate its revoked or something as above..
            {
                Assert.IsTrue(ex.Message.Contains("revocado"));
            }
        }


        [Test]
        public void CertificadoVigenteGSE()
        {
            var cetificateParam = new CertificateParameters();
            var bytesCerts = File.ReadAllBytes(@"..\..\test\resources\certificates\Vigente_gedBd8tiWpU3fURM.p12");
            cetificateParam.BytesCertificatePKCS12 = bytesCerts;
            cetificateParam.PasswordCertificatePKCS12 = "gedBd8tiWpU3fURM";


            String crlTempFilePath = "C:/temp/crl";

            RevocationVerify revocationValidation = new RevocationVerify(VerifyType.OCSP_ONLY, DateTime.Now, crlTempFilePath, null);
            cetificateParam.RevocationVerify = revocationValidation;

            VerifyCertificate verifyCertificate = null;
            try
            {
                verifyCertificate = VerifyCertificatesFactory.GetVerifier(VerifyCertificatesFactory.certificateFromFileBytes, cetificateParam);
            }
            catch (VerifyCertificateInitException ex) //This exception occurs when a error about parameters okay, first you need to fix this
            {
                Assert.Fail(ex.Message);
                return;
            }
            try
            {
                verifyCertificate.verify();
            }
            catch (VerifyCertificateException ex) //This exception indicates the certificate its revoked or something as above..
            {
                Assert.Fail(ex.Message);
            }
        }

        [Test]
        public void CertificadoRevocadoGSE()
        {
            var cetificateParam = new CertificateParameters();
            var bytesCerts = File.ReadAllBytes(@"..\..\test\resources\certificates\Revocado_sLvvliX9NmCFMpMC.p12");
            cetificateParam.BytesCertificatePKCS12 = bytesCerts;
            cetificateParam.PasswordCertificatePKCS12 = "sLvvliX9NmCFMpMC";


            String crlTempFilePath = "C:/temp/crl";

            RevocationVerify revocationValidation = new RevocationVerify(VerifyType.OCSP_ONLY, DateTime.Now, crlTempFilePath, null);
            cetificateParam.RevocationVerify = revocationValidation;

            VerifyCertificate verifyCertificate = null;
            try
            {
                verifyCertificate = VerifyCertificatesFactory.GetVerifier(VerifyCertificatesFactory.certificateFromFileBytes, cetificateParam);
            }
            catch (VerifyCertificateInitException ex) //This exception occurs when a error about parameters okay, first you need to fix this
            {
                Assert.Fail(ex.Message);
                return;
            }
            try
            {
                verifyCertificate.verify();
                Assert.Fail("El certificado revocado fue aceptado.");
            }
            catch (VerifyCertificateException ex) //This exception indicates the certificate its revoked or something as above..
            {
                Assert.IsTrue(ex.Message.Contains("revocado"));
            }
        }

        [Test]
        public void CertificadoConfianzaGSE()
        {
            var cetificateParam = new CertificateParameters();
            var bytesCerts = File.ReadAllBytes(@"..\..\test\resources\certificates\Vencido_IW4ClUzEbGR35F7l.p12");
            cetificateParam.BytesCertificatePKCS12 = bytesCerts;
            cetificateParam.PasswordCertificatePKCS12 = "IW4ClUzEbGR35F7l";


            String crlTempFilePath = "C:/temp/crl";

            RevocationVerify revocationValidation = new RevocationVerify(VerifyType.OCSP_ONLY, DateTime.Now, crlTempFilePath, null);
            cetificateParam.RevocationVerify = revocationValidation;

            VerifyCertificate verifyCertificate = null;
            try
            {
                verifyCertificate = VerifyCertificatesFactory.GetVerifier(VerifyCertificatesFactory.certificateFromFileBytes, cetificateParam);
            }
            catch (VerifyCertificateInitException ex) //This exception occurs when a error about parameters okay, first you need to fix this
            {
                Assert.Fail(ex.Message);
                return;
            }
            try
            {
                verifyCertificate.verify();
                // The message names no reason, because this test accepts only a confianza failure,
                // and any normal return fails it.
                Assert.Fail("El certificado fue aceptado.");
            }
            catch (VerifyCertificateException ex) //This exception indicates the certificate its revoked or something as above..
            {
                // A revocado message, or any other message without confianza, fails this assertion
                // even though verify threw.
                Assert.IsTrue(ex.Message.Contains("confianza"));
            }
        }
    }
}

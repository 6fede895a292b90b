/*
 * Verifies detached PKCS#7 signatures under NUnit. The signed content and its signature are read
 * into two separate byte arrays, SignedContentDetached and DocumentSigned, and a RevocationVerify
 * is attached. The PKCS7DetachedFile verifier is then fetched from VerifySignFactory, and the
 * isExito flag returned by verifyDocument(true) decides the outcome.
 */
using System;
using NUnit.Framework;
using System.IO;
using Console = System.Console;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.verify.signatures;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.commons;

namespace co.com.lorvoro.verifyPkcs7
{
    [TestFixture]
    public class Detached
    {

        /// <summary>
        /// Uses CRL_OCSP with both a CRL folder and an OCSP address. On failure Assert.Fail throws
        /// AssertionException on the first message, so only that message is reported.
        /// </summary>
        [Test]
        private static void Main1()
        {
            co.com.lorvoro.verify.signatures.SignParameters signParameters = new co.com.lorvoro.verify.signatures.SignParameters();

            // Content and signature come from two files, with the signature stored beside the
            // content under a .p7m suffix.
            signParameters.SignedContentDetached = File.ReadAllBytes(@"C:\Users\usuario.prueba\Desktop\prueba\prueba0.vdi");
            signParameters.DocumentSigned = File.ReadAllBytes(@"C:\Users\usuario.prueba\Desktop\prueba\prueba0.vdi.p7m");
            co.com.lorvoro.verify.certificates.revocation.RevocationVerify revocationVerify = new co.com.lorvoro.verify.certificates.revocation.RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_OCSP, DateTime.Now, @"C:/CRL/crl", @"http://ocsp.firmas.example");
            signParameters.RevocationValidation = (revocationVerify);
            co.com.lorvoro.verify.signatures.VerifySign verifyPKCS7 = co.com.lorvoro.verify.signatures.VerifySignFactory.GetVerifier(co.com.lorvoro.verify.signatures.VerifySignFactory.PKCS7DetachedFile, signParameters);
            co.com.lorvoro.commons.response.ProcessResponseVerify processResponseVerify = verifyPKCS7.verifyDocument(true);

            if (!processResponseVerify.isExito())
            {
                foreach (co.com.lorvoro.commons.MessageResponse mensaje in processResponseVerify.getMessageResponse())
                {
                    Assert.Fail(mensaje.getMensaje());
                    System.Console.WriteLine(mensaje.getMensaje());
                }
            }
            else
            {
                Assert.IsTrue(true);
            }
            System.Console.WriteLine("*** FIN ***");
            // Reached on success, where Console.Read blocks until input arrives.
            System.Console.Read();
        }

        /// <summary>
        /// Expects the integrity-failure sample to fail: a success result hits Assert.Fail, while
        /// any failure result passes.
        /// </summary>
        [Test]
        public void FirmaFallaIntegridad()
        {
            co.com.lorvoro.verify.signatures.SignParameters signParameters = new co.com.lorvoro.verify.signatures.SignParameters();

            signParameters.SignedContentDetached = File.ReadAllBytes(@"..\..\test\resources\pkcs7\detached\archivo.xls");
            signParameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pkcs7\detached\archivo.xls.p7m");
            // Passes null for the CRL folder alongside OCSP_ONLY, leaving the OCSP address as the
            // only revocation source given.
            co.com.lorvoro.verify.certificates.revocation.RevocationVerify revocationVerify = new co.com.lorvoro.verify.certificates.revocation.RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.OCSP_ONLY, DateTime.Now, null, @"http://ocsp.firmas.example");
            signParameters.RevocationValidation = (revocationVerify);
            // PKCS7DetachedFile selects the detached verifier; the attached cases use
            // PKCS7AttachedFile with the same parameters type.
            co.com.lorvoro.verify.signatures.VerifySign verifyPKCS7 = co.com.lorvoro.verify.signatures.VerifySignFactory.GetVerifier(co.com.lorvoro.verify.signatures.VerifySignFactory.PKCS7DetachedFile, signParameters);
            co.com.lorvoro.commons.response.ProcessResponseVerify processResponseVerify = verifyPKCS7.verifyDocument(true);
            if (!processResponseVerify.isExito())
                foreach (co.com.lorvoro.commons.MessageResponse mensaje in processResponseVerify.getMessageResponse())
                {
                    Assert.IsTrue(true, mensaje.getMensaje());
                }
            else Assert.Fail("El documento tiene fallas de integridad.");
        }
    }
}

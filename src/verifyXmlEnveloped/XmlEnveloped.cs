/*
 * Runs the XML enveloped-signature verifier under NUnit over sample XML files, expecting some to
 * verify and others to fail. Each test reads its file into SignParameters.DocumentSigned and
 * attaches a CRL_ONLY RevocationVerify with the current time, a CRL folder and an OCSP address. It
 * then gets the XmlEnvelopedFile verifier from VerifySignFactory and calls verifyDocument(true).
 * Valid-file tests fail with the first message when isExito is false; invalid-file tests fail only
 * when verification succeeds.
 */
using System;
using Console = System.Console;
using File = System.IO.File;
using Path = System.IO.Path;

using FA = NUnit.Framework.Assert;
using C = System.Console;
using NUnit.Framework;

using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.verify.signatures;
using co.com.lorvoro.commons.response;

namespace co.com.lorvoro.verifyXmlEnveloped
{
    [TestFixture]
    public class XmlEnveloped
    {
        [Test]
        public void FirmaValida()
        {
            SignParameters signParameters = new SignParameters();
            // The relative path is resolved against the test run's working directory, two folders
            // up, so every test here depends on that directory layout.
            String filePath = @"..\..\test\resources\XmlEnveloped\testXmlEnveloped.xml";
            signParameters.DocumentSigned=File.ReadAllBytes(filePath);
            // The same CRL_ONLY settings appear in every test of this class; only the sample file
            // differs between them.
            var verifyTypeRevocacion = new RevocationVerify(VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", @"http://ocsp.firmas.example");
            signParameters.RevocationValidation = (verifyTypeRevocacion);
            // XmlEnvelopedFile picks the enveloped XML verifier for these parameters.
            VerifySign verifyEnveloped = VerifySignFactory.GetVerifier(VerifySignFactory.XmlEnvelopedFile, signParameters);
            // verifyDocument returns a ProcessResponseVerify whose isExito flag drives the branch
            // below.
            ProcessResponseVerify processResponseVerify = verifyEnveloped.verifyDocument(true);
            if (!processResponseVerify.isExito())
            {
                foreach (var mensaje in processResponseVerify.getMessageResponse())
                {
                    // Assert.Fail throws AssertionException, so only the first message is reported
                    // and the loop goes no further.
                    Assert.Fail(mensaje.getMensaje());
                }
            }
            else
            {
                Assert.IsTrue(true);
            }
        }

        /// <summary>
        /// Expects this sample to fail verification: any failure result passes, and a success
        /// result reaches Assert.Fail below.
        /// </summary>
        [Test]
        public void FirmaInvalidaIntegridad()
        {
            SignParameters signParameters = new SignParameters();
            String filePath = @"..\..\test\resources\XmlEnveloped\ejemplo_firmada_enveloped_fail.xml";
            signParameters.DocumentSigned = File.ReadAllBytes(filePath);
            var verifyTypeRevocacion = new RevocationVerify(VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", @"http://ocsp.firmas.example");
            signParameters.RevocationValidation = (verifyTypeRevocacion);
            VerifySign verifyEnveloped = VerifySignFactory.GetVerifier(VerifySignFactory.XmlEnvelopedFile, signParameters);
            ProcessResponseVerify processResponseVerify = verifyEnveloped.verifyDocument(true);
            if (!processResponseVerify.isExito())
            {
                foreach (var mensaje in processResponseVerify.getMessageResponse())
                {
                    // Assert.IsTrue(true, ...) always passes, so each message is carried only as
                    // assertion text.
                    Assert.IsTrue(true, mensaje.getMensaje());
                }
            }
            else
            {
                Assert.Fail("El documento tiene firmas inválidas.");
            }
        }

        /// <summary>
        /// Also expects failure, from a sample whose name lacks the fail suffix; a success result
        /// fails the test.
        /// </summary>
        [Test]
        public void FirmaInvalidaIntegridad2()
        {

            SignParameters signParameters = new SignParameters();
            String filePath = @"..\..\test\resources\XmlEnveloped\ejemplo_firmada_enveloped.xml";
            signParameters.DocumentSigned = File.ReadAllBytes(filePath);
            var verifyTypeRevocacion = new RevocationVerify(VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", @"http://ocsp.firmas.example");
            signParameters.RevocationValidation = (verifyTypeRevocacion);
            VerifySign verifyEnveloped = VerifySignFactory.GetVerifier(VerifySignFactory.XmlEnvelopedFile, signParameters);
            ProcessResponseVerify processResponseVerify = verifyEnveloped.verifyDocument(true);
            if (!processResponseVerify.isExito())
            {
                foreach (var mensaje in processResponseVerify.getMessageResponse())
                {
                    Assert.IsTrue(true, mensaje.getMensaje());
                }
            }
            else
            {
                Assert.Fail("El documento tiene firmas inválidas.");
            }
        }

        /// <summary>
        /// Expects ArchivoFirmadoEnveloped.xml to verify; the first message of a failure becomes
        /// the failure text.
        /// </summary>
        [Test]
        public void FirmaValida2()
        {

            SignParameters signParameters = new SignParameters();
            String filePath = @"..\..\test\resources\XmlEnveloped\ArchivoFirmadoEnveloped.xml";
            signParameters.DocumentSigned = File.ReadAllBytes(filePath);
            var verifyTypeRevocacion = new RevocationVerify(VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", @"http://ocsp.firmas.example");
            signParameters.RevocationValidation = (verifyTypeRevocacion);
            VerifySign verifyEnveloped = VerifySignFactory.GetVerifier(VerifySignFactory.XmlEnvelopedFile, signParameters);
            ProcessResponseVerify processResponseVerify = verifyEnveloped.verifyDocument(true);
            if (!processResponseVerify.isExito())
            {
                foreach (var mensaje in processResponseVerify.getMessageResponse())
                {
                    Assert.Fail(mensaje.getMensaje());
                }
            }
            else
            {
                Assert.IsTrue(true);
            }
        }

        /// <summary>
        /// Expects the signed text sample to verify, with the same failure reporting as
        /// FirmaValida.
        /// </summary>
        [Test]
        public void FirmaValida3()
        {
            SignParameters signParameters = new SignParameters();
            String filePath = @"..\..\test\resources\XmlEnveloped\signedEnveloped.txt.xml";
            signParameters.DocumentSigned = File.ReadAllBytes(filePath);
            var verifyTypeRevocacion = new RevocationVerify(VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", @"http://ocsp.firmas.example");
            signParameters.RevocationValidation = (verifyTypeRevocacion);
            VerifySign verifyEnveloped = VerifySignFactory.GetVerifier(VerifySignFactory.XmlEnvelopedFile, signParameters);
            ProcessResponseVerify processResponseVerify = verifyEnveloped.verifyDocument(true);
            if (!processResponseVerify.isExito())
            {
                foreach (var mensaje in processResponseVerify.getMessageResponse())
                {
                    Assert.Fail(mensaje.getMensaje());
                }
            }
            else
            {
                Assert.IsTrue(true);
            }
        }
    }
}

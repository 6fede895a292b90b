/*
 * Runs the PDF signature verifier against a set of sample files and checks whether each file's
 * overall result is success or failure. Every test follows the same path: read the file bytes into
 * a SignParameters, attach a RevocationVerify built with the current time, ask VerifySignFactory
 * for the PDFFile verifier, call verifyDocument(true) and branch on isExito. The tests share no
 * state, since each builds its own parameters and verifier, so they can run in any order. Six
 * tests expect success and fail on the first returned message. The other six expect a failed
 * result, and two of those also require a specific phrase in every message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using co.com.lorvoro.verify.signatures;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.commons;
using co.com.lorvoro.verify.signatures.model;


namespace co.com.lorvoro.verifyPDF
{
    /// <summary>
    /// MSTest finds this class through TestClass and runs each method marked TestMethod. The
    /// samples are read from paths relative to the process working directory, so the run must start
    /// two levels below the folder that holds test\resources.
    /// </summary>
    [TestClass]
    public class PDFSign
    {
        /// <summary>
        /// Expects verification of an unsigned sample to fail, with every returned message carrying
        /// the phrase checked below.
        /// </summary>
        [TestMethod]
        public void PDFsinFirmas()
        {
            SignParameters parameters = new SignParameters();
            // File.ReadAllBytes throws if the relative path does not resolve from the working
            // directory, which ends the test before any verification runs.
            parameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\PDF\Documento_SinFirmar.pdf");
            // This is the only test built with OCSP_CRL. DateTime.Now is read when the test runs,
            // so the time handed to RevocationVerify differs on every run.
            RevocationVerify validation = new RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.OCSP_CRL, DateTime.Now, @"c:/crl/crl", "null");
            parameters.RevocationValidation = validation;
            // DocumentSigned and RevocationValidation are both set before this call, so the
            // factory receives the parameters already filled and returns the verifier chosen by
            // the PDFFile constant.
            VerifySign ve = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters);
            ProcessResponseVerify response = ve.verifyDocument(true);
            // A failed result is the expected outcome here, and a success sends the test to
            // Assert.Fail.
            if (!response.isExito())
            {
                foreach (MessageResponse mr in response.getMessageResponse() )
                {
                    // Assert.IsTrue throws on the first message that lacks the phrase, so later
                    // messages are not checked. If the list is empty, the loop runs no assertion
                    // and the test passes.
                    Assert.IsTrue(mr.getMensaje().Contains("no tiene firmas digitales"));
                    Console.WriteLine(mr.getMensaje());
                    Console.Read();
                    
                }
            }
            else {
                Assert.Fail("El pdf no tiene firmas.");
                Console.WriteLine();
                Console.Read();
            }
            
        }

        /// <summary>
        /// Expects a failed result whose messages each contain the integrity phrase checked below.
        /// </summary>
        [TestMethod]
        public void PDFfallaIntegridad()
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pdf\mal.pdf");
            // From here on every test uses CRL_ONLY with the same path and final string. The one
            // exception is PDFconFirmaValida, which uses another path and null.
            RevocationVerify validation = new RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", "http://ocsp.example");
            parameters.RevocationValidation = validation;
            VerifySign ve = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters);
            ProcessResponseVerify response = ve.verifyDocument(true);
            if (!response.isExito())
            {
                foreach (MessageResponse mr in response.getMessageResponse() )
                {
                    // As in PDFsinFirmas, the first message missing the phrase throws and ends the
                    // test.
                    Assert.IsTrue(mr.getMensaje().Contains("validación de integridad del documento"));
                }
            }
            else {
                Assert.Fail("El pdf no tiene firmas.");
            }
            
        }
        /// <summary>
        /// Expects the sample to verify with no failure reported.
        /// </summary>
        [TestMethod]
        public void PDFconFirmaValida()
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\PDF\Firmado13.pdf");
            RevocationVerify validation = new RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/crl/crl", null);
            parameters.RevocationValidation = validation;
            VerifySign ve = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters);
            ProcessResponseVerify response = ve.verifyDocument(true);
            
            // Assert.Fail throws, so on a failed result only the first message becomes the test's
            // failure text.
            if (!response.isExito())
            {
                foreach (MessageResponse mr in response.getMessageResponse() )
                {
                    Assert.Fail(mr.getMensaje());
                }
            }
            else {
               // The success branch makes no further checks on the response.
               Assert.IsTrue(true);
            }
            
        }

        /// <summary>
        /// Same success check as PDFconFirmaValida, run on another sample with the shared CRL_ONLY
        /// arguments.
        /// </summary>
        [TestMethod]
        public void PDFconFirmaValida2()
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pdf\persona.pdf");
            RevocationVerify validation = new RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", "http://ocsp.example");
            parameters.RevocationValidation = validation;
            VerifySign ve = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters);
            ProcessResponseVerify response = ve.verifyDocument(true);

            if (!response.isExito())
            {
                foreach (MessageResponse mr in response.getMessageResponse() )
                {
                    Assert.Fail(mr.getMensaje());
                }
            }
            else
            {
                Assert.IsTrue(true);
            }

        }


        /// <summary>
        /// Same success check, run on a third sample.
        /// </summary>
        [TestMethod]
        public void PDFconFirmaValida3()
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pdf\hello_hashedcapi.pdf");
            RevocationVerify validation = new RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", "http://ocsp.example");
            parameters.RevocationValidation = validation;
            VerifySign ve = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters);
            ProcessResponseVerify response = ve.verifyDocument(true);

            if (!response.isExito())
            {
                foreach (MessageResponse mr in response.getMessageResponse() )
                {
                    Assert.Fail(mr.getMensaje());
                }
            }
            else
            {
                Assert.IsTrue(true);
            }

        }
        /// <summary>
        /// Same success check on another sample; PDFconFirmaValida5 repeats it on the file whose
        /// name lacks the trailing digit.
        /// </summary>
        [TestMethod]
        public void PDFconFirmaValida4()
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pdf\documentoOcspEncrustada1.pdf");
            RevocationVerify validation = new RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", "http://ocsp.example");
            parameters.RevocationValidation = validation;
            VerifySign ve = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters);
            ProcessResponseVerify response = ve.verifyDocument(true);

            if (!response.isExito())
            {
                foreach (MessageResponse mr in response.getMessageResponse() )
                {
                    Assert.Fail(mr.getMensaje());
                }
            }
            else
            {
                Assert.IsTrue(true);
            }

        }
        [TestMethod]
        public void PDFconFirmaValida5()
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pdf\documentoOcspEncrustada.pdf");
            RevocationVerify validation = new RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", "http://ocsp.example");
            parameters.RevocationValidation = validation;
            VerifySign ve = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters);
            ProcessResponseVerify response = ve.verifyDocument(true);

            if (!response.isExito())
            {
                foreach (MessageResponse mr in response.getMessageResponse() )
                {
                    Assert.Fail(mr.getMensaje());
                }
            }
            else
            {
                Assert.IsTrue(true);
            }

        }
        /// <summary>
        /// Expects the verifier to report a failure for a co-signed sample, and a successful result
        /// fails the test.
        /// </summary>
        [TestMethod]
        public void PDFconCoFirmaInvalida()
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pdf\CoSignedStamp.pdf");
            RevocationVerify validation = new RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", "http://ocsp.example");
            parameters.RevocationValidation = validation;
            VerifySign ve = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters);
            ProcessResponseVerify response = ve.verifyDocument(true);
           
            if (!response.isExito())
            {
                foreach (MessageResponse mr in response.getMessageResponse() )
                {
                    // The condition is constant, so the outcome is decided by the isExito branch
                    // alone; each message is attached only as assertion text.
                    Assert.IsTrue(true, mr.getMensaje());
                }
            }
            else
            {
                Assert.Fail("El PDf contiene firmas inválidas");
            }
        }

        /// <summary>
        /// Same failure expectation as PDFconCoFirmaInvalida, run on another sample.
        /// </summary>
        [TestMethod]
        public void PDFconCoFirmaInvalidaRevocado()
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pdf\5.pdf");
            RevocationVerify validation = new RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", "http://ocsp.example");
            parameters.RevocationValidation = validation;
            VerifySign ve = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters);
            ProcessResponseVerify response = ve.verifyDocument(true);

            if (!response.isExito())
            {
                foreach (MessageResponse mr in response.getMessageResponse() )
                {
                    Assert.IsTrue(true , mr.getMensaje());
                }
            }
            else
            {
                Assert.Fail("El PDf contiene firmas inválidas");
            }
        }
        /// <summary>
        /// Same failure expectation, and this test also walks the signers returned with the
        /// response.
        /// </summary>
        [TestMethod]
        public void PDFconCoFirmaInvalidaRevocado2()
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pdf\3.pdf");
            RevocationVerify validation = new RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", "http://ocsp.example");
            parameters.RevocationValidation = validation;
            VerifySign ve = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters);
            ProcessResponseVerify response = ve.verifyDocument(true);

            // getSigners is read before the isExito check, so the signer list is fetched whether
            // verification succeeded or not. A null list would throw in the foreach below.
            List<Certificate> certificados = response.getSigners();
            Dictionary<String, byte[]> metadata;
            foreach (Certificate certificado in certificados)
            {
                // Each pass overwrites metadata, so after the loop it holds the last signer's
                // Metadata dictionary, whose keys are strings and whose values are byte arrays.
                metadata = certificado.SignerInformation.Metadata;
            }
            if (!response.isExito())
            {
                foreach (MessageResponse mr in response.getMessageResponse() )
                {
                    Assert.IsTrue(true, mr.getMensaje());
                }
            }
            else
            {
                Assert.Fail("El PDf contiene firmas inválidas");
            }
        }
        /// <summary>
        /// Expects a co-signed sample to verify successfully. On failure, the first message is
        /// reported through Assert.Fail.
        /// </summary>
        [TestMethod]
        public void PDFconCoFirmaValido()
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pdf\2.pdf");
            RevocationVerify validation = new RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", "http://ocsp.example");
            parameters.RevocationValidation = validation;
            VerifySign ve = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters);
            ProcessResponseVerify response = ve.verifyDocument(true);
           
            if (!response.isExito())
            {
                foreach (MessageResponse mr in response.getMessageResponse() )
                {
                    Assert.Fail(mr.getMensaje());
                }
            }
            else
            {
                Assert.IsTrue(true);
            }
        }

        /// <summary>
        /// Expects a failed result for a single sample and, like the other co-signature failure
        /// tests, accepts any message.
        /// </summary>
        [TestMethod]
        public void PDFconFirmaRevocado()
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pdf\1.pdf");
            RevocationVerify validation = new RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", "http://ocsp.example");
            parameters.RevocationValidation = validation;
            VerifySign ve = VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters);
            ProcessResponseVerify response = ve.verifyDocument(true);
            
            if (!response.isExito())
            {
                foreach (MessageResponse mr in response.getMessageResponse() )
                {
                    Assert.IsTrue(true , mr.getMensaje());
                }
            }
            else
            {
                // Reaching this line means the verifier returned success, which this test treats
                // as the failing outcome.
                Assert.Fail("El PDf contiene firmas inválidas");
            }
        }

    }
}

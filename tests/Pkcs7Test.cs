/*
 * Creates CMS (PKCS#7) signatures over a fixed text with the .NET SignedCms API, attached or
 * detached, with or without signed attributes and embedded certificates. They go through the
 * factory's PKCS#7 verifiers with a CRL-only check. Sign produces the encoded bytes, and Verify
 * passes them as byte arrays. VerifyStream instead passes them through temporary files, so the
 * verifier reads from one stream and writes the clear content to another. The tests check the
 * signer name, the recovered content and file name, and the failure codes for tampering, changed
 * detached content, non-CMS input and a signature without the signer's certificate.
 */
using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.verify.signatures;
using NUnit.Framework;

namespace co.com.lorvoro.tests
{
    [TestFixture]
    public class Pkcs7Test
    {
        /// <summary>
        /// The text every signature covers; Detached passes it back as external content, and tests
        /// compare recovered content with it.
        /// </summary>
        private static readonly byte[] content = Encoding.UTF8.GetBytes("Contenido firmado de prueba");

        /// <summary>Without attributes the signature has no signed attributes at all, signing time included.</summary>
        private static byte[] Sign(bool detached, bool attributes = true, X509IncludeOption certificates = X509IncludeOption.ExcludeRoot)
        {
            // The default ContentInfo type is data; with detached true the content is left out of
            // the encoding and must reach the verifier separately.
            SignedCms cms = new SignedCms(new ContentInfo(content), detached);
            // Good carries its private key, so CmsSigner can sign with it.
            CmsSigner signer = new CmsSigner(TestCA.Good);
            // ExcludeRoot embeds the chain minus the root, here only Good itself; None embeds no
            // certificate at all.
            signer.IncludeOption = certificates;
            if (attributes)
            {
                signer.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.Now));
                // This document name is what getOriginalFileName later returns.
                signer.SignedAttributes.Add(new Pkcs9DocumentName("contrato.txt"));
            }
            cms.ComputeSignature(signer);
            return cms.Encode();
        }

        private static ProcessResponseVerify Verify(string type, byte[] signed, byte[] detachedContent = null)
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = signed;
            // Only the detached verifier uses this; it stays null for attached input.
            parameters.SignedContentDetached = detachedContent;
            parameters.RevocationValidation = TestCA.Revocation(VerifyType.CRL_ONLY, TestCA.CrlFolder);
            return VerifySignFactory.GetVerifier(type, parameters).verifyDocument(true);
        }

        [Test]
        public void AttachedDesdeBytes()
        {
            ProcessResponseVerify response = Verify(VerifySignFactory.PKCS7AttachedFile, Sign(false));

            Assert.IsTrue(response.isExito(), TestCA.Messages(response));
            Assert.AreEqual("Firmante Bueno", response.getSigners()[0].SignerInformation.SignerDN.getElement("CN"));
            // The attached content must come back byte for byte.
            CollectionAssert.AreEqual(content, response.getDocumentClear());
            Assert.AreEqual("contrato.txt", response.getOriginalFileName());
        }

        /// <summary>Verifies the signature from a stream; clear receives the content written to the clear stream.</summary>
        private static ProcessResponseVerify VerifyStream(byte[] signed, out byte[] clear)
        {
            string signedPath = Path.GetTempFileName(), clearPath = Path.GetTempFileName();
            File.WriteAllBytes(signedPath, signed);
            SignParameters parameters = new SignParameters();
            parameters.RevocationValidation = TestCA.Revocation(VerifyType.CRL_ONLY, TestCA.CrlFolder);
            ProcessResponseVerify response;
            // The using block disposes the input stream when verification ends, before the clear
            // file is read back.
            using (parameters.DocumentStream = new FileStream(signedPath, FileMode.Open, FileAccess.Read))
            {
                // Whatever the verifier writes here is read back into clear after the block.
                parameters.DocumentClearStream = new FileStream(clearPath, FileMode.Create);
                response = VerifySignFactory.GetVerifier(VerifySignFactory.PKCS7AttachedFile, parameters).verifyDocument(true);
            }
            clear = File.ReadAllBytes(clearPath);
            // Both temporary files are removed once their contents are read.
            File.Delete(signedPath);
            File.Delete(clearPath);
            return response;
        }

        [Test]
        public void AttachedDesdeStream()
        {
            byte[] clear;
            ProcessResponseVerify response = VerifyStream(Sign(false), out clear);

            Assert.IsTrue(response.isExito(), TestCA.Messages(response));
            CollectionAssert.AreEqual(content, clear);
        }

        [Test]
        public void AttachedSinFechaDeFirma()
        {
            ProcessResponseVerify response = Verify(VerifySignFactory.PKCS7AttachedFile, Sign(false, false));
            Assert.IsTrue(response.isExito(), TestCA.Messages(response));
            // Without a document name attribute the verifier falls back to default.dat.
            Assert.AreEqual("default.dat", response.getOriginalFileName());

            byte[] clear;
            // The stream path must also find the signer when the signature has no signed
            // attributes.
            response = VerifyStream(Sign(false, false), out clear);
            Assert.IsTrue(response.isExito(), TestCA.Messages(response));
            Assert.AreEqual("Firmante Bueno", response.getSigners()[0].SignerInformation.SignerDN.getElement("CN"));
        }

        [Test]
        public void Detached()
        {
            ProcessResponseVerify response = Verify(VerifySignFactory.PKCS7DetachedFile, Sign(true), content);

            Assert.IsTrue(response.isExito(), TestCA.Messages(response));
            Assert.AreEqual("Firmante Bueno", response.getSigners()[0].SignerInformation.SignerDN.getElement("CN"));
        }

        [Test]
        public void FallasDeIntegridadYEstructura()
        {
            byte[] attached = Sign(false);
            // The last byte of the DER encoding belongs to the signature value, the final field of
            // the only SignerInfo, so flipping one bit keeps the structure parseable but breaks
            // the signature.
            attached[attached.Length - 1] ^= 1;
            TestCA.AssertFails(Verify(VerifySignFactory.PKCS7AttachedFile, attached), "V250", "Firmante Bueno");
            // The detached signature is checked against different content, so the content digest
            // no longer matches.
            TestCA.AssertFails(Verify(VerifySignFactory.PKCS7DetachedFile, Sign(true), Encoding.UTF8.GetBytes("Contenido cambiado de prueba")), "V350", "Firmante Bueno");
            TestCA.AssertFails(Verify(VerifySignFactory.PKCS7AttachedFile, Encoding.ASCII.GetBytes("esto no es un PKCS7")), "V201");
            // Without the signer's certificate, the stream gives no signer to check.
            byte[] clear;
            // With IncludeOption None the encoding holds no certificate.
            TestCA.AssertFails(VerifyStream(Sign(false, true, X509IncludeOption.None), out clear), "V200");
        }
    }
}

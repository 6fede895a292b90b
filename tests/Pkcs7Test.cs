using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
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
        private static readonly byte[] content = Encoding.UTF8.GetBytes("Contenido firmado de prueba");

        private static byte[] Sign(bool detached)
        {
            SignedCms cms = new SignedCms(new ContentInfo(content), detached);
            CmsSigner signer = new CmsSigner(TestCA.Good);
            signer.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.Now));
            signer.SignedAttributes.Add(new Pkcs9DocumentName("contrato.txt"));
            cms.ComputeSignature(signer);
            return cms.Encode();
        }

        private static ProcessResponseVerify Verify(string type, byte[] signed, byte[] detachedContent = null)
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = signed;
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
            CollectionAssert.AreEqual(content, response.getDocumentClear());
            Assert.AreEqual("contrato.txt", response.getOriginalFileName());
        }

        [Test]
        public void AttachedDesdeStream()
        {
            string signedPath = Path.GetTempFileName(), clearPath = Path.GetTempFileName();
            File.WriteAllBytes(signedPath, Sign(false));
            SignParameters parameters = new SignParameters();
            parameters.RevocationValidation = TestCA.Revocation(VerifyType.CRL_ONLY, TestCA.CrlFolder);
            ProcessResponseVerify response;
            using (parameters.DocumentStream = new FileStream(signedPath, FileMode.Open, FileAccess.Read))
            {
                parameters.DocumentClearStream = new FileStream(clearPath, FileMode.Create);
                response = VerifySignFactory.GetVerifier(VerifySignFactory.PKCS7AttachedFile, parameters).verifyDocument(true);
            }

            Assert.IsTrue(response.isExito(), TestCA.Messages(response));
            CollectionAssert.AreEqual(content, File.ReadAllBytes(clearPath));
            File.Delete(signedPath);
            File.Delete(clearPath);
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
            attached[attached.Length - 1] ^= 1;
            TestCA.AssertFails(Verify(VerifySignFactory.PKCS7AttachedFile, attached), "V250", "Firmante Bueno");
            TestCA.AssertFails(Verify(VerifySignFactory.PKCS7DetachedFile, Sign(true), Encoding.UTF8.GetBytes("Contenido cambiado de prueba")), "V350", "Firmante Bueno");
            TestCA.AssertFails(Verify(VerifySignFactory.PKCS7AttachedFile, Encoding.ASCII.GetBytes("esto no es un PKCS7")), "V201");
        }
    }
}

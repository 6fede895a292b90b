using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.verify.signatures;
using NUnit.Framework;

namespace co.com.lorvoro.tests
{
    [TestFixture]
    public class XmlTest
    {
        private static string Sign(SignedXml signed, Reference reference)
        {
            signed.SigningKey = TestCA.Good.GetRSAPrivateKey();
            signed.AddReference(reference);
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new KeyInfoX509Data(TestCA.Good));
            signed.ComputeSignature();
            return signed.GetXml().OuterXml;
        }

        private static string Enveloped()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<documento><dato>valor original</dato></documento>");
            Reference reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            return document.OuterXml.Replace("</documento>", Sign(new SignedXml(document), reference) + "</documento>");
        }

        private static string Enveloping()
        {
            XmlDocument data = new XmlDocument();
            data.LoadXml("<dato>valor original</dato>");
            SignedXml signed = new SignedXml();
            signed.AddObject(new DataObject("objeto", null, null, data.DocumentElement));
            return Sign(signed, new Reference("#objeto"));
        }

        private static ProcessResponseVerify Verify(string type, string xml)
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = Encoding.UTF8.GetBytes(xml);
            parameters.RevocationValidation = TestCA.Revocation(VerifyType.CRL_ONLY, TestCA.CrlFolder);
            return VerifySignFactory.GetVerifier(type, parameters).verifyDocument(true);
        }

        [TestCase("enveloped")]
        [TestCase("enveloping")]
        public void FirmaXml(string kind)
        {
            ProcessResponseVerify response = kind == "enveloped"
                ? Verify(VerifySignFactory.XmlEnvelopedFile, Enveloped())
                : Verify(VerifySignFactory.XmlEnvelopingFile, Enveloping());

            Assert.IsTrue(response.isExito(), TestCA.Messages(response));
            Assert.AreEqual("Firmante Bueno", response.getSigners()[0].SignerInformation.SignerDN.getElement("CN"));
        }

        [Test]
        public void FallasXml()
        {
            TestCA.AssertFails(Verify(VerifySignFactory.XmlEnvelopedFile, Enveloped().Replace("original", "cambiado")), "V550", "Firmante Bueno");
            TestCA.AssertFails(Verify(VerifySignFactory.XmlEnvelopingFile, Enveloping().Replace("original", "cambiado")), "V650", "Firmante Bueno");
            TestCA.AssertFails(Verify(VerifySignFactory.XmlEnvelopedFile, "<documento><dato>valor</dato></documento>"), "V502");
        }
    }
}

/*
 * Makes XML signatures with the .NET SignedXml API, either enveloped in a small document or
 * enveloping an Object, and checks them through the factory's XML verifiers with a CRL-only check.
 * Sign computes a signature and returns its element as text. Enveloped splices that text into the
 * document just before the closing root tag, while Enveloping returns it as the whole document.
 * The tests cover success in both forms, tampering, an unsigned document, a signature made by a
 * key other than the certificate's, two sibling signatures, and a revoked signature nested inside
 * a good one.
 */
using System.Security.Cryptography;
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
        /// <summary>KeyInfo holds the signer's certificate; with key, the signature is made with that key, which KeyInfo also holds.</summary>
        private static string Sign(SignedXml signed, Reference reference, X509Certificate2 signer = null, RSA key = null)
        {
            signer = signer ?? TestCA.Good;
            // Without key, the certificate's own key signs; with key, the certificate in KeyInfo
            // no longer matches the signing key.
            signed.SigningKey = key ?? signer.GetRSAPrivateKey();
            signed.AddReference(reference);
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new KeyInfoX509Data(signer));
            if (key != null)
                signed.KeyInfo.AddClause(new RSAKeyValue(key));
            // Digests are computed on the document as it is now, before the caller inserts the
            // returned element.
            signed.ComputeSignature();
            return signed.GetXml().OuterXml;
        }

        private static string Enveloped(RSA key = null)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<documento><dato>valor original</dato></documento>");
            Reference reference = new Reference("");
            // The empty URI covers the whole document, and the enveloped transform drops the
            // Signature from it, so the digest still holds after splicing.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            // The signature becomes the last child of the root.
            return document.OuterXml.Replace("</documento>", Sign(new SignedXml(document), reference, null, key) + "</documento>");
        }

        /// <summary>A Signature whose Object "id" holds the given data.</summary>
        private static string Enveloping(string data = "<dato>valor original</dato>", string id = "objeto", X509Certificate2 signer = null)
        {
            XmlDocument document = new XmlDocument();
            // In the nested test, data is itself a complete Signature, which becomes this Object's
            // content.
            document.LoadXml(data);
            SignedXml signed = new SignedXml();
            // Reference "#id" points at this Object's Id.
            signed.AddObject(new DataObject(id, null, null, document.DocumentElement));
            return Sign(signed, new Reference("#" + id), signer);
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
            // Each test case pairs the matching signer with its verifier.
            ProcessResponseVerify response = kind == "enveloped"
                ? Verify(VerifySignFactory.XmlEnvelopedFile, Enveloped())
                : Verify(VerifySignFactory.XmlEnvelopingFile, Enveloping());

            Assert.IsTrue(response.isExito(), TestCA.Messages(response));
            Assert.AreEqual("Firmante Bueno", response.getSigners()[0].SignerInformation.SignerDN.getElement("CN"));
        }

        [Test]
        public void FallasXml()
        {
            // "original" occurs only in the signed data text, so each replacement breaks a digest.
            TestCA.AssertFails(Verify(VerifySignFactory.XmlEnvelopedFile, Enveloped().Replace("original", "cambiado")), "V550", "Firmante Bueno");
            TestCA.AssertFails(Verify(VerifySignFactory.XmlEnvelopingFile, Enveloping().Replace("original", "cambiado")), "V650", "Firmante Bueno");
            // A document with no Signature element at all.
            TestCA.AssertFails(Verify(VerifySignFactory.XmlEnvelopedFile, "<documento><dato>valor</dato></documento>"), "V502");
            // Signed with another key that KeyInfo also holds: the certificate never signed.
            TestCA.AssertFails(Verify(VerifySignFactory.XmlEnvelopedFile, Enveloped(RSA.Create(2048))), "V550", "Firmante Bueno");
        }

        [Test]
        public void FirmasRepetidasYAnidadas()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<documento><a Id=\"a\">uno</a><b Id=\"b\">dos</b></documento>");
            // Both signatures are computed on the document before either is inserted, so each
            // digest covers only its own element, found by its Id attribute.
            string twice = Sign(new SignedXml(document), new Reference("#a")) + Sign(new SignedXml(document), new Reference("#b"));
            ProcessResponseVerify response = Verify(VerifySignFactory.XmlEnvelopedFile, document.OuterXml.Replace("</documento>", twice + "</documento>"));
            Assert.IsTrue(response.isExito(), TestCA.Messages(response));
            // One signer per signature.
            Assert.AreEqual(2, response.getSigners().Count);

            // A signature by the revoked signer nested in the Object of the outer one: each
            // certificate belongs to its own signature, and only the revoked one fails.
            response = Verify(VerifySignFactory.XmlEnvelopingFile, Enveloping(Enveloping("<dato>valor original</dato>", "interno", TestCA.Revoked)));
            TestCA.AssertFails(response, "V151", "Firmante Revocado");
            // Exactly one message: the outer signature by Good adds none.
            Assert.AreEqual(1, response.getMessageResponse().Count, TestCA.Messages(response));
            Assert.AreEqual(2, response.getSigners().Count);
        }
    }
}

/*
 * Builds small PDFs with iTextSharp, optionally encrypted, and signs them with a test certificate.
 * The signing uses a BouncyCastle key and a signature event that adds a custom dictionary to the
 * signature dictionary. Unsigned feeds Signed, and Changed tampers with a signed result. Verify is
 * the one path into the factory's PDF verifier for every test, with a CRL-only revocation check.
 * The tests cover a good signature and its custom entry, password handling, tampering, unsigned
 * and non-PDF input, a revoked signer, and a signature marked as a document time-stamp.
 */
extern alias BouncyCastle2;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.verify.signatures;
using co.com.lorvoro.verify.signatures.model;
using iTextSharp.text;
using iTextSharp.text.pdf;
using NUnit.Framework;
using BC2 = BouncyCastle2::Org.BouncyCastle;

namespace co.com.lorvoro.tests
{
    [TestFixture]
    public class PdfTest
    {
        private static byte[] Unsigned(byte[] ownerPassword = null)
        {
            MemoryStream output = new MemoryStream();
            Document document = new Document();
            // The writer is created, and encryption is set on it, before Open, so the document is
            // encrypted from its first object; the user password is fixed and only the owner
            // password varies.
            PdfWriter writer = PdfWriter.GetInstance(document, output);
            if (ownerPassword != null)
                writer.SetEncryption(Encoding.ASCII.GetBytes("usuario"), ownerPassword, PdfWriter.AllowPrinting, PdfWriter.STRENGTH128BITS);
            // The title goes into the document information dictionary, and Changed later rewrites
            // this exact text to alter the signed bytes.
            document.AddTitle("Titulo original");
            document.Open();
            document.Add(new Paragraph("Documento de prueba"));
            document.Close();
            // MemoryStream.ToArray works even after Close has closed the stream, so the bytes are
            // taken straight from it.
            return output.ToArray();
        }

        /// <summary>With documentTimeStamp the signature is marked as a document time-stamp (SubFilter /ETSI.RFC3161).</summary>
        private static byte[] Signed(X509Certificate2 signer, byte[] ownerPassword = null, bool documentTimeStamp = false)
        {
            MemoryStream output = new MemoryStream();
            // The owner password opens the encrypted file; with null, both the file and the reader
            // are unencrypted.
            PdfReader reader = new PdfReader(Unsigned(ownerPassword), ownerPassword);
            // '\0' keeps the reader's PDF version and a null temp file keeps signing in memory;
            // append mode is on only for an encrypted source, so its original revision is kept and
            // the signature is added as an incremental update.
            PdfStamper stamper = PdfStamper.CreateSignature(reader, output, '\0', null, ownerPassword != null);
            // SetCrypto takes BouncyCastle types, so the .NET certificate is re-parsed from its
            // DER bytes and the RSA private key is converted to a BouncyCastle key pair.
            BC2.X509.X509Certificate certificate = new BC2.X509.X509CertificateParser().ReadCertificate(signer.RawData);
            stamper.SignatureAppearance.SetCrypto(BC2.Security.DotNetUtilities.GetRsaKeyPair(signer.GetRSAPrivateKey()).Private,
                new[] { certificate }, null, PdfSignatureAppearance.WincerSigned);
            // The event must be set before Close, because Close builds the signature dictionary
            // and calls the event then.
            stamper.SignatureAppearance.SignatureEvent = new Metadata(documentTimeStamp);
            // Close computes the signature over the byte range and writes the signed file to
            // output.
            stamper.Close();
            return output.ToArray();
        }

        /// <summary>Adds the /ElectronicSignatureLorvoro dictionary to the signature dictionary.</summary>
        private class Metadata : PdfSignatureAppearance.ISignatureEvent
        {
            /// <summary>
            /// Set per signature; when true the event also overrides SubFilter.
            /// </summary>
            private readonly bool documentTimeStamp;

            public Metadata(bool documentTimeStamp)
            {
                this.documentTimeStamp = documentTimeStamp;
            }

            /// <summary>
            /// Called while the signature dictionary is built; the Proceso entry is what
            /// PDFFirmadoConMetadatos reads back from the signer's Metadata as ASCII bytes.
            /// </summary>
            public void GetSignatureDictionary(PdfDictionary signature)
            {
                PdfDictionary metadata = new PdfDictionary();
                metadata.Put(new PdfName("Proceso"), new PdfString("Contrato 42"));
                signature.Put(new PdfName("ElectronicSignatureLorvoro"), metadata);
                // Putting SubFilter here replaces the value SetCrypto chose, so the verifier
                // treats the signature as a document time-stamp although its contents are made
                // like every other signature here.
                if (documentTimeStamp)
                    signature.Put(PdfName.Subfilter, new PdfName("ETSI.RFC3161"));
            }
        }

        private static ProcessResponseVerify Verify(byte[] pdf, string password = null)
        {
            SignParameters parameters = new SignParameters();
            parameters.DocumentSigned = pdf;
            parameters.PdfPasswordCypher = password;
            // CRL-only checking against the current CRL folder, which lists Revoked but not Good.
            parameters.RevocationValidation = TestCA.Revocation(VerifyType.CRL_ONLY, TestCA.CrlFolder);
            return VerifySignFactory.GetVerifier(VerifySignFactory.PDFFile, parameters).verifyDocument(true);
        }

        [Test]
        public void PDFFirmadoConMetadatos()
        {
            ProcessResponseVerify response = Verify(Signed(TestCA.Good));

            // On failure, every code and message is shown.
            Assert.IsTrue(response.isExito(), TestCA.Messages(response));
            Certificate signer = response.getSigners()[0];
            Assert.AreEqual("Firmante Bueno", signer.SignerInformation.SignerDN.getElement("CN"));
            Assert.AreEqual("Contrato 42", Encoding.ASCII.GetString(signer.SignerInformation.Metadata["Proceso"]));
        }

        [Test]
        public void PDFProtegidoConClave()
        {
            byte[] pdf = Signed(TestCA.Good, Encoding.ASCII.GetBytes("duena"));

            Assert.IsTrue(Verify(pdf, "duena").isExito());
            // Without the password the encrypted file cannot be opened, and verification must fail
            // with V400.
            TestCA.AssertFails(Verify(pdf), "V400");
        }

        private static byte[] Changed(byte[] pdf)
        {
            // Latin-1 maps each byte to one char and back, so all other bytes survive; both titles
            // are 15 characters, so offsets and the signature's byte range stay the same and only
            // the signed bytes differ.
            return Encoding.Latin1.GetBytes(Encoding.Latin1.GetString(pdf).Replace("Titulo original", "Titulo cambiado"));
        }

        [Test]
        public void PDFConFallas()
        {
            // The first message must carry V450 and name the signer whose signature no longer
            // matches.
            TestCA.AssertFails(Verify(Changed(Signed(TestCA.Good))), "V450", "validación de integridad del documento", "Firmante Bueno");
            TestCA.AssertFails(Verify(Unsigned()), "V402", "no tiene firmas digitales");
            TestCA.AssertFails(Verify(Encoding.ASCII.GetBytes("esto no es un PDF")), "V401");
            // The PDF is intact, but Revoked is on the current CRL, so the signer check fails.
            TestCA.AssertFails(Verify(Signed(TestCA.Revoked)), "V151", "Firmante Revocado", "revocado");
        }

        [Test]
        public void PDFConEstampaDeDocumento()
        {
            // The latest signature is a document time-stamp: its signer's certificate is still
            // checked, whether the time-stamp passes the integrity check or not.
            byte[] pdf = Signed(TestCA.Revoked, null, true);
            TestCA.AssertFails(Verify(pdf), "V151", "Firmante Revocado", "revocado");
            // Tampering makes integrity the first failure, while the revocation result still
            // appears among the later messages.
            ProcessResponseVerify changed = Verify(Changed(pdf));
            TestCA.AssertFails(changed, "V450", "Firmante Revocado");
            StringAssert.Contains("V151: ", TestCA.Messages(changed));
        }
    }
}

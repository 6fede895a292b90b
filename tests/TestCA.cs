/*
 * Builds, once for the whole test namespace, a temporary folder holding a root CA, certificates it
 * issues, CRL files and an OCSP responder, and trusts the root in the current user's Root store
 * until teardown. The static fields are the state every fixture reads: certificates to sign with,
 * CRL folders for RevocationVerify, and the responder URL written into each issued certificate.
 * Order in Create matters: the URL must exist before Issue, and the CRLs need Root and Revoked.
 * AssertFails and Messages give the tests one way to check and print verifier responses.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.commons;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.certificates.revocation;
using NUnit.Framework;

namespace co.com.lorvoro.tests
{
    /// <summary>
    /// The test CA for the whole run: its root in the CurrentUser Root store, certificates whose AIA
    /// points at the stand-in OCSP responder, and CRL folders (current, out of date, empty).
    /// </summary>
    [SetUpFixture]
    public class TestCA
    {
        /// <summary>
        /// Good, Revoked and Expired come from Root; Untrusted comes from a second root that is
        /// never trusted. All five carry their private keys.
        /// </summary>
        public static X509Certificate2 Root, Good, Revoked, Expired, Untrusted;
        public static string CrlFolder, StaleCrlFolder, EmptyFolder, OcspUrl;
        private static string folder;
        /// <summary>
        /// Shared counter for certificate serials and CRL numbers, incremented before each use:
        /// Good gets 2*1000+7 = 2007, Revoked 3007, Expired 4007, Untrusted 5007, and the two CRLs
        /// get numbers 6 and 7.
        /// </summary>
        private static long serial = 1;
        private static OcspResponder.OcspResponder responder;

        [OneTimeSetUp]
        public void Create()
        {
            folder = Directory.CreateTempSubdirectory("verifydotnet").FullName;
            // Binding port 0 lets the OS pick a free loopback port; the listener is stopped so the
            // responder can bind that port later.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            OcspUrl = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();

            DateTimeOffset now = DateTimeOffset.UtcNow;
            Root = NewRoot("CN=VerifyDotNet Root, O=VerifyDotNet, C=CO");
            // Validity windows are relative to now: Revoked starts five days back, so its
            // revocation two days ago falls inside its window, and Expired ended ten days ago.
            Good = Issue(Root, "Firmante Bueno", now.AddDays(-1), now.AddDays(30));
            Revoked = Issue(Root, "Firmante Revocado", now.AddDays(-5), now.AddDays(30));
            Expired = Issue(Root, "Firmante Vencido", now.AddDays(-30), now.AddDays(-10));
            Untrusted = Issue(NewRoot("CN=Otra Raiz, O=VerifyDotNet, C=CO"), "Firmante Ajeno", now.AddDays(-1), now.AddDays(30));

            // The current CRL is valid from an hour ago for a week; the stale one's next update
            // passed a day ago; the empty folder holds no CRL.
            CrlFolder = WriteCrl("crl", now.AddHours(-1), now.AddDays(7));
            StaleCrlFolder = WriteCrl("stale", now.AddDays(-3), now.AddDays(-1));
            EmptyFolder = Directory.CreateDirectory(Path.Combine(folder, "empty")).FullName;
            string p12 = Path.Combine(folder, "ca.p12");
            // The root is exported with its private key and handed to the responder, together with
            // the current CRL and the port taken from OcspUrl.
            File.WriteAllBytes(p12, Root.Export(X509ContentType.Pkcs12, "clave"));
            responder = new OcspResponder.OcspResponder(Path.Combine(CrlFolder, "ca.crl"), p12, "clave", new Uri(OcspUrl).Port);
            responder.Start();

            using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // A copy loaded from the raw bytes has no private key, so only the public
                // certificate enters the store.
                store.Add(X509CertificateLoader.LoadCertificate(Root.RawData));
            }
        }

        [OneTimeTearDown]
        public void Remove()
        {
            using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // A copy built from the same bytes identifies the certificate added in Create.
                store.Remove(X509CertificateLoader.LoadCertificate(Root.RawData));
            }
            responder.Dispose();
            // The recursive delete removes the PKCS#12 file, the CRLs and their folders.
            Directory.Delete(folder, true);
        }

        public static RevocationVerify Revocation(string mode, string crlFolder, string ocsp = "")
        {
            // The validation time is the moment of the call, and ocsp defaults to empty.
            return new RevocationVerify(mode, DateTime.Now, crlFolder, ocsp);
        }

        /// <summary>The first message of a failed response has this code and holds these texts.</summary>
        public static void AssertFails(ProcessResponseVerify response, string code, params string[] texts)
        {
            // Only the first message is checked; its text is shown if the code differs, and each
            // given text must occur in it.
            Assert.IsFalse(response.isExito());
            MessageResponse message = response.getMessageResponse().First.Value;
            Assert.AreEqual(code, message.getCodigo(), message.getMensaje());
            foreach (string text in texts)
                StringAssert.Contains(text, message.getMensaje());
        }

        public static string Messages(ProcessResponseVerify response)
        {
            string all = "";
            foreach (MessageResponse message in response.getMessageResponse())
                all += message.getCodigo() + ": " + message.getMensaje() + "\n";
            return all;
        }

        private static X509Certificate2 NewRoot(string name)
        {
            CertificateRequest request = new CertificateRequest(name, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // CA flag set with no path length limit, marked critical; the subject key identifier
            // lets issued certificates point back through their authority key identifier.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            // Valid from 60 days ago to a year ahead, covering every issued certificate's window.
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-60), DateTimeOffset.UtcNow.AddYears(1));
        }

        private static X509Certificate2 Issue(X509Certificate2 issuer, string cn, DateTimeOffset notBefore, DateTimeOffset notAfter)
        {
            RSA key = RSA.Create(2048);
            CertificateRequest request = new CertificateRequest("CN=" + cn + ", O=VerifyDotNet, C=CO", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true));
            // The OCSP URL goes into AIA, with no CA-issuers URL.
            request.CertificateExtensions.Add(new X509AuthorityInformationAccessExtension(new[] { OcspUrl }, null));
            // Key identifier only, without the issuer name and serial.
            request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(issuer, true, false));
            // Unsigned big-endian bytes, for example 2007 becomes 0x07 0xD7.
            byte[] number = new BigInteger(++serial * 1000 + 7).ToByteArray(isUnsigned: true, isBigEndian: true);
            // CopyWithPrivateKey attaches the key so the tests can sign with the returned
            // certificate.
            return request.Create(issuer, notBefore, notAfter, number).CopyWithPrivateKey(key);
        }

        /// <summary>A folder holding the root's CRL, with Revoked on it since two days ago.</summary>
        private static string WriteCrl(string name, DateTimeOffset thisUpdate, DateTimeOffset nextUpdate)
        {
            CertificateRevocationListBuilder builder = new CertificateRevocationListBuilder();
            // Every CRL built here lists Revoked, so both the current and the stale folder carry
            // it.
            builder.AddEntry(Revoked, DateTimeOffset.UtcNow.AddDays(-2));
            // The arguments are issuer, CRL number, next update, hash, padding and this update.
            byte[] crl = builder.Build(Root, ++serial, nextUpdate, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1, thisUpdate);
            string path = Directory.CreateDirectory(Path.Combine(folder, name)).FullName;
            File.WriteAllBytes(Path.Combine(path, "ca.crl"), crl);
            return path;
        }
    }
}

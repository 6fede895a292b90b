// Stand-in for the certificate authority's OCSP service. It listens on http://127.0.0.1:PORT/ and
// answers each OCSP request for the certificates of one issuer from that issuer's CRL file:
// revoked (with the CRL's revocation date) when the serial number is on it, good otherwise,
// unknown for another issuer. Answers are signed with the issuer's key from a PKCS#12 file.
//   dotnet run --project stubs/OcspResponder -- <issuer.crl> <issuer.p12> <password> <port>
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace OcspResponder
{
    public class OcspResponder : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly X509Crl crl;
        private readonly X509Certificate issuer;
        private readonly AsymmetricKeyParameter issuerKey;

        public OcspResponder(string crlPath, string p12Path, string password, int port)
        {
            crl = new X509CrlParser().ReadCrl(File.ReadAllBytes(crlPath));
            X509Certificate2 issuerCertificate = X509CertificateLoader.LoadPkcs12FromFile(p12Path, password, X509KeyStorageFlags.Exportable);
            issuer = DotNetUtilities.FromX509Certificate(issuerCertificate);
            issuerKey = DotNetUtilities.GetRsaKeyPair(issuerCertificate.GetRSAPrivateKey()).Private;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    MemoryStream request = new MemoryStream();
                    context.Request.InputStream.CopyTo(request);
                    byte[] answer = Answer(request.ToArray());
                    context.Response.ContentType = "application/ocsp-response";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
        }

        public byte[] Answer(byte[] requestBytes)
        {
            OCSPRespGenerator responseGenerator = new OCSPRespGenerator();
            OcspReq request;
            try
            {
                request = new OcspReq(requestBytes);
            }
            catch (Exception)
            {
                return responseGenerator.Generate(OCSPRespGenerator.MalformedRequest, null).GetEncoded();
            }
            BasicOcspRespGenerator generator = new BasicOcspRespGenerator(issuer.GetPublicKey());
            foreach (Req single in request.GetRequestList())
            {
                CertificateID id = single.GetCertID();
                X509CrlEntry revoked = crl.GetRevokedCertificate(id.SerialNumber);
                if (!id.MatchesIssuer(issuer))
                    generator.AddResponse(id, new UnknownStatus());
                else if (revoked != null)
                    generator.AddResponse(id, new RevokedStatus(revoked.RevocationDate, CrlReason.Unspecified));
                else
                    generator.AddResponse(id, CertificateStatus.Good);
            }
            BasicOcspResp basic = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", issuerKey), new[] { issuer }, DateTime.UtcNow);
            return responseGenerator.Generate(OCSPRespGenerator.Successful, basic).GetEncoded();
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("uso: OcspResponder <issuer.crl> <issuer.p12> <password> <port>");
                return 2;
            }
            new OcspResponder(args[0], args[1], args[2], int.Parse(args[3])).Start();
            Console.WriteLine("OCSP en http://127.0.0.1:" + args[3] + "/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.IO;
using Org.BouncyCastle.X509.Store;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace co.com.lorvoro.verify.signatures.formats.pkcs7.LargeCMS
{
    /// <summary>
    /// Reads a CMS signature as a stream, so that a signed content of any size is written out
    /// without being held in memory.
    /// </summary>
    [Serializable]
    internal class SignedLargeCMS
    {
        private CmsSignedDataParser cmsSignedData;
        private IX509Store certificatesStore;
        private X509Certificate2Collection signerCertificates = new X509Certificate2Collection();

        /// <summary>
        /// Lee la firma y escribe el contenido firmado en contentStream.
        /// </summary>
        /// <param name="detachedContent">Contenido firmado, cuando no viene en la firma; si no, null.</param>
        /// <param name="signatureStream">Firma CMS.</param>
        /// <param name="contentStream">Destino del contenido firmado; si es null, solo se lee.</param>
        public void Decode(Stream detachedContent, Stream signatureStream, Stream contentStream)
        {
            cmsSignedData = detachedContent == null
                ? new CmsSignedDataParser(signatureStream)
                : new CmsSignedDataParser(new CmsTypedStream(detachedContent), signatureStream);

            CmsTypedStream content = cmsSignedData.GetSignedContent();
            if (contentStream != null)
            {
                Streams.PipeAll(content.ContentStream, contentStream);
            }
            content.Drain();

            // The certificates follow the content in the stream.
            certificatesStore = cmsSignedData.GetCertificates("Collection");
            foreach (SignerInformation signer in cmsSignedData.GetSignerInfos().GetSigners())
            {
                signerCertificates.Add(X509CertificateLoader.LoadCertificate(getCertificate(signer).GetEncoded()));
            }
        }

        /// <summary>
        /// Verifica cada firmante; lanza una excepcion cuando uno falla.
        /// </summary>
        public void CheckSignature()
        {
            foreach (SignerInformation signer in cmsSignedData.GetSignerInfos().GetSigners())
            {
                if (!signer.Verify(getCertificate(signer)))
                {
                    throw new CmsException("La firma de un firmante del documento no es válida.");
                }
            }
        }

        public X509Certificate2Collection SignerCertificates
        {
            get { return signerCertificates; }
        }

        private X509Certificate getCertificate(SignerInformation signer)
        {
            IEnumerator certificates = certificatesStore.GetMatches(signer.SignerID).GetEnumerator();
            certificates.MoveNext();
            return (X509Certificate)certificates.Current;
        }
    }
}

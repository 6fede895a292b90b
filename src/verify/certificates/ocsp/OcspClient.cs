/*
 * Asks an OCSP service for the revocation status of one certificate and checks the answer before
 * using it. Query builds a request with a SHA-1 CertificateID, posts its DER bytes over HTTP and
 * rejects unsuccessful or wrongly signed responses. It then maps the single response for that id
 * to Good, Revoked or Unknown. A Revoked answer also stores its date in the instance, so
 * RevokedDate must be read from the same OcspClient after Query. The static AIA reader supplies
 * addresses to pass to Query.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace co.com.lorvoro.verify.certificates.ocsp
{
    /// <summary>
    /// Consulta el estado de revocacion de un certificado en un servicio OCSP.
    /// </summary>
    [Serializable]
    public class OcspClient
    {
        /// <summary>
        /// Stays default(DateTime) until a Revoked answer arrives; a later Good or Unknown answer
        /// does not clear it.
        /// </summary>
        private DateTime revokedDate;

        /// <summary>
        /// Fecha de revocacion de la ultima consulta que respondio Revoked.
        /// </summary>
        public DateTime RevokedDate
        {
            get { return revokedDate; }
        }

        /// <summary>
        /// Direcciones OCSP de la extension Authority Information Access del certificado.
        /// </summary>
        public static List<String> GetAuthorityInformationAccessOcspUrl(X509Certificate certificate)
        {
            List<String> ocspUrls = new List<String>();
            Asn1OctetString extension = certificate.GetExtensionValue(X509Extensions.AuthorityInfoAccess);
            // A certificate without an Authority Information Access extension gives an empty list,
            // not null.
            if (extension == null)
            {
                return ocspUrls;
            }
            AuthorityInformationAccess access = AuthorityInformationAccess.GetInstance(X509ExtensionUtilities.FromExtensionValue(extension));
            foreach (AccessDescription description in access.GetAccessDescriptions())
            {
                // Keeps only OCSP entries whose location is a URI; CA issuer entries and other
                // name forms are skipped.
                if (description.AccessMethod.Equals(AccessDescription.IdADOcsp)
                    && description.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                {
                    ocspUrls.Add(DerIA5String.GetInstance(description.AccessLocation.Name).GetString());
                }
            }
            return ocspUrls;
        }

        /// <summary>
        /// Consulta el estado del certificado en el servicio OCSP de url.
        /// </summary>
        /// <exception cref="OcspException">La respuesta no es exitosa, no esta firmada por el emisor o no trae el certificado.</exception>
        public CertificateStatus Query(X509Certificate certificate, X509Certificate issuer, String url)
        {
            // This same id is compared with each single response below, so the answer must name
            // the same issuer hashes and serial number.
            CertificateID id = new CertificateID(CertificateID.HashSha1, issuer, certificate.SerialNumber);
            OcspReqGenerator generator = new OcspReqGenerator();
            generator.AddRequest(id);

            byte[] answer;
            using (WebClient client = new WebClient())
            {
                client.Headers.Add(HttpRequestHeader.ContentType, "application/ocsp-request");
                // WebClient throws WebException on a network error or an HTTP error status, and it
                // is not caught here.
                answer = client.UploadData(url, "POST", generator.Generate().GetEncoded());
            }

            OcspResp response = new OcspResp(answer);
            if (response.Status != OcspRespStatus.Successful)
            {
                throw new OcspException("El servicio OCSP respondió con el estado " + response.Status);
            }
            BasicOcspResp basicResponse = (BasicOcspResp)response.GetResponseObject();
            if (!isSignedByIssuer(basicResponse, issuer))
            {
                throw new OcspException("La respuesta OCSP no está firmada por el emisor del certificado.");
            }

            // Responses for other ids are skipped, and the first one that matches decides the
            // result.
            foreach (SingleResp single in basicResponse.Responses)
            {
                if (!single.GetCertID().Equals(id))
                {
                    continue;
                }
                object status = single.GetCertStatus();
                // BouncyCastle represents Good as null, so this comparison matches a null status.
                if (status == Org.BouncyCastle.Ocsp.CertificateStatus.Good)
                {
                    return CertificateStatus.Good;
                }
                if (status is RevokedStatus)
                {
                    revokedDate = ((RevokedStatus)status).RevocationTime;
                    return CertificateStatus.Revoked;
                }
                // Any other status, such as UnknownStatus, becomes Unknown.
                return CertificateStatus.Unknown;
            }
            throw new OcspException("La respuesta OCSP no trae el estado del certificado.");
        }

        /// <summary>
        /// Firmada por el emisor, o por un certificado de la respuesta que el emisor firmo.
        /// </summary>
        private static bool isSignedByIssuer(BasicOcspResp response, X509Certificate issuer)
        {
            if (response.Verify(issuer.GetPublicKey()))
            {
                return true;
            }
            // Handles a delegated responder. A certificate in the response must verify under the
            // issuer key; Verify throws otherwise, which is caught below. That certificate's key
            // must then verify the response itself.
            foreach (X509Certificate responder in response.GetCerts())
            {
                try
                {
                    responder.Verify(issuer.GetPublicKey());
                    if (response.Verify(responder.GetPublicKey()))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
    }
}

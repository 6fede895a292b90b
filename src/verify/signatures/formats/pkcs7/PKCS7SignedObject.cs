/*
 * Parses a PKCS#7/CMS signed-data message and adds each signer's certificate to a dictionary owned
 * by the caller. Each signer is keyed by its subject DN plus a 1-based position. The matching
 * BouncyCastle SignerInformation is stored under the same key, so verifyIntegrity can later check
 * every signature against its certificate's public key. One constructor handles attached messages
 * in memory, one handles detached signatures with their content supplied separately, and one reads
 * from a file. The file constructor uses ChangeState to pick a parsing path by file size. On the
 * LargeCMS path, the native decoder checks the signatures itself and null is stored in place of
 * the SignerInformation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using co.com.lorvoro.commons;
using co.com.lorvoro.commons.messages;
using co.com.lorvoro.verify.signatures.formats.pkcs7.LargeCMS;
using co.com.lorvoro.verify.signatures.model;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.IO;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using ContentInfo = System.Security.Cryptography.Pkcs.ContentInfo;
using SignerInfo = co.com.lorvoro.verify.signatures.model.SignerInfo;
using Exception = System.Exception;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace co.com.lorvoro.verify.signatures.formats.pkcs7
{
    [Serializable]
    internal class PKCS7SignedObject
    {
        /// <summary>
        /// Names the parsing path. NET and BouncyCastle both use the streaming BouncyCastle parser,
        /// while LargeCMS uses SignedLargeCMS.
        /// </summary>
        public enum State
        {
            BouncyCastle,
            NET,
            LargeCMS
        };

        /// <summary>
        /// 95 MiB, which is 1024*1024*95 = 99,614,720 bytes; it is the upper size limit for the NET
        /// path in ChangeState.
        /// </summary>
        public const int NET_MAX_SIZE = 1024*1024*95;

        private CmsSignedDataParser cmsSignedData;
        /// <summary>
        /// Set only by the two byte-array constructors, so getClearText returns null for an object
        /// built from a stream.
        /// </summary>
        private byte[] clearText;
        private byte[] cmsSignedDataByteArray;
        private FileStream cmsSignedDataStream;
        /// <summary>
        /// Keys are identical to the keys added to the caller's signersList; verifyIntegrity
        /// depends on this when it looks up signers.
        /// </summary>
        private Dictionary<String, SignerInformation> signers;
        private IX509Store certificatesStore;
        /// <summary>
        /// Set only by the attached byte-array constructor.
        /// </summary>
        private string originalFileName;

        /// <summary> Constructor</summary>
        /// <param name="cmsSignedDataByteArray">Archivo de firma</param>
        /// <param name="signersList">Lista de firmantes</param>
        public PKCS7SignedObject(byte[] cmsSignedDataByteArray, ref Dictionary<string, Certificate> signersList)
        {
            this.cmsSignedDataByteArray = cmsSignedDataByteArray;

            signers = new Dictionary<string, SignerInformation>();

            // SignedCms decodes the whole message in memory to get the embedded content and the
            // .NET signer infos used for the file name.
            var signCms = new SignedCms();
            signCms.Decode(cmsSignedDataByteArray);
            clearText = signCms.ContentInfo.Content;

            cmsSignedData = new CmsSignedDataParser(cmsSignedDataByteArray);

            try
            {
                // The streaming parser reads certificates and signer infos only after the content,
                // so the content must be drained before they are requested.
                cmsSignedData.GetSignedContent().Drain();

                var certificatesTemp = cmsSignedData.GetCertificates("Collection");
                var signersTemp = cmsSignedData.GetSignerInfos();
                SignerInfoCollection signerInfoCollection = signCms.SignerInfos;

                originalFileName = extraerOriginalFileName(signerInfoCollection);

                certificatesStore = certificatesTemp;

                // Counter appended to the subject, so that two signers with the same subject still
                // get distinct keys, such as "CN=A1" and "CN=A2". Dictionary.Add throws if the
                // caller's dictionary already holds such a key.
                int i = 0;
                foreach (SignerInformation signer in signersTemp.GetSigners())
                {
                    i++;
                    // Only the first certificate that matches the signer ID is used.
                    IEnumerator certificates = certificatesTemp.GetMatches(signer.SignerID).GetEnumerator();
                    certificates.MoveNext();

                    //Aqui esta la nueva validacion de las horas

                    // A signature without the signing-time attribute keeps the default date.
                    AttributeTable attrsTable = signer.SignedAttributes;
                    // SignedAttributes is null when the signer has no signed attributes, and in
                    // that case no lookup is attempted.
                    Org.BouncyCastle.Asn1.Cms.Attribute attribute = attrsTable == null ? null : attrsTable.Get(CmsAttributes.SigningTime);
                    DateTime dateTime = new DateTime();
                    if (attribute != null)
                    {
                        // The cast expects the UTCTime encoding; a signing time in another ASN.1
                        // time type throws InvalidCastException here.
                        DerUtcTime time = (DerUtcTime)attribute.AttrValues[0];
                        // Converted to local time here, whereas the stream constructor keeps the
                        // value returned by ToDateTime.
                        dateTime = time.ToDateTime().ToLocalTime();
                    }

                    var certificateTemp = certificates.Current as X509Certificate;
                    // Converts the BouncyCastle certificate into a .NET certificate; the entry
                    // keeps both forms.
                    var x509Cert = new X509Certificate2(DotNetUtilities.ToX509Certificate(certificateTemp));

                    var certificate = new Certificate();
                    certificate.CertBoncyCastleX509 = certificateTemp;
                    certificate.CertificateX509 = x509Cert;

                    var signerInfo = new SignerInfo(x509Cert.Subject, x509Cert.Issuer, dateTime);


                    certificate.SignerInformation = signerInfo;

                    signersList.Add(x509Cert.Subject + i, certificate);
                    signers.Add(x509Cert.Subject + i, signer);
                }
            }
            finally
            {
                // Closes the parser even when extraction throws; the caller's dictionary keeps any
                // entries added before the failure.
                cmsSignedData.Close();
            }
        }

        /// <summary>
        /// Chooses the path from the file length alone. Examples: 50 MB gives NET; 500 MB is at
        /// least 99,614,720 bytes but below Int32.MaxValue (2,147,483,647), so it gives
        /// BouncyCastle; 3 GB gives LargeCMS.
        /// </summary>
        public static State ChangeState(FileStream cmsSignedDataStream)
        {
            State state;
            long sizeInBytes = cmsSignedDataStream.Length;
            if (sizeInBytes < NET_MAX_SIZE)
            {
                state = State.NET;
            }
            else if (sizeInBytes < Int32.MaxValue)
            {
                state = State.BouncyCastle;
            }
            else
            {
                state = State.LargeCMS;
            }

            return state;
        }

        /// <summary> Constructor</summary>
        /// <param name="cmsSignedDataStream">Archivo de firma</param>
        /// <param name="signersList">Lista de firmantes</param>
        public PKCS7SignedObject(FileStream cmsSignedDataStream, FileStream documentClearStream,
            ref Dictionary<string, Certificate> signersList, ref string verifyType)
        {
            this.cmsSignedDataStream = cmsSignedDataStream;

            var streamCmsSignedData = new BufferedStream(cmsSignedDataStream);
            CmsTypedStream cmsTypedStream = null;
            State state = ChangeState(cmsSignedDataStream);
            // The caller receives the state name as text: "NET", "BouncyCastle" or "LargeCMS".
            verifyType = Convert.ToString(state);
            SignedLargeCMS largeCMS = null;

            switch (state)
            {
                case State.NET:
                    // The content is copied into documentClearStream as the parser reads it, and
                    // that stream is closed straight after the copy.
                    cmsSignedData = new CmsSignedDataParser(streamCmsSignedData);
                    cmsTypedStream = cmsSignedData.GetSignedContent();
                    if (documentClearStream != null)
                    {
                        Streams.PipeAll(cmsTypedStream.ContentStream, documentClearStream);
                        documentClearStream.Close();
                    }

                    break;
                case State.BouncyCastle:
                    cmsSignedData = new CmsSignedDataParser(streamCmsSignedData);
                    cmsTypedStream = cmsSignedData.GetSignedContent();
                    if (documentClearStream != null)
                    {
                        Streams.PipeAll(cmsTypedStream.ContentStream, documentClearStream);
                        documentClearStream.Close();
                    }

                    break;
                case State.LargeCMS:
                    largeCMS = new SignedLargeCMS();
                    // The native decoder reads the raw FileStream directly, not the buffered
                    // wrapper, and writes the content into documentClearStream.
                    largeCMS.Decode(null, cmsSignedDataStream, documentClearStream);
                    if (documentClearStream != null)
                    {
                        documentClearStream.Close();
                        documentClearStream.Dispose();
                    }

                    break;
            }

            signers = new Dictionary<String, SignerInformation>();

            // On this path the signatures are checked here, before any signers are collected; on
            // failure, the inner exception's message is appended to the thrown exception.
            if (state.Equals(State.LargeCMS))
            {
                try
                {
                    largeCMS.CheckSignature();
                }
                catch (Exception ex)
                {
                    string messageException = "";

                    if (ex.InnerException != null)
                    {
                        messageException = ex.InnerException.Message;
                    }

                    throw new Exception("Ha fallado la validación de integridad del documento PKCS7 Attached " +
                                        messageException,
                        ex);
                }
            }

            try
            {
                if (state.Equals(State.BouncyCastle) || state.Equals(State.NET))
                {
                    // Reads any content not yet copied, so that certificates and signer infos
                    // become available.
                    cmsTypedStream.Drain();

                    var certificatesTemp = cmsSignedData.GetCertificates("Collection");
                    var signersTemp = cmsSignedData.GetSignerInfos();
                    certificatesStore = certificatesTemp;

                    int i = 0;
                    foreach (SignerInformation signer in signersTemp.GetSigners())
                    {
                        i++;
                        IEnumerator certificates = certificatesTemp.GetMatches(signer.SignerID).GetEnumerator();
                        certificates.MoveNext();

                        var certificateTemp = certificates.Current as X509Certificate;
                        var x509Cert = new X509Certificate2(DotNetUtilities.ToX509Certificate(certificateTemp));

                        var certificate = new Certificate();
                        certificate.CertBoncyCastleX509 = certificateTemp;
                        certificate.CertificateX509 = x509Cert;

                        AttributeTable attrsTable = signer.SignedAttributes;
                        Org.BouncyCastle.Asn1.Cms.Attribute attribute = attrsTable == null ? null : attrsTable.Get(CmsAttributes.SigningTime);
                        DateTime dateTime = new DateTime();
                        if (attribute != null)
                        {
                            DerUtcTime time = (DerUtcTime)attribute.AttrValues[0];
                            // Unlike the attached constructor, the signing time is not converted
                            // to local time.
                            dateTime = time.ToDateTime();
                        }

                        var signerInfo = new SignerInfo(x509Cert.Subject, x509Cert.Issuer, dateTime);

                        certificate.SignerInformation = signerInfo;

                        signersList.Add(x509Cert.Subject + i, certificate);
                        signers.Add(x509Cert.Subject + i, signer);
                    }

                    // Reached only if all signers were added without an error; on an error the
                    // exception goes to the catch below.
                    cmsSignedData.Close();
                }

                if (state.Equals(State.LargeCMS))
                {
                    // Only signer certificates are available here, so the entries carry no
                    // BouncyCastle certificate and no signing time.
                    X509Certificate2Collection certificateCollection = largeCMS.SignerCertificates;
                    int i = 0;
                    foreach (X509Certificate2 cert in certificateCollection)
                    {
                        i++;

                        var x509Cert = cert;
                        var certificate = new Certificate();
                        certificate.CertificateX509 = x509Cert;
                        var signerInfo = new SignerInfo(x509Cert.Subject, x509Cert.Issuer);
                        certificate.SignerInformation = signerInfo;

                        signersList.Add(x509Cert.Subject + i, certificate);
                        // Null marks that the signature was already checked by CheckSignature
                        // above.
                        signers.Add(x509Cert.Subject + i, null);
                    }
                }
            }
            catch (Exception e)
            {
                // Writes the message to the console, then rethrows with the original stack trace
                // kept.
                Console.WriteLine(e.Message);
                throw;
            }
        }

        /// <summary> Constructor para los PKCS7 detached que el CMS esta separado(no lo tiene el signedData)
        /// (es decir que termina con .content)
        /// </summary>
        /// <param name="cmsSignedDataByteArray">SignedData</param>
        /// <param name="contentInfoByteArray">CMS</param>
        /// <param name="signersList">Lista de firmantes</param>
        public PKCS7SignedObject(byte[] cmsSignedDataByteArray, byte[] contentInfoByteArray,
            ref Dictionary<string, Certificate> signersList)
        {
            this.cmsSignedDataByteArray = cmsSignedDataByteArray;

            signers = new Dictionary<String, SignerInformation>();

            // In a detached signature the signed content travels apart from the signature, so it
            // is wrapped as the typed stream the parser checks against.
            var cmsTypedStream = new CmsTypedStream(new MemoryStream(contentInfoByteArray));

            var contentInfo = new ContentInfo(contentInfoByteArray);
            // Passing true marks the content as detached, so Decode expects the signature without
            // content and uses the contentInfo supplied here.
            var signCms = new SignedCms(contentInfo, true);
            signCms.Decode(cmsSignedDataByteArray);
            clearText = contentInfoByteArray;

            // The parser takes the external content together with the signature bytes.
            cmsSignedData = new CmsSignedDataParser(cmsTypedStream, cmsSignedDataByteArray);
            try
            {
                cmsSignedData.GetSignedContent().Drain();

                var certificatesTemp = cmsSignedData.GetCertificates("Collection");
                var signersTemp = cmsSignedData.GetSignerInfos();

                certificatesStore = certificatesTemp;

                int i = 0;
                foreach (SignerInformation signer in signersTemp.GetSigners())
                {
                    i++;
                    IEnumerator certificates = certificatesTemp.GetMatches(signer.SignerID).GetEnumerator();
                    certificates.MoveNext();

                    var certificateTemp = certificates.Current as X509Certificate;
                    var x509Cert = new X509Certificate2(DotNetUtilities.ToX509Certificate(certificateTemp));

                    var certificate = new Certificate();
                    certificate.CertBoncyCastleX509 = certificateTemp;
                    certificate.CertificateX509 = x509Cert;

                    // No signing time is read on this path, so the SignerInfo is built without a
                    // date.
                    var signerInfo = new SignerInfo(x509Cert.Subject, x509Cert.Issuer);

                    certificate.SignerInformation = signerInfo;

                    signersList.Add(x509Cert.Subject + i, certificate);
                    signers.Add(x509Cert.Subject + i, signer);
                }
            }
            finally
            {
                cmsSignedData.Close();
            }
        }


        /// <summary>
        /// Returns the Certificate of each signer whose signature does not verify or whose check
        /// throws; an empty list means every signature verified. The lookup sits outside the try,
        /// so a key that this object did not create throws KeyNotFoundException to the caller.
        /// </summary>
        public ArrayList verifyIntegrity(Dictionary<String, Certificate> signersList)
        {
            var resul = new ArrayList();

            foreach (KeyValuePair<string, Certificate> entry in signersList)
            {
                SignerInformation signer = signers[entry.Key];
                try
                {
                    if (!signer.Verify(entry.Value.CertBoncyCastleX509.GetPublicKey()))
                    {
                        resul.Add(entry.Value);
                    }
                }
                catch (Exception)
                {
                    resul.Add(entry.Value);
                }
            }

            return resul;
        }

        /// <summary>
        /// Returns the name held in the first Pkcs9DocumentName signed attribute it finds, looking
        /// signer by signer. It returns "" when the attribute's raw data does not start with an
        /// OCTET STRING tag, and "default.dat" when no such attribute exists. Any failure is
        /// rethrown as a plain Exception with the same message and inner exception.
        /// </summary>
        public string extraerOriginalFileName(SignerInfoCollection signerInfoCollection)
        {
            try
            {
                for (int i = 0; i < signerInfoCollection.Count; i++)
                {
                    for (int j = 0; j < signerInfoCollection[i].SignedAttributes.Count; j++)
                    {
                        if (signerInfoCollection[i].SignedAttributes[j].Values[0] is Pkcs9DocumentName)
                        {
                            var originalFileName = (Pkcs9DocumentName)signerInfoCollection[i].SignedAttributes[j].Values[0];

                            if (originalFileName.RawData[0] != Asn1Tags.OctetString)
                            {
                                return "";
                            }

                            // Parses the raw attribute value and keeps only its content bytes,
                            // which hold the name as UTF-16.
                            var asn1 = new ASN1(originalFileName.RawData);
                            byte[] filename = asn1.Value;

                            int len = filename.Length;
                            // Removes the UTF-16 terminator. For example, "A" stored as 41 00 00
                            // 00 has length 4, byte 2 is zero, so the length drops to 2 and the
                            // result is "A".
                            if (filename[len - 2] == 0)
                                len -= 2; // Double-byte null.

                            return System.Text.Encoding.Unicode.GetString(filename, 0, len);
                        }
                    }
                }

                return "default.dat";
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Returns null for an object built by the stream constructor.
        /// </summary>
        public byte[] getClearText()
        {
            return clearText;
        }

        /// <summary>
        /// Returns null unless the attached byte-array constructor built this object.
        /// </summary>
        public string getOriginalFileName()
        {
            return originalFileName;
        }
    }
}

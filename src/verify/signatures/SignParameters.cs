/*
 * Holds the inputs a signature verifier reads: the signed document as bytes or as an open file
 * stream, a second stream for the clear document, detached signed content, revocation settings and
 * a PDF password. Each property is a bare get/set over its field with no checks, so nulls and
 * empty arrays pass through unchanged. Validation falls to the format verifiers that
 * VerifySignFactory builds with this object.
 */
using co.com.lorvoro.verify.certificates.revocation;
using System;
using System.IO;

namespace co.com.lorvoro.verify.signatures
{
    [Serializable]
    public class SignParameters
    {
        private byte[] documentSigned;
        /// <summary>
        /// The class only stores the streams and neither opens nor disposes them, so the caller
        /// that sets them keeps ownership.
        /// </summary>
        private FileStream documentStream;
        private FileStream documentClearStream;
        private byte[] signedContentDetached;
        private RevocationVerify revocationValidation;
        private string pdfPasswordCypher;

        public FileStream DocumentStream
        {
            get
            {
                return documentStream;
            }
            set
            {
                documentStream = value;
            }
        }

        public FileStream DocumentClearStream
        {
            get
            {
                return documentClearStream;
            }
            set
            {
                documentClearStream = value;
            }
        }

        public byte[] SignedContentDetached
        {
            get
            {
                return signedContentDetached;
            }

            set
            {
                signedContentDetached = value;
            }
        }

        public byte[] DocumentSigned
        {
            get
            {
                return documentSigned;
            }

            set
            {
                documentSigned = value;
            }
        }

        public RevocationVerify RevocationValidation
        {
            get
            {
                return revocationValidation;
            }

            set
            {
                revocationValidation = value;
            }
        }

        public string PdfPasswordCypher
        {
            get
            {
                return pdfPasswordCypher;
            }

            set
            {
                pdfPasswordCypher = value;
            }
        }
    }
}

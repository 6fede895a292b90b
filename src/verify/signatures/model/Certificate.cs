/*
 * Describes one signer's certificate in both .NET and BouncyCastle forms, along with the
 * SignerInfo parsed from its subject and issuer and optional time-stamp data. XmlVerifier fills
 * both forms from the same KeyInfo certificate and leaves the time-stamp members at their
 * defaults.
 */
using Org.BouncyCastle.X509;
using System;
using System.Security.Cryptography.X509Certificates;

namespace co.com.lorvoro.verify.signatures.model
{
    [Serializable]
    public class Certificate
    {
         private X509Certificate2 certificateX509;
         /// <summary>
         /// Starts at DateTime.MinValue, and TimeStamped starts at false, until a verifier sets
         /// them; nothing here keeps the two in step, so check TimeStamped before trusting this
         /// value.
         /// </summary>
         private DateTime timeStamp;
         private bool timeStamped;
         private Org.BouncyCastle.X509.X509Certificate certBoncyCastleX509;
         private SignerInfo signerInformation;

        public SignerInfo SignerInformation
        {
            get
            {
                return signerInformation;
            }

            set
            {
                signerInformation = value;
            }
        }

        public Org.BouncyCastle.X509.X509Certificate CertBoncyCastleX509
        {
            get
            {
                return certBoncyCastleX509;
            }

            set
            {
                certBoncyCastleX509 = value;
            }
        }

        public bool TimeStamped
        {
            get
            {
                return timeStamped;
            }

            set
            {
                timeStamped = value;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                return timeStamp;
            }

            set
            {
                timeStamp = value;
            }
        }

        public X509Certificate2 CertificateX509
        {
            get
            {
                return certificateX509;
            }

            set
            {
                certificateX509 = value;
            }
        }
    }
}

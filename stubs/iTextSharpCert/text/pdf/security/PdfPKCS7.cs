// Stand-in for iTextSharpCert (a renamed iTextSharp 5 that no registry serves): a PDF signature
// and the check of the latest one, handed on to iTextSharp.LGPLv2.Core. Certificates reach the
// library as BouncyCastle 1.9 types, converted through their DER encoding.
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Lgpl = iTextSharp.text.pdf;

namespace iTextSharpCert.text.pdf.security
{
    public class PdfPKCS7
    {
        private readonly Lgpl.PdfPkcs7 pkcs7;
        private readonly bool isTsp;

        internal PdfPKCS7(Lgpl.PdfPkcs7 pkcs7, Lgpl.PdfDictionary signature)
        {
            this.pkcs7 = pkcs7;
            isTsp = new Lgpl.PdfName("ETSI.RFC3161").Equals(signature.Get(Lgpl.PdfName.Subfilter));
        }

        public string SignName { get => pkcs7.SignName; set => pkcs7.SignName = value; }

        public X509Certificate SigningCertificate => new X509CertificateParser().ReadCertificate(pkcs7.SigningCertificate.GetEncoded());

        public DateTime SignDate => pkcs7.SignDate;

        /// <summary>Year 9999 when the signature carries no time-stamp.</summary>
        public DateTime TimeStampDate => pkcs7.TimeStampDate;

        /// <summary>True for a document time-stamp (SubFilter /ETSI.RFC3161).</summary>
        public bool IsTsp => isTsp;

        /// <summary>True while the signed byte ranges still match the signature.</summary>
        public bool Verify()
        {
            return pkcs7.Verify();
        }
    }

    public class LtvVerification
    {
        public enum CertificateOption
        {
            WHOLE_CHAIN
        }
    }

    public class VerificationOK
    {
    }

    public class LtvVerifier
    {
        private readonly PdfPKCS7 pkcs7;

        /// <summary>Takes the document's latest signature: the one that covers the most bytes.</summary>
        public LtvVerifier(PdfReader reader)
        {
            AcroFields fields = reader.AcroFields;
            List<string> names = fields.GetSignatureNames();
            pkcs7 = fields.VerifySignature(names[names.Count - 1]);
        }

        public PdfPKCS7 getPkcs7 => pkcs7;

        public LtvVerification.CertificateOption CertificateOption { get; set; }

        public bool OnlineCheckingAllowed { get; set; }

        public bool VerifyRootCertificate { get; set; }

        public List<VerificationOK> Verify(List<VerificationOK> result)
        {
            if (!pkcs7.Verify())
                throw new GeneralSecurityException("La firma " + pkcs7.SignName + " no supera la validación de integridad.");
            result.Add(new VerificationOK());
            return result;
        }
    }
}

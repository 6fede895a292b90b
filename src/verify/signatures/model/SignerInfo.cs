/*
 * Parses the comma-separated subject and issuer names of a certificate into attribute dictionaries
 * and bundles them with a signing date and named binary metadata. XmlVerifier builds one
 * SignerInfo from each certificate's Subject and Issuer strings.
 */
using System;
using System.Collections.Generic;

namespace co.com.lorvoro.verify.signatures.model
{
    [Serializable]
    public class DistinguishedName : Dictionary<string, string>
    {
        /// <summary>
        /// Splits on commas, then on '='. A part with no '=' or with more than one is dropped; the
        /// key is trimmed but the value is not. Add throws on a repeated key and the exception is
        /// swallowed, so the first value wins: for example, "CN=Ana, OU=A, OU=B" gives CN=Ana and
        /// OU=A. A null name throws from Split.
        /// </summary>
        public DistinguishedName(string distinguishedName) : base()
        {
            String[] dns = distinguishedName.Split(',');
            String[] miniDni = null;
            foreach (String str in dns)
            {
                miniDni = str.Split('=');
                if (miniDni.Length == 2)
                {
                    try
                    {
                        Add(miniDni[0].Trim(), miniDni[1]);
                    }
                    catch (Exception)
                    {
                        //Ignore this exception
                    }
                }
            }
        }

        public String getElement(String key)
        {
            // Null when the attribute is missing from the name.
            String value;
            TryGetValue(key, out value);
            return value;
        }
    }

    [Serializable]
    public class SignerInfo
    {
        private DistinguishedName signerDN;
        private DistinguishedName issuerDN;
        private DateTime signDate;
        /// <summary>
        /// Starts empty, so Metadata is never null unless a caller sets it to null.
        /// </summary>
        private Dictionary<String, byte[]> metadata = new Dictionary<String, byte[]>();

        public SignerInfo(String signerDN, String issuerDN, DateTime date)
        {
            this.issuerDN = new DistinguishedName(issuerDN);
            this.signerDN = new DistinguishedName(signerDN);
            this.signDate = date;

        }

        /// <summary>
        /// Leaves signDate at DateTime.MinValue; this is the overload XmlVerifier uses.
        /// </summary>
        public SignerInfo(String signerDN, String issuerDN)
        {
            this.issuerDN = new DistinguishedName(issuerDN);
            this.signerDN = new DistinguishedName(signerDN);
        }

        public DistinguishedName SignerDN
        {
            get
            {
                return signerDN;
            }

            set
            {
                signerDN = value;
            }
        }

        public DistinguishedName IssuerDN
        {
            get
            {
                return issuerDN;
            }

            set
            {
                issuerDN = value;
            }
        }

        public DateTime SignDate
        {
            get
            {
                return signDate;
            }

            set
            {
                signDate = value;
            }
        }

        public Dictionary<string, byte[]> Metadata
        {
            get
            {
                return metadata;
            }

            set
            {
                metadata = value;
            }
        }
    }
}

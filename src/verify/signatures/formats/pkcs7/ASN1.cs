using System;
using Org.BouncyCastle.Asn1;

namespace co.com.lorvoro.verify.signatures.formats.pkcs7
{
    /// <summary>
    /// Reads one DER OCTET STRING and keeps its value bytes.
    /// </summary>
    [Serializable]
    internal class ASN1
    {
        private byte[] value;

        public ASN1(byte[] data)
        {
            value = Asn1OctetString.GetInstance(Asn1Object.FromByteArray(data)).GetOctets();
        }

        public byte[] Value
        {
            get { return value; }
        }
    }
}

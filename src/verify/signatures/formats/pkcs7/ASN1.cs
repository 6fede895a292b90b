using System;

namespace co.com.lorvoro.verify.signatures.formats.pkcs7
{
    /// <summary>
    /// Reads one DER element (tag, length, value) and keeps its value bytes.
    /// </summary>
    [Serializable]
    internal class ASN1
    {
        private byte[] value;

        public ASN1(byte[] data)
        {
            int length = data[1];
            int offset = 2;
            // Long form: the low bits tell how many bytes the length takes.
            if ((length & 0x80) != 0)
            {
                int lengthBytes = length & 0x7F;
                length = 0;
                for (int i = 0; i < lengthBytes; i++)
                {
                    length = (length << 8) | data[offset++];
                }
            }
            value = new byte[length];
            Array.Copy(data, offset, value, 0, length);
        }

        public byte[] Value
        {
            get { return value; }
        }
    }
}

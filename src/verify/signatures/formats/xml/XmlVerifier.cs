using co.com.lorvoro.verify.signatures.exception;
using System;
using System.Collections;
using System.Collections.Generic;
using co.com.lorvoro.verify.signatures.model;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Ocsp;
using System.Security.Cryptography.Xml;
using co.com.lorvoro.verify.certificates;
using System.Xml;
using System.Security.Cryptography;
using System.Text;

namespace co.com.lorvoro.verify.signatures.formats.xml
{
    [Serializable]
    class XmlVerifier
    {
        private XmlDocument xmlDoc = new XmlDocument();
        private Dictionary<String, XmlElement> signers;
        private XmlNodeList signatureNodeList;

        public XmlVerifier(byte[] xmlBytes, ref Dictionary<String, Certificate> signersList)
        {
            signers = new Dictionary<String, XmlElement>();

            var memStream = new System.IO.MemoryStream(xmlBytes);
            // Clearing the resolver stops Load from fetching any external DTD or entity the
            // document refers to, so parsing never reaches outside the supplied bytes.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(memStream);
            // Matches by local tag name only, so every element named Signature counts, nested ones
            // included, whatever its namespace.
            signatureNodeList = xmlDoc.GetElementsByTagName("Signature");

            if (signatureNodeList.Count == 0)
            {
                throw new VerifySignException("El documento XML no tiene firmas digitales.");
            }

            for (var i = 0; i < signatureNodeList.Count; i++)
            {

                // Each X509Data can carry several certificates; all of them are tied to the same
                // Signature element, so each of them is later checked against that one signature.
                XmlElement signElement = (XmlElement)signatureNodeList[i]; //sign element exists in each xml file
                // Only the signature's own KeyInfo: a nested signature's KeyInfo belongs to that
                // signature, which this loop reads in its turn.
                var kNodelist = signElement.SelectNodes("*[name()='KeyInfo']");

                for (var j = 0; j < kNodelist.Count; j++)
                {
                    var x509DataNodelist = ((XmlElement)kNodelist[j]).GetElementsByTagName("X509Data");

                    for (var m = 0; m < x509DataNodelist.Count; m++)
                    {
                        KeyInfoX509Data keyinfo = new KeyInfoX509Data();

                        keyinfo.LoadXml((XmlElement)x509DataNodelist[m]);

                        var certList = keyinfo.Certificates;

                        for (int k = 0; k < certList.Count; k++)
                        {
                            Certificate cert = new Certificate();
                            cert.CertBoncyCastleX509 = Utils.GetBouncyCastleCertificate((X509Certificate2)certList[k]);
                            cert.CertificateX509 = (X509Certificate2)certList[k];
                            SignerInfo signerInfo = new SignerInfo(cert.CertificateX509.Subject, cert.CertificateX509.Issuer);
                            cert.SignerInformation = signerInfo;
                            // The key is the subject plus the number of certificates read before
                            // it, so a signer who signs twice gives two keys.
                            String key = cert.CertificateX509.Subject + signers.Count;
                            signersList.Add(key, cert);
                            // This key must match the one added to signersList, because
                            // verifyIntegrity looks up the signature element by that same key.
                            signers.Add(key, signElement);
                        }

                    }
                }


            }
        }

        /// <summary>
        /// Returns the certificates whose signature fails or throws during checking. An empty list
        /// means every signature checked out.
        /// </summary>
        public ArrayList verifyIntegrity(Dictionary<String, Certificate> signersList)
        {
            ArrayList errors = new ArrayList();
            XmlElement signElement;
            SignedXml signedXml;
            
            foreach (var key in signersList)
            {
                // Throws KeyNotFoundException if signersList holds a key that the constructor did
                // not add.
                signElement = signers[key.Key];

                // CheckSignature with no argument tries the keys found in the signature's own
                // KeyInfo. Only its certificates are kept, so that a bare key value, bound to no
                // certificate reported as signer, cannot pass the signature.
                signedXml = new SignedXml(xmlDoc);
                signedXml.LoadXml(signElement);
                KeyInfo certificates = new KeyInfo();
                foreach (KeyInfoClause clause in signedXml.KeyInfo)
                {
                    if (clause is KeyInfoX509Data)
                    {
                        certificates.AddClause(clause);
                    }
                }
                signedXml.KeyInfo = certificates;

                try
                {
                    if (!signedXml.CheckSignature())
                    {
                        errors.Add(key.Value); //certificates with errors
                    }
                } catch (Exception ex)
                {
                    errors.Add(key.Value); //certificates with errors
                }
              
            }
            return errors;
        }

        public ArrayList verifyIntegrityEnveloping(Dictionary<String, Certificate> signersList)
        {
            // The Reference of an enveloping Signature points by Id at the Object inside that same
            // Signature, which the document holds, so the check is the same as verifyIntegrity's.
            return verifyIntegrity(signersList);
        }

        public byte[] GetSHA1(String str)
        {
            // The ASCII encoding turns any character outside 0 to 127 into '?', so two strings
            // that differ only in such characters give the same hash.
            SHA1 sha1 = SHA1.Create();
            ASCIIEncoding encoding = new ASCIIEncoding();
            return sha1.ComputeHash(encoding.GetBytes(str));
        }

        //
        // Function Name: Base64Decode
        //
        // Description: 	Base64 Decode function - This function will take a valid Base64
        //					encoded string and convert it back to plain UTF-8 text. This
        //					function accepts a string but will throw an exception if the
        //					decode fails.
        //

        public string base64Decode(string data)
        {
            try
            {
                System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                System.Text.Decoder utf8Decode = encoder.GetDecoder();

                // Throws FormatException on input that is not valid Base64. The outer catch wraps
                // it with the original message appended.
                byte[] todecode_byte = System.Convert.FromBase64String(data);
                int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
                char[] decoded_char = new char[charCount];
                utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);
                string result = new String(decoded_char);
                return result;
            }
            catch (Exception e)
            {
                throw new Exception("Error in base64Decode" + e.Message);
            }
        }

    }
}

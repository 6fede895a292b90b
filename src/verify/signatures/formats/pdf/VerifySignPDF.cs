/*
 * Verifies signed PDF documents. extractSigners opens the PDF, with a password if one is set, and
 * turns each signature field into a Certificate entry plus its PdfPKCS7 object. verifyIntegrity
 * then checks each stored PdfPKCS7 and looks up the matching signer by field name, so it relies on
 * extractSigners having run first. Errors become coded messages in the response rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using co.com.lorvoro.commons;
using co.com.lorvoro.commons.messages;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.signatures.exception;
using co.com.lorvoro.verify.signatures.model;
using iTextSharpCert.text.exceptions;
using iTextSharpCert.text.pdf;
using iTextSharpCert.text.pdf.security;

namespace co.com.lorvoro.verify.signatures.formats.pdf
{
    [Serializable]
    class VerifySignPDF : VerifySign
    {

        public VerifySignPDF(SignParameters signParameters)
            : base(signParameters) 
        {
            verifyType = VerifySignFactory.PDFFile;
        }

        /// <summary>
        /// Runs alongside signers: each entry here was added together with a signers entry under
        /// its SignName.
        /// </summary>
        private List<PdfPKCS7> signsPdfPKCS7 = new List<PdfPKCS7>();
      

        protected override ProcessResponseVerify extractSigners()
        {
            ProcessResponseVerify resp = new ProcessResponseVerify();
            resp.setExito(true);
            PdfReader reader;
            try
            {              
                reader = null;
                if (singParameters.PdfPasswordCypher == null || singParameters.PdfPasswordCypher.Length == 0)
                {
                    reader = new PdfReader(singParameters.DocumentSigned);
                }
                else
                {
                    System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                    reader = new PdfReader(singParameters.DocumentSigned, encoding.GetBytes(singParameters.PdfPasswordCypher));
                }

                List<string> signatures = reader.AcroFields.GetSignatureNames();
                // A PDF with no signature fields fails with V402 and returns before any signer is
                // stored.
                if (signatures.Count == 0)
                {
                    MessageResponse mr = new MessageResponse();
                    mr.setCodigo("V402");
                    mr.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V402"));                   
                    resp.setExito(false);
                    resp.addMessage(mr);
                    return resp;
                }

                foreach (string name in signatures)
                {
                    // VerifySignature parses the signature; storing the field name in SignName
                    // lets verifyIntegrity find the matching signer.
                    PdfPKCS7 pk = reader.AcroFields.VerifySignature(name);
                    pk.SignName = name;

                    Certificate certificate = new Certificate();
                   
                    certificate.CertBoncyCastleX509 = pk.SigningCertificate;
                    certificate.CertificateX509 = certificates.Utils.GetX509Certificate2(pk.SigningCertificate);

                    SignerInfo signer = new SignerInfo(certificate.CertificateX509.Subject,
                                                       certificate.CertificateX509.Issuer);

                    certificate.SignerInformation = signer;
                    
                    //se valida si la firma tenia metadata
                    PdfDictionary d = reader.AcroFields.GetSignatureDictionary(name);
                    // Reads an optional custom dictionary from the signature dictionary; each
                    // entry's name without its leading slash becomes a metadata key, so /Author
                    // becomes Author, and the raw string bytes become the value.
                    PdfDictionary editorSig = (PdfDictionary)PdfReader.GetPdfObject(d.Get(new PdfName("ElectronicSignatureLorvoro")));

                    if (editorSig != null) 
                    {
                        Dictionary<string, byte[]> metaData = new Dictionary<string, byte[]>();
                        foreach (PdfName key in editorSig.Keys)
                        {
                            PdfString ps = (PdfString)PdfReader.GetPdfObject(editorSig.Get(key));
                            metaData.Add(key.ToString().Substring(1), ps.GetOriginalBytes());
                        }
                        certificate.SignerInformation.Metadata = metaData;
                    }
                    

                    // A MaxValue-year date means no timestamp; otherwise the timestamp date is
                    // kept, and verifySigners later uses it as the check date.
                    if (pk.TimeStampDate.Year != DateTime.MaxValue.Year)
                    {
                        certificate.TimeStamped = true;
                        certificate.TimeStamp = pk.TimeStampDate;                    
                    }

                    certificate.SignerInformation.SignDate = pk.SignDate;
                                       

                    signers.Add(pk.SignName, certificate);
                    signsPdfPKCS7.Add(pk);

                }

            }
            catch (InvalidPdfException) 
            {
                // A file the reader cannot parse as a PDF gives V401.
                MessageResponse mr = new MessageResponse();
                mr.setCodigo("V401");
                mr.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V401"));                
                resp.setExito(false);
                resp.addMessage(mr);                               
            }
            catch (Exception e)
            {
                // Any other failure records V400 with the exception message and type; signers
                // stored before the failure stay in both collections and are still checked by the
                // later steps.
                MessageResponse mr = new MessageResponse();
                mr.setCodigo("V400");
                mr.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V400") + e.Message + " " + e.GetType());                
                resp.setExito(false);
                resp.addMessage(mr);              
            }
            return resp;
        }

        /// <summary>
        /// Metodo que verifica la integridad del documento
        /// </summary>
        /// <returns></returns>
        protected override ProcessResponseVerify verifyIntegrity()
        {

            ProcessResponseVerify resp = new ProcessResponseVerify();
            resp.setExito(true);            

            foreach (PdfPKCS7 pkcs7 in signsPdfPKCS7)
            {
                // Verify checks the signature against the document bytes it covers; each failing
                // signature adds its own V450 message with the signer CN, and the loop goes on to
                // the rest.
                if (!pkcs7.Verify())
                {
                    Certificate parcialResultado = signers[pkcs7.SignName];
                    MessageResponse mr = new MessageResponse();
                    mr.setCodigo("V450");
                    mr.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V450") + " " + parcialResultado.SignerInformation.SignerDN.getElement("CN"));                    
                    resp.setExito(false);
                    resp.addMessage(mr);

                }
            }

            return resp;
        }   
               

    }
}

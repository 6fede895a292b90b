/*
 * Base for signed-document verifiers: subclasses extract signers and check integrity, and this
 * class checks each signer's certificate and merges the results. verifyDocument runs extraction,
 * then integrity unless the type is LargeCMS, then signer checks on request. Every message goes
 * into one response that succeeds only if every step ran succeeded. Signer checks build a
 * certificate verifier for each signer through the factory. The check date comes from the signer's
 * timestamp or the current time and is written into the shared revocation settings. The signers
 * dictionary filled during extraction is read by the later steps and copied into the response.
 */
using System;
using System.Collections.Generic;
using co.com.lorvoro.commons;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.certificates;
using co.com.lorvoro.verify.certificates.exception;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.verify.signatures.exception;
using co.com.lorvoro.verify.signatures.model;

namespace co.com.lorvoro.verify.signatures
{
    [Serializable]
    public abstract class VerifySign
    {
        /// <summary>
        /// variable que gurada la informacion de los signers
        /// </summary>
        protected Dictionary<string, Certificate> signers;

        /// <summary>
        /// Set by the subclass constructor, as VerifySignPDF does; verifyDocument calls Equals on
        /// it, so it must be non-null by then.
        /// </summary>
        protected string verifyType;

        protected SignParameters singParameters;
        
        public VerifySign(SignParameters singParameters) 
        {
            // Either the bytes or the stream satisfies this check, although the PDF code reads
            // only the DocumentSigned bytes.
            if (singParameters.DocumentSigned == null && singParameters.DocumentStream == null)
            {
                throw new VerifySignException("Error al inicializar el verificador de firmas. Debe ingresar los bytes o el stream del documento firmado.");
            }
            if (singParameters.RevocationValidation == null)
            {
                throw new VerifySignException("Error al inicializar el verificador de firmas. Debe ingresar el tipo de verificacion de revocación.");
            }
            this.singParameters = singParameters;
            this.signers = new Dictionary<string, Certificate>();
        }

        /// <summary>
        /// Metodo que extrae los signers
        /// </summary>
        /// <returns></returns>
        protected abstract ProcessResponseVerify extractSigners();

        /// <summary>
        /// verifica la integridad del documento firmado
        /// </summary>
        /// <returns></returns>
        protected abstract ProcessResponseVerify verifyIntegrity();


        /// <summary>
        /// Verifica la validez del certificado del signer
        /// </summary>
        /// <returns></returns>
        protected ProcessResponseVerify verifySigners()
        {
            ProcessResponseVerify resp = new ProcessResponseVerify();
            resp.setExito(true);

            iTextSharpCert.text.pdf.PdfReader reader = null;

            // The reader is opened only for the PDF subclass with at least one signer, and only
            // the LTV step below uses it.
            if (this.GetType().Equals(typeof(formats.pdf.VerifySignPDF)) && signers.Count > 0)
            {
                if (singParameters.PdfPasswordCypher == null || singParameters.PdfPasswordCypher.Length == 0)
                {
                    reader = new iTextSharpCert.text.pdf.PdfReader(singParameters.DocumentSigned);
                }
                else
                {
                    System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                    // ASCIIEncoding turns any non-ASCII password character into '?'.
                    reader = new iTextSharpCert.text.pdf.PdfReader(singParameters.DocumentSigned, encoding.GetBytes(singParameters.PdfPasswordCypher));
                }
            }

            List<string> names = new List<string>(signers.Keys);
            // Walks the signer names from last to first in the dictionary's key order.
            for (int k = names.Count; k > 0; k--)
            {

                if (this.GetType().Equals(typeof(formats.pdf.VerifySignPDF)))
                {
                    try
                    {
                        // LTV validation runs only when the parsed signature is a timestamp,
                        // offline and without a root check; its outcome never changes the
                        // response.
                        iTextSharpCert.text.pdf.security.LtvVerifier ltvVerifier = new iTextSharpCert.text.pdf.security.LtvVerifier(reader);
                        if (ltvVerifier.getPkcs7.IsTsp)
                        {
                            ltvVerifier.CertificateOption = iTextSharpCert.text.pdf.security.LtvVerification.CertificateOption.WHOLE_CHAIN;
                            ltvVerifier.OnlineCheckingAllowed = false;
                            ltvVerifier.VerifyRootCertificate = false;
                            List<iTextSharpCert.text.pdf.security.VerificationOK> lstVerificOk = new List<iTextSharpCert.text.pdf.security.VerificationOK>();
                            ltvVerifier.Verify(lstVerificOk);
                        }
                    }
                    catch (Org.BouncyCastle.Security.GeneralSecurityException)
                    {
                        // Whatever the LTV check gives, the signer's certificate is checked below.
                    }
                    catch (Exception)
                    {
                    }
                }

                Certificate cert;
                signers.TryGetValue(names[k - 1], out cert);

           
                //Si estampado es true se pasa la fecha del estampado a la verificacion
                CertificateParameters conf = new CertificateParameters();
                // The check date is written into the shared RevocationValidation object, so each
                // signer overwrites the previous signer's date and the last one stays on
                // singParameters after this method returns.
                if (cert.TimeStamped)
                {
                    singParameters.RevocationValidation.Calendar = cert.TimeStamp;
                }
                else
                {
                    singParameters.RevocationValidation.Calendar = DateTime.Now;
                }

                conf.RevocationVerify = singParameters.RevocationValidation;
                conf.CertificateX509 = cert.CertificateX509;

                VerifyCertificate verificador = null;

                try
                {
                    // Uses the X509 verifier variant, which the factory loads by type name from
                    // the verifiers namespace.
                    verificador = VerifyCertificatesFactory.GetVerifier(VerifyCertificatesFactory.certificateFromFileX509, conf);
                }
                catch (VerifyCertificateInitException ex) 
                {
                    // An incomplete configuration aborts the whole verification, whereas a failed
                    // certificate check below is only recorded.
                    throw new VerifySignException(commons.messages.GetMessageFromResource.consultarMensajeRespuesta("V150") + ex.Message);
                }

                try
                {
                    verificador.verify();
                }
                catch (VerifyCertificateException e)
                {
                    // Each failed signer adds its own V151 message naming the signer CN, and the
                    // loop goes on to the remaining signers.
                    MessageResponse mrVerify = new MessageResponse();
                    mrVerify.setCodigo("V151");
                    mrVerify.setMensaje("Firma con el certificado emitido a: " +
                    cert.SignerInformation.SignerDN.getElement("CN") + " " + e.Message);
                    resp.setExito(false);
                    resp.addMessage(mrVerify);
                }
            }

            return resp;
        }

        /// <summary>
        /// metoodo que verifca el documento 
        /// </summary>
        /// <param name="verifyCertificates"></param>
        /// <returns></returns>
        public ProcessResponseVerify verifyDocument(bool verifyCertificates)
        {
            ProcessResponseVerify resp = new ProcessResponseVerify();
            resp.setExito(true);

            // Later steps run even when extraction failed, working on whatever signers were
            // collected.
            ProcessResponseVerify aux = extractSigners();

            if (!aux.isExito())
            {
                resp.setExito(false);
                foreach (MessageResponse mr in aux.getMessageResponse())
                {
                    resp.getMessageResponse().AddLast(mr);
                }
            }

            // LargeCMS documents skip the integrity step.
            if (!verifyType.Equals("LargeCMS"))
            {

                aux = verifyIntegrity();
                if (!aux.isExito())
                {
                    resp.setExito(false);
                    foreach (MessageResponse mr in aux.getMessageResponse())
                    {
                        resp.getMessageResponse().AddLast(mr);
                    }
                }
            }

            if (verifyCertificates)
            {

                aux = verifySigners();
                if (!aux.isExito())
                {
                    resp.setExito(false);
                    foreach (MessageResponse mr in aux.getMessageResponse())
                    {
                        resp.getMessageResponse().AddLast(mr);
                    }
                }
            }

            // These hooks return null by default; subclasses override them to supply the file name
            // and the unsigned content.
            resp.setOriginalFileName(getOriginalFileName());

            // Signers are listed in dictionary enumeration order.
            List<Certificate> signsAux = new List<Certificate>();
            foreach (Certificate signerAux in signers.Values) {

                signsAux.Add(signerAux);
            }

            resp.setSigners(signsAux);

           resp.setDocumentClear(getClearDocument());

            return resp;
        }

        protected virtual byte[] getClearDocument() 
        {
           return null;
        }

        protected virtual string getOriginalFileName() 
        {
            return null;
        }

    }
}

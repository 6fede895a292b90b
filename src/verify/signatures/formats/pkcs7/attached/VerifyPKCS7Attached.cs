/*
 * Verifies a PKCS#7 signature that carries its signed content inside the same object.
 * extractSigners parses the input into a PKCS7SignedObject, fills the shared signers list, and
 * keeps the embedded content and file name. verifyIntegrity then checks those signers against the
 * same object. extractSigners has to run first: until it does, pkcs7Signed is null and
 * verifyIntegrity reports success without checking anything.
 */
using co.com.lorvoro.commons;
using co.com.lorvoro.commons.messages;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.signatures;
using co.com.lorvoro.verify.signatures.formats.pkcs7;
using co.com.lorvoro.verify.signatures.formats.pkcs7.attached;
using co.com.lorvoro.verify.signatures.model;
using System;
using System.Security.Cryptography;

namespace co.com.lorvoro.verify.signatures.formats.pkcs7.attached
{
    [Serializable]
    class VerifyPKCS7Attached:VerifySign
    {
        /// <summary>
        /// Set by extractSigners from the parsed object and handed out unchanged by
        /// getClearDocument.
        /// </summary>
        private byte[] clearSignedContent;
        private PKCS7SignedObject pkcs7Signed = null;
        private string originalFileName;
        public VerifyPKCS7Attached(SignParameters singParameters)
            : base(singParameters)
        {
            // Marks the run as attached. The stream constructor below takes verifyType by ref, so
            // parsing can replace this value.
            verifyType = VerifySignFactory.PKCS7AttachedFile;
        }
        protected override ProcessResponseVerify extractSigners()
        {
            ProcessResponseVerify processResponseVerify = new ProcessResponseVerify();
            // Starts as success, so a clean parse returns an empty, successful response; only the
            // catch blocks turn it into a failure.
            processResponseVerify.setExito(true);



            try
            {

                // DocumentSigned wins when both inputs are set. If neither is set, pkcs7Signed
                // stays null, the getClearText call throws, and the general catch reports it as
                // V200.
                if (singParameters.DocumentSigned != null)
                {
                    pkcs7Signed = new PKCS7SignedObject(singParameters.DocumentSigned, ref signers);
                }
                else if (singParameters.DocumentStream != null)
                {
                    // The stream path also takes DocumentClearStream and passes verifyType by ref,
                    // so the parsed object can change the verification type recorded for this run.
                    pkcs7Signed = new PKCS7SignedObject(singParameters.DocumentStream, singParameters.DocumentClearStream, ref signers, ref verifyType);
                }
                // Both values are read right after parsing, so a failure here still lands in the
                // catch blocks below.
                clearSignedContent = pkcs7Signed.getClearText();
                originalFileName = pkcs7Signed.getOriginalFileName();
            }
            catch (CryptographicException)
            {
                // Crypto-layer failures get the fixed V201 text, with no exception details added.
                MessageResponse message = new MessageResponse();
                message.setCodigo("V201");
                message.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V201"));

                processResponseVerify.setExito(false);
                processResponseVerify.addMessage(message);
            }
            catch (Exception e)
            {
                // Any other failure gets V200 with details appended: the resource text, then the
                // exception message, a space and the exception type name.
                MessageResponse message = new MessageResponse();
                message.setCodigo("V200");
                message.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V200") +
                                   e.Message +
                                   " " +
                                   e.GetType());

                processResponseVerify.setExito(false);
                processResponseVerify.addMessage(message);
            }
            return processResponseVerify;
        }

        protected override ProcessResponseVerify verifyIntegrity()
        {
            ProcessResponseVerify processResponseVerify = new ProcessResponseVerify();
            processResponseVerify.setExito(true);

            if (pkcs7Signed != null)
            {
                // Every certificate the object returns is treated as a failed signer. An empty
                // result leaves the response successful.
                foreach (Certificate cert in pkcs7Signed.verifyIntegrity(signers))
                {

                    MessageResponse message = new MessageResponse();
                    message.setCodigo("V250");
                    message.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V250") +
                                       " " +
                                       cert.SignerInformation.SignerDN.getElement("CN"));
                    // One returned certificate is enough to fail the whole check, and each one
                    // adds its own V250 message naming that signer's CN.
                    processResponseVerify.setExito(false);
                    processResponseVerify.addMessage(message);

                }
            }
            return processResponseVerify;
        }
        protected override byte[] getClearDocument()
        {
            return clearSignedContent;
        }

        protected override string getOriginalFileName()
        {
            return originalFileName;

        }
     }
}

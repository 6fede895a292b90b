/*
 * Verifies a PKCS#7 signature whose signed content is supplied separately from the signature.
 * extractSigners builds a PKCS7SignedObject from the signature and the detached content and fills
 * the shared signers list. verifyIntegrity then checks those signers against that object. If
 * extraction threw or has not run, pkcs7Signed is null and verifyIntegrity returns success with no
 * messages.
 */
using co.com.lorvoro.commons;
using co.com.lorvoro.commons.messages;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.signatures;
using co.com.lorvoro.verify.signatures.formats.pkcs7;
using co.com.lorvoro.verify.signatures.formats.pkcs7.detached;
using co.com.lorvoro.verify.signatures.model;
using System;
using System.Security.Cryptography;


namespace co.com.lorvoro.verify.signatures.formats.pkcs7.detached
{
    [Serializable]
    class VerifyPKCS7Detached:VerifySign
    {
        private PKCS7SignedObject pkcs7Signed = null;
        
        public VerifyPKCS7Detached(SignParameters singParameters)
            : base(singParameters)
        {
            // Set once here; unlike the attached stream path, extractSigners passes no verifyType
            // by ref.
            verifyType = VerifySignFactory.PKCS7DetachedFile;
        }
        protected override ProcessResponseVerify extractSigners()
        {
            ProcessResponseVerify processResponseVerify = new ProcessResponseVerify();
            // Starts as success; only the catch blocks below mark it failed.
            processResponseVerify.setExito(true);
            
            try
            {
                // Only DocumentSigned and SignedContentDetached are used, with no stream fallback.
                // No clear text or file name is kept from the parsed object.
                pkcs7Signed = new PKCS7SignedObject(singParameters.DocumentSigned, singParameters.SignedContentDetached, ref signers);
               
               
            }
            catch (CryptographicException)
            {
                // Crypto-layer failures set code V301 and add no exception details.
                MessageResponse message = new MessageResponse();
                message.setCodigo("V301");
                message.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V201"));

                processResponseVerify.setExito(false);
                processResponseVerify.addMessage(message);
            }
            catch (Exception e)
            {
                // Other failures get V300 plus the exception message and the type name, separated
                // by a space.
                MessageResponse message = new MessageResponse();
                message.setCodigo("V300");
                message.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V300") +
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
                // Each certificate returned counts as a failed signer and turns the whole response
                // into a failure; an empty result leaves it successful.
                foreach (Certificate cert in pkcs7Signed.verifyIntegrity(signers))
                {

                    MessageResponse message = new MessageResponse();
                    message.setCodigo("V350");
                    message.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V350") +
                                       cert.SignerInformation.SignerDN.getElement("CN"));

                    processResponseVerify.setExito(false);
                    processResponseVerify.addMessage(message);
                    
                }
            }
            // Messages appear in the order the certificates were returned.
            return processResponseVerify;
        }

        
    }
}

/*
 * Verifies enveloping XML signatures through XmlVerifier, using the same two-step flow as the
 * enveloped verifier but with its own codes. extractSigners builds the verifier and fills the
 * inherited signers dictionary, and reports V602 for a VerifySignException or V600 for other
 * errors. verifyIntegrity calls verifyIntegrityEnveloping and adds a V650 message for each failing
 * signer. If the verifier was never built, verifyIntegrity returns success with no messages.
 */
using System;
using co.com.lorvoro.commons;
using co.com.lorvoro.commons.messages;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.signatures.exception;
using co.com.lorvoro.verify.signatures.model;

namespace co.com.lorvoro.verify.signatures.formats.xml.enveloping
{
    [Serializable]
    internal class VerifyXmlEnveloping : VerifySign
    {
        private XmlVerifier xmlVerifier;


        public VerifyXmlEnveloping(SignParameters singParameters) : base(singParameters)
        {
            // Marks this instance as the enveloping XML type from the factory's constants.
            verifyType = VerifySignFactory.XmlEnvelopingFile;
        }


        protected override ProcessResponseVerify extractSigners()
        {
            var objProcess = new ProcessResponseVerify();

            objProcess.setExito(true);

            try
            {
                // The signers dictionary is passed by reference, so the signers extracted here are
                // the ones checked later.
                xmlVerifier = new XmlVerifier(singParameters.DocumentSigned, ref signers);
            }
            catch (VerifySignException)
            {
                var objMessage = new MessageResponse();
                objMessage.setCodigo("V602");
                objMessage.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V602"));
                objProcess.setExito(false);
                objProcess.addMessage(objMessage);
            }
            catch (Exception e)
            {
                var objMessage = new MessageResponse();
                objMessage.setCodigo("V600");
                // The message text for code V600 is followed by the exception's message and its
                // type name.
                objMessage.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V600") + e.Message + " " +
                                      e.GetType());
                objProcess.setExito(false);
                objProcess.addMessage(objMessage);
            }

            return objProcess;
        }


        protected override ProcessResponseVerify verifyIntegrity()
        {
            var response = new ProcessResponseVerify();
            // The response begins as successful, and any signer returned by the check turns it
            // into a failure.
            response.setExito(true);

            if (xmlVerifier != null)
            {
                // Each certificate returned here belongs to a signer whose enveloping signature
                // did not verify.
                foreach (Certificate failedSigner in xmlVerifier.verifyIntegrityEnveloping(signers))
                {
                    var objMessage = new MessageResponse();
                    objMessage.setCodigo("V650");
                    objMessage.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V650") +
                                          failedSigner.SignerInformation.SignerDN.getElement("CN"));
                    response.setExito(false);
                    response.addMessage(objMessage);
                }
            }

            return response;
        }
    }
}

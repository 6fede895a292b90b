/*
 * Verifies enveloped XML signatures by handing the work to XmlVerifier. extractSigners builds the
 * verifier, which fills the inherited signers dictionary, and maps any failure to a coded message.
 * verifyIntegrity then adds one coded message per signer whose signature fails. If extractSigners
 * has not run or has failed, xmlVerifier is null and verifyIntegrity returns a success response
 * with no messages.
 */
using System;
using co.com.lorvoro.commons;
using co.com.lorvoro.commons.messages;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.verify.signatures.exception;
using co.com.lorvoro.verify.signatures.model;

namespace co.com.lorvoro.verify.signatures.formats.xml.enveloped
{
    [Serializable]
    internal class VerifyXmlEnveloped : VerifySign
    {
        private XmlVerifier xmlVerifier;


        public VerifyXmlEnveloped(SignParameters singParameters) : base(singParameters)
        {
            verifyType = VerifySignFactory.XmlEnvelopedFile;
        }


        protected override ProcessResponseVerify extractSigners()
        {
            var objProcess = new ProcessResponseVerify();

            objProcess.setExito(true);

            try
            {
                // The verifier adds the signers it finds to the inherited dictionary, which
                // verifyIntegrity later passes back to it.
                xmlVerifier = new XmlVerifier(singParameters.DocumentSigned, ref signers);
            }
            catch (VerifySignException)
            {
                var objMessage = new MessageResponse();
                objMessage.setCodigo("V502");
                objMessage.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V502"));
                objProcess.setExito(false);
                objProcess.addMessage(objMessage);
            }
            catch (Exception e)
            {
                var objMessage = new MessageResponse();
                objMessage.setCodigo("V500");
                objMessage.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V500") + e.Message + " " +
                                      e.GetType());
                objProcess.setExito(false);
                objProcess.addMessage(objMessage);
            }

            return objProcess;
        }


        protected override ProcessResponseVerify verifyIntegrity()
        {
            var response = new ProcessResponseVerify();
            // Success is the starting state; each failing signer sets it to false and adds its own
            // message.
            response.setExito(true);

            if (xmlVerifier != null)
            {
                foreach (Certificate failedSigner in xmlVerifier.verifyIntegrity(signers))
                {
                    var objMessage = new MessageResponse();
                    objMessage.setCodigo("V550");
                    objMessage.setMensaje(GetMessageFromResource.consultarMensajeRespuesta("V550") +
                                          failedSigner.SignerInformation.SignerDN.getElement("CN"));
                    response.setExito(false);
                    response.addMessage(objMessage);
                }
            }

            return response;
        }
    }
}

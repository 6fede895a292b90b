/*
 * Console routine that verifies an XML enveloping signature under CRL_ONLY through the
 * XmlEnvelopingFile verifier. It prints "bien!" on success, or "mal!" followed by each message's
 * code and text on failure, then waits for input.
 */
using System;
using C = System.Console;
using System.IO;
using co.com.lorvoro.verify.signatures;
using co.com.lorvoro.verify.certificates.revocation;
using co.com.lorvoro.commons.response;
using co.com.lorvoro.commons;

namespace co.com.lorvoro.verifyXmlEnveloping
{
    class XmlEnveloping
    {
        /// <summary>
        /// Main method.
        /// </summary>
        /// <param name="args">Arguments.</param>
        static void Maiwn(string[] args)
        {
            SignParameters signParameters = new SignParameters();
            // The path is relative to the working directory, two folders up.
            String filePath = @"..\..\test\resources\XmlEnveloping\ArchivoFirmadoEnveloping.xml";
            signParameters.DocumentSigned =  File.ReadAllBytes(filePath);
            var verifyTypeRevocacion = new RevocationVerify(VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", @"http://ocsp.firmas.example");
            signParameters.RevocationValidation= (verifyTypeRevocacion);
            VerifySign verifyXmlEnveloping = VerifySignFactory.GetVerifier(VerifySignFactory.XmlEnvelopingFile, signParameters);

            ProcessResponseVerify processResponseVerify = verifyXmlEnveloping.verifyDocument(true);

            if (!processResponseVerify.isExito())
            {
                C.WriteLine("mal!");
                // Every message is printed, code first, whereas the enveloped tests stop at the
                // first one.
                foreach (MessageResponse mensaje in processResponseVerify.getMessageResponse())
                {
                    C.WriteLine("Código: " + mensaje.getCodigo());
                    C.WriteLine("Mensaje: " + mensaje.getMensaje());
                }
            }
            else
            {
                C.WriteLine("bien!");
            }
            // Console.Read holds the console until input arrives.
            C.Read();
        }
    }
}

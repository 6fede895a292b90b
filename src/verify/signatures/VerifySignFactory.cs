/*
 * Builds a signature verifier by reflection from a format suffix, calls the constructor that takes
 * SignParameters, and returns the result as VerifySign.
 */
using System;
using System.Linq.Expressions;
using co.com.lorvoro.verify.signatures.exception;
using System.Reflection;

namespace co.com.lorvoro.verify.signatures
{
    [Serializable]
    public class VerifySignFactory
    {
        public static String PDFFile = "pdf.VerifySignPDF";
        public static String PKCS7AttachedFile = "pkcs7.attached.VerifyPKCS7Attached";
        public static String PKCS7DetachedFile = "pkcs7.detached.VerifyPKCS7Detached";
        public static String XmlEnvelopedFile = "xml.enveloped.VerifyXmlEnveloped";
        public static String XmlEnvelopingFile = "xml.enveloping.VerifyXmlEnveloping";

        public static VerifySign GetVerifier(string typeVerifier, SignParameters certParams)
        {
            object objeto;
            Type type;

            // For example, PDFFile yields
            // co.com.lorvoro.verify.signatures.formats.pdf.VerifySignPDF; without an assembly
            // name, Type.GetType looks only in the calling assembly and mscorlib.
            type = Type.GetType("co.com.lorvoro.verify.signatures.formats." + typeVerifier);
            var ctor = type.GetConstructor(new[] { typeof(SignParameters) });

            try
            {
                objeto = ctor.Invoke(new object[] { certParams });
            }
            catch (Exception ex)
            {
                // Invoke wraps an exception thrown by the constructor in a
                // TargetInvocationException, so the inner exception's message is the one the
                // verifier raised.
                throw new VerifySignException(ex.InnerException.Message);
            }

            return (VerifySign)objeto;
        }
    }
}

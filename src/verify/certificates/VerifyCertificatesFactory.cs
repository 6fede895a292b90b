using System;
using System.Reflection;
using co.com.lorvoro.commons.messages;
using co.com.lorvoro.verify.certificates.exception;

namespace co.com.lorvoro.verify.certificates
{
    /// <summary>
    /// Verificador certificado factory
    /// </summary>
    [Serializable]
    public class VerifyCertificatesFactory
    {

        /// <summary>
        /// Tipo de proceso examina.
        /// </summary>
        public static String certificateFromFileBytes = "VerifyCertificateFromFileBytes";

        /// <summary>
        /// Tipo de proceso examina.
        /// </summary>
        public static String certificateFromFilePath = "VerifyCertificateFromFilePath";

        /// <summary>
        /// Tipo de proceso examina.
        /// </summary>
        public static String certificateFromFileX509 = "VerifyCertificatesFromX509";

        /// <summary>
        /// Metodo que retorna el tipo de verificador para certificados.
        /// </summary>
        /// <param name="typeVerifier">Tipo de verificador.</param>
        /// <param name="certParams">Parametros de configuracion del verificador.</param>
        /// <returns></returns>
        /// <exception cref="VerifyCertificateException">Exception del Servicio.</exception>
        public static VerifyCertificate GetVerifier(String typeVerifier, CertificateParameters certParams)
        {

            // The verifier class is looked up by name in the verifiers namespace. Type.GetType
            // with a name that is not assembly-qualified searches only this assembly and the core
            // library, and returns null when nothing matches.
            Type typeVerificador = Type.GetType("co.com.lorvoro.verify.certificates.verifiers."+typeVerifier);
            // The verifier type must have a public constructor taking exactly one
            // CertificateParameters.
            ConstructorInfo constructor = typeVerificador.GetConstructor(new Type[] { typeof(CertificateParameters) }); 
            object obj = null;
                                            
                try
                {
                    obj = constructor.Invoke( new object []{certParams});
                }
                catch (Exception e)
                {
                    // Constructor.Invoke wraps constructor exceptions in
                    // TargetInvocationException. The init exception is unwrapped so callers can
                    // catch it by its own type, as VerifySign does.
                    if (e.InnerException is VerifyCertificateInitException)
                    {
                        throw e.InnerException;
                    }
                    else
                    {
                        throw e;
                    }
                }
            
            // A type that does not derive from VerifyCertificate fails this cast with
            // InvalidCastException.
            return (VerifyCertificate)obj;
        }
    }
}

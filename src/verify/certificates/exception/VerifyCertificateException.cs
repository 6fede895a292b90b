/*
 * Exception type for certificate checks, with a static lookup that turns an error code into its
 * configured message text.
 */
using System;
using co.com.lorvoro.commons.messages;

namespace co.com.lorvoro.verify.certificates.exception
{
    [Serializable]
    public class VerifyCertificateException : Exception
    {
        private const long serialVersionUID = 1;

        /// <summary>
        /// Metodo obtiene el mensade de excepcion
        /// </summary>
        /// <param name="codigo"></param>
        /// <returns></returns>
        public static String getMessage(String codigo)
        {
            // A null reference and any other lookup failure each return a fallback text ending in
            // the code, so callers still get text that carries the code.
            try
            {
                return GetMessageFromResource.consultarMensajeRespuesta(codigo);
            }
            catch (NullReferenceException)
            {
                return "No se puede cargar el archivo de configuraciOn de errores (NullPointerException) : " + codigo;
            }
            catch (Exception)
            {
                return "No se puede cargar el archivo de configuraciOn de errores (MissingResourceException) : " + codigo;
            }
        }

        public VerifyCertificateException(string texto)
            : base(texto)
        {
        }
    }
}

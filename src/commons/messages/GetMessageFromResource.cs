using System;
using System.Resources;

namespace co.com.lorvoro.commons.messages
{
    /// <summary>
    /// Reads the response texts from the Messages resource that ships inside the library.
    /// </summary>
    [Serializable]
    public class GetMessageFromResource
    {
        private static readonly ResourceManager mensajes =
            new ResourceManager("co.com.lorvoro.commons.messages.Messages", typeof(GetMessageFromResource).Assembly);

        /// <summary>
        /// Metodo que retorna el texto del mensaje de un codigo.
        /// </summary>
        public static string consultarMensajeRespuesta(string codigo)
        {
            return mensajes.GetString(codigo);
        }
    }
}

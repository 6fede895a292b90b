using System;

namespace co.com.lorvoro.commons
{
    /// <summary>
    /// One message of a process result: its code and its text.
    /// </summary>
    [Serializable]
    public class MessageResponse
    {
        private string codigo;
        private string mensaje;

        public string getCodigo()
        {
            return codigo;
        }

        public void setCodigo(string codigo)
        {
            this.codigo = codigo;
        }

        public string getMensaje()
        {
            return mensaje;
        }

        public void setMensaje(string mensaje)
        {
            this.mensaje = mensaje;
        }
    }
}

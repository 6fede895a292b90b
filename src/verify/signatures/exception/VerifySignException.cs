/*
 * Exception for signed-document verification errors, raised when constructor parameters are
 * missing or a certificate verifier cannot be created.
 */
using System;

namespace co.com.lorvoro.verify.signatures.exception
{
    [Serializable]
    public class VerifySignException : Exception
    {

        public VerifySignException(string message)
            : base(message)
        {
        }
        public VerifySignException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

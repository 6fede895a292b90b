/*
 * Raised when a verifier is built with incomplete settings; the factory unwraps it from reflection
 * errors so callers can catch it directly.
 */
using System;

namespace co.com.lorvoro.verify.certificates.exception
{
    [Serializable]
    public class VerifyCertificateInitException : Exception
    {
        private const long serialVersionUID = 1;

        public VerifyCertificateInitException(String messange) : base(messange) { }

        public VerifyCertificateInitException(String messange, Exception inner)
            : base(messange, inner) { }
    }
}

/*
 * Exception raised when revocation lists cannot be obtained or read, carrying a message and,
 * optionally, the underlying cause.
 */
using System;

namespace co.com.lorvoro.verify.certificates.crl.exception
{
    [Serializable]
    public class VerifyCRLException : Exception
	{
		const long serialVersionUID = 1L;

		public VerifyCRLException(string messange): base(messange)
        {

        }

        public VerifyCRLException(string messange, Exception inner) : base (messange, inner)
        {

        }
    }
}

/*
 * String constants for the four revocation orders, compared with Equals against
 * RevocationVerify.VerifierType.
 */
using System;

namespace co.com.lorvoro.verify.certificates.revocation
{
    [Serializable]
    public class VerifyType
    {

        public VerifyType() { }

        public static String CRL_ONLY = "CRL_ONLY";

        public static String OCSP_ONLY = "OCSP_ONLY";

        public static String CRL_OCSP = "CRL_OCSP";

        public static String OCSP_CRL = "OCSP_CRL";

    }
}

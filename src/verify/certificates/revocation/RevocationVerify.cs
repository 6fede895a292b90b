using System;

namespace co.com.lorvoro.verify.certificates.revocation
{
    /// <summary>
    /// Clase Responsable de la capturar la configuracion de las cadenas
    /// para consultar CRL y OCSP
    /// </summary>
    [Serializable]
    public class RevocationVerify
    {
        //clave			utilizada por el canal SSL.
        private String keyStorePath;
        //Fecha revision del certificado.
        private DateTime calendar;

        //constante para saber si es local a file  
        public static readonly String CRL_DOWNLOAD_TYPE_LOCAL = "localCRL";

        //constante para saber si es remota ej a http  
        public static readonly String CRL_DOWNLOAD_TYPE_REMOTE = "remoteCRL";

        //Indicador de descarga de crl:  
        private Boolean crl;

        //Tipo de verificacion CRL-OCSP, CRL, CRL_OCSP, OCSP_CRL, OCSP  
        private String verifierType = "";

        //Tipo de descarga "localCRL" o "remoteCRL."  
        private String crlAccess = "";

        //Ruta de almacenamiento local de las CRL.  
        private String crlPathDirectory = "";

        //Ruta del ocsp.  
        private String oscpServer = "";

        //Indicador de empleo ocsp.  
        private Boolean ocsp;

        //Indicador de empleo proxy ocsp.
        private Boolean ocspProxy;

        //Servidor OCSP del proxy.
        private String proxyOscp = "";

        //Puerto del proxy.
        private String proxyOscpPort = "";

        //Usuario del proxy.
        private String proxyOscpUser = "";

        //clave del proxy.
        private String proxyOscpPassword = "";

        /// <summary>
        /// The mode decides the flags. crlAccess is set to local for every mode except OCSP_ONLY,
        /// where it stays "". oscpServer is stored only for modes that use OCSP. An unrecognised
        /// mode leaves both flags false, and a null mode throws at the first Equals.
        /// </summary>
        public RevocationVerify(String verifyType, DateTime calendar, String crlPathDirectory,
                String oscpServer)
        {

            verifierType = verifyType;
            this.crlPathDirectory = crlPathDirectory;
            if (verifyType.Equals(VerifyType.CRL_ONLY))
            {
                //directorio.  
                crlAccess = RevocationVerify.CRL_DOWNLOAD_TYPE_LOCAL;
                this.crl = true;
                this.ocsp = false;
                ocspProxy = false;
                this.crlPathDirectory = crlPathDirectory;
            }
            if (verifyType.Equals(VerifyType.OCSP_ONLY))
            {
                this.crl = false;
                this.ocsp = true;
                this.oscpServer = oscpServer;
                this.crlPathDirectory = crlPathDirectory;
            }
            if (verifyType.Equals(VerifyType.CRL_OCSP))
            {
                crlAccess = RevocationVerify.CRL_DOWNLOAD_TYPE_LOCAL;
                this.crl = true;
                this.ocsp = true;
                this.oscpServer = oscpServer;
                this.crlPathDirectory = crlPathDirectory;
            }
            if (verifyType.Equals(VerifyType.OCSP_CRL))
            {
                crlAccess = RevocationVerify.CRL_DOWNLOAD_TYPE_LOCAL;
                this.crl = true;
                this.ocsp = true;
                this.oscpServer = oscpServer;
                this.crlPathDirectory = crlPathDirectory;
            }

            this.calendar = calendar;
        }

        public Boolean Crl
        {
            set { this.crl = value; }
            get { return this.crl; }
        }

        /// <summary>
        /// Changing the mode after construction does not recompute crlAccess, oscpServer or the
        /// flags set by the constructor.
        /// </summary>
        public String VerifierType 
        {
            set { this.verifierType = value; }
            get { return this.verifierType; }
        }

        public String KeyStorePath
        {
            set { this.keyStorePath = value; }
            get { return this.keyStorePath; }
        }

        public String OscpServer
        {
            get { return this.oscpServer; }
        }

        public Boolean OcspProxy
        {
            get { return this.ocspProxy; }
        }

        public String ProxyOscp
        {
            get { return this.proxyOscp; }
        }

        public String ProxyOscpPort
        {
            get { return this.proxyOscpPort; }
        }

        public String ProxyOscpUser 
        {
            get { return this.proxyOscpUser; }
        }

        public String ProxyOscpPassword 
        {
            get { return this.proxyOscpPassword; }
        }

        public String CrlAccess
        {
            get { return this.crlAccess; }
        }

        public String CrlPathDirectory 
        {
            get { return this.crlPathDirectory; }
        }

        /// <summary>
        /// Validity, chain and revocation are all judged at this date. VerifySign overwrites it for
        /// each signer on the same shared instance.
        /// </summary>
        public DateTime Calendar
        {
            set { this.calendar = value; }
            get { return this.calendar; }
        }
        public Boolean Ocsp 
        {
            get { return this.ocsp; }
        }

    }
}

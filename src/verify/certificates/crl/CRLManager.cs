using System;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Collections.Generic;
using Org.BouncyCastle.X509;
using System.Net;
using Org.BouncyCastle.Security.Certificates;
using co.com.lorvoro.verify.certificates.crl.exception;
using Org.BouncyCastle.Asn1;
using System.Text;
using System.Text.RegularExpressions;
using VerifyDotNet.source.co.com.lorvoro.verify.certificates.crl;

namespace co.com.lorvoro.verify.certificates.crl
{
    /// <summary>
    /// Builds a dictionary of revocation lists, either read from a local folder or downloaded from
    /// the signer certificate's distribution point.
    /// </summary>
    [Serializable]
	class CRLManager
	{
		/*
		 * Object ID para obtener la url de la CRL del certificado.
		 */
		public const string CRL_DISTRIBUTION_POINT_OID = "2.5.29.31";
		/*
		 * Protocolo por el cual se obtiene la informacion de la CRL
		 */
		public const string CRL_DISTRIBUTION_POINT_PROTOCOLE = "http://";
		/*
		 * Extension de la CRL
		 */
		public const string CRL_EXT = ".crl";
		/*
		 * Tipo de descarga local
		 */
		public const string CRL_DOWNLOAD_TYPE_LOCAL = "localCRL";
		/*
		 * Tipo de descarga remota
		 */
		public const string CRL_DOWNLOAD_TYPE_REMOTE = "remoteCRL";
		/// <summary>
		/// Remote loading reads only chain[0], so the array must have at least one element there.
		/// </summary>
		private X509Certificate2[] _chain;
		/// <summary>
		/// Only remote loading stores its result here; local loading returns the dictionary without
		/// setting this.
		/// </summary>
		private Dictionary<string, X509Crl> _crlArray;
		private string _crlDownloadType;
		private string _localCrlPath;
		private string certificateCN;

		/*
		 * <param name="chain">Cadena de certificados de la firma</param>
		 * <param name="crlDownloadType">Forma en que se obttendrán las CRL</param>
		 * <param name="localCrlPath">Ruta donde se almacenaran las CRL</param>
		 */
		public CRLManager (X509Certificate2[] chain, string crlDownloadType, string localCrlPath, string certificateCN)
		{
			this._chain = chain;
			this._crlDownloadType = crlDownloadType;
			this._localCrlPath = localCrlPath;
            this.certificateCN = certificateCN;
        }
		
		public X509Certificate2[] chain {
			get {
				return _chain;
			}
			set {
				_chain = value;
			}
		}
		
		public Dictionary<string, X509Crl> crlArray {
			get {
				return _crlArray;
			}
			set {
				_crlArray = value;
			}
		}
		
		public string crlDownloadType {
			get {
				return _crlDownloadType;
			}
			set {
				_crlDownloadType = value;
			}
		}
		
		public string localCrlPath {
			get {
				return _localCrlPath;
			}
			set {
				_localCrlPath = value;
			}
		}
		
		
		/*
		 * Obtiene el directorio de las CRLs, directamente en linea o en una carpeta local.
		 * 
		 * <param name="chain">Cadena de certificados de la firma</param>
		 * <param name="crlDownloadType">Forma en que se obttendrán las CRL</param>
		 * <param name="localCrlPath">Ruta donde se almacenaran las CRL</param>
		 * <returns>Listado de CRLs</returns>
		 * <throws>VerifyCRLException</throws>
		 */
		public Dictionary<string, X509Crl> loadCRL ()
		{
			// crlDownloadType must not be null, or Equals throws. Any value other than localCRL
			// falls through to remote loading.
			if (crlDownloadType.Equals (CRL_DOWNLOAD_TYPE_LOCAL)) {
				return this.loadLocalCRL ();
			} else if (crlDownloadType.Equals (CRL_DOWNLOAD_TYPE_REMOTE)) {
				return this.loadRemoteCRL ();
			} else {
				return this.loadRemoteCRL ();
			}
		}
		
		/*
		 * Para recoger la lista de CRLs de un directorio local
		 * 
		 * <param name="chain">Cadena de certificados de la firma</param>
		 * <param name="localCrlPath">Ruta donde se almacenaran las CRL</param>
		 * <returns>Listado de CRLs</returns>
		 * <throws>VerifyCRLException</throws>
		 */
		private Dictionary<string, X509Crl> loadLocalCRL ()
		{
			Dictionary<string,X509Crl> crlList;
			
			try {
				crlList = new Dictionary<string, X509Crl> ();
				X509CrlParser crlParser = new X509CrlParser ();
				// Lists only the files at the top level of the folder. A missing folder throws
				// DirectoryNotFoundException, which is an IOException and lands in the second
				// catch.
				string[] ficheros = System.IO.Directory.GetFiles(localCrlPath);
                for (int i = 0; i < ficheros.Length; i++)
                {
					try {
                        // A file that cannot be read or parsed is skipped by the empty catch. A
                        // folder with no usable CRL therefore gives an empty dictionary, not an
                        // error.
                        X509Crl crl = crlParser.ReadCrl(System.IO.File.ReadAllBytes(ficheros[i]));

                        // Splits the issuer name on commas and keeps the CN part, so
                        // "C=CO,O=X,CN=Root" gives the key "CN=Root". If several parts start with
                        // CN= the last one wins, and with none the key is the empty string.
                        string[] ssCrlCN = crl.IssuerDN.ToString().Split(',');
                        string crlCN = "";
                        for (int j = 0; j < ssCrlCN.Length; j++)
                        {
                            if (ssCrlCN[j].Trim().StartsWith("CN="))
                            {
                                crlCN = ssCrlCN[j].Trim();
                            }
                        }

                        // Add throws on a duplicate key and the inner catch swallows it. For two
                        // CRLs from the same issuer CN, only the first file in listing order is
                        // kept.
                        crlList.Add(crlCN, crl);

                    } catch (Exception)
                    {
					}
				}
				return crlList;
			} catch (FileNotFoundException e) {
				string s = "No hay archivos validos de CRL en el directorio " + localCrlPath;
				throw new VerifyCRLException (s + ". " + e.Message);
			} catch (IOException e) {
				string s = "Hubo un error al leer las CRLs en el directorio " + localCrlPath;
				throw new VerifyCRLException (s + ". " + e.Message);
			}
		}
		
		/*
		 * Para recoger la lista de CRLs partiendo desde el certificado.
		 * <param name="chain">Cadena de certificados de la firma</param>
		 * <returns>Listado de CRLs</returns>
		 * <throws>VerifyCRLException</throws>
		 */
		private Dictionary<string, X509Crl> loadRemoteCRL ()
		{
			Dictionary<string,X509Crl> crls = new Dictionary<string, X509Crl> ();
			X509Certificate2 cert = chain[0];
			if (cert != null) {
				Org.BouncyCastle.X509.X509Certificate certificate = Utils.GetBouncyCastleCertificate(cert);
				Asn1OctetString enc = certificate.GetExtensionValue (CRL_DISTRIBUTION_POINT_OID);
				if (enc == null) {
					throw new VerifyCRLException ("El certificado no tiene punto de distribución de la CRL.");
				}
				string encodeStr = Encoding.ASCII.GetString(enc.GetDerEncoded());
				string[] result = System.Text.RegularExpressions.Regex.Split(encodeStr, CRL_DISTRIBUTION_POINT_PROTOCOLE);

				bool crlExtCorrecta = false;
				for (int t = 0; t < result.Length; t++) {
					// LastIndexOf drops everything after the final ".crl" in the piece. Only the
					// first piece that contains ".crl" is downloaded, because of the break.
					int dotCrl = result [t].LastIndexOf (CRL_EXT);
					if (dotCrl != -1 && !crlExtCorrecta) {
						string url = CRL_DISTRIBUTION_POINT_PROTOCOLE+result[t].Substring (0, dotCrl) + CRL_EXT;
                        X509Crl crl = downloadCRL(url);

                        // The key is the CN passed by the caller, not the CRL issuer used by local
                        // loading, so keys differ between the two modes. If no URL is found, the
                        // dictionary is empty.
                        crls.Add(certificateCN, crl);
						crlExtCorrecta = true;
						break;
					}
				}
			}
			crlArray = crls;
			return crls;
		}
		/*
		 * Crea la lista de CRLs descargandola las CRL que encuentra en el certificado
		 * <param name="chain">Cadena de certificados de la firma</param>
		 * <returns>Listado de CRLs</returns>
		 * <throws>VerifyCRLException</throws>
		 */
        private X509Crl downloadCRL (string url)
		{
            WebClient clienteCrl;
            byte[] myData;
            X509CrlParser Crlparser;
            X509Crl crl;
			try {
				clienteCrl = new WebClient();
				myData = clienteCrl.DownloadData(new Uri(url));
				Crlparser = new X509CrlParser ();
				crl = Crlparser.ReadCrl (myData);
				return crl;
			} catch (IOException e) {
				string s1 = "Hubo un error al leer la CRL";
				throw new VerifyCRLException (s1 + ". " + e.Message);
			} catch (CertificateException e) {
				string s1 = "Hubo un error al leer la CRL";
				throw new VerifyCRLException (s1 + ". " + e.Message);
			} catch (WebException e) {
				string s1 = "Hubo un error al leer la CRL";
				throw new VerifyCRLException (s1 + ". " + e.Message);
			}
		}
	}
}

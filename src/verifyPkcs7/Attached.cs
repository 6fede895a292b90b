/*
 * Runs the PKCS#7 attached-signature verifier over sample signed files and checks that each result
 * matches what the case expects. Every verifying routine first fills a SignParameters with the
 * signed data. It then attaches a RevocationVerify built from a revocation mode, the current time,
 * a CRL folder path and an OCSP address (or null), asks VerifySignFactory for the
 * PKCS7AttachedFile verifier with those parameters, and calls verifyDocument(true), in that order.
 * The response's isExito flag picks the branch: failures expose messages, successes expose
 * signers. Three static helpers pull single attributes out of a certificate subject string for the
 * console listings.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.IO;

namespace co.com.lorvoro.verifyPkcs7
{
	/// <summary>
	/// Only methods carrying TestMethod run under MSTest; Main1 and attached have no such attribute
	/// and run only when called directly.
	/// </summary>
	[TestClass]
	public class  Attached
	{
        

        /// <summary>
        /// Expects the revoked-signature sample to fail under CRL_ONLY. A success result reaches
        /// Assert.Fail, while on failure each message is passed to Assert.IsTrue(true, ...), which
        /// always passes.
        /// </summary>
        [TestMethod]
        public void FirmaRevocada()
        {
            co.com.lorvoro.verify.signatures.SignParameters signParameters = new co.com.lorvoro.verify.signatures.SignParameters();
            signParameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pkcs7\167_20130305111610_1.zip.p7z");
            // Arguments in order: revocation mode, the current time from DateTime.Now, the CRL
            // folder path and the OCSP responder address; this case points at a different CRL
            // folder than the other CRL_ONLY cases.
            co.com.lorvoro.verify.certificates.revocation.RevocationVerify revocationVerify = new co.com.lorvoro.verify.certificates.revocation.RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl/normal", @"http://ocsp.firmas.example");
            signParameters.RevocationValidation = (revocationVerify);
		    co.com.lorvoro.verify.signatures.VerifySign verifyPKCS7 = co.com.lorvoro.verify.signatures.VerifySignFactory.GetVerifier(co.com.lorvoro.verify.signatures.VerifySignFactory.PKCS7AttachedFile, signParameters);
		    co.com.lorvoro.commons.response.ProcessResponseVerify processResponseVerify = verifyPKCS7.verifyDocument(true);
            // Without braces the else binds to this if, not to the foreach, so the foreach alone
            // is the true branch.
            if (!processResponseVerify.isExito())
                foreach (co.com.lorvoro.commons.MessageResponse mensaje in processResponseVerify.getMessageResponse())
                {
                    Assert.IsTrue(true, mensaje.getMensaje());
                }
            else Assert.Fail("El documento tiene firmas inválidas.");

        }
        /// <summary>
        /// Console routine using CRL_OCSP: it writes the recovered content to disk, prints each
        /// signer's subject fields and issuer and signer DN entries, prints FIN and then blocks on
        /// Console.Read until input arrives.
        /// </summary>
        static void Main1()
		{
			co.com.lorvoro.verify.signatures.SignParameters signParameters = new co.com.lorvoro.verify.signatures.SignParameters();
            signParameters.DocumentSigned =  File.ReadAllBytes(@"..\..\test\resources\pkcs7\PKCS7AttachedCo_4.p7z");
			co.com.lorvoro.verify.certificates.revocation.RevocationVerify revocationVerify = new co.com.lorvoro.verify.certificates.revocation.RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_OCSP, DateTime.Now, @"C:/CRL/crl", @"http://ocsp.firmas.example");
		    signParameters.RevocationValidation = (revocationVerify);
		    co.com.lorvoro.verify.signatures.VerifySign verifyPKCS7 = co.com.lorvoro.verify.signatures.VerifySignFactory.GetVerifier(co.com.lorvoro.verify.signatures.VerifySignFactory.PKCS7AttachedFile, signParameters);
		    co.com.lorvoro.commons.response.ProcessResponseVerify processResponseVerify = verifyPKCS7.verifyDocument(true);

            
		    // The clear content is written under the original file name, which File.WriteAllBytes
		    // resolves against the current working directory and overwrites if it already exists;
		    // this happens before isExito is checked, so it runs on a failed verification too.
		    byte[] documentoClaro = processResponseVerify.getDocumentClear();
		    string nombreOriginal = processResponseVerify.getOriginalFileName();
		    System.IO.File.WriteAllBytes(nombreOriginal, documentoClaro);

            System.Console.WriteLine(nombreOriginal);

			// Both locals are reused by every loop below; each iteration just reassigns them.
			co.com.lorvoro.verify.signatures.model.Certificate cert;
			string key;
			if (!processResponseVerify.isExito())
			{
				foreach(co.com.lorvoro.commons.MessageResponse mensaje in processResponseVerify.getMessageResponse())
				{
					System.Console.WriteLine(mensaje.getMensaje());

					System.Console.WriteLine();
					// This signer loop sits inside the message loop, so the signers are printed
					// once per message: with two messages the whole signer list appears twice.
					foreach(co.com.lorvoro.verify.signatures.model.Certificate certTmp in processResponseVerify.getSigners())
					{
						cert = certTmp;
						// SubjectName.Name yields the subject as comma-separated key=value pairs,
						// the format the three helpers split on.
						System.Console.WriteLine("Cedula: " + getCedulaFirmante(cert.CertificateX509.SubjectName.Name));
						System.Console.WriteLine("Nombre: " + getNombreFirmante(cert.CertificateX509.SubjectName.Name));
						System.Console.WriteLine("Nit: " + getNitFirmante(cert.CertificateX509.SubjectName.Name));
						System.Console.WriteLine("INFORMACION CERTIFICADO EMISOR....");
						// Keys enumerates the issuer DN's attribute names, and getElement looks up
						// the value for each one.
						foreach(string keyEmisor in cert.SignerInformation.IssuerDN.Keys)
						{
							key = keyEmisor;
							System.Console.WriteLine(key + " = " + cert.SignerInformation.IssuerDN.getElement(key));
						}
						System.Console.WriteLine("INFORMACION CERTIFICADO FIRMANTE....");
						foreach(string keyFirmante in cert.SignerInformation.SignerDN.Keys)
						{
							key = keyFirmante;
							System.Console.WriteLine(key + " = " + cert.SignerInformation.SignerDN.getElement(key));
						}
					}
				}
			}
			else
			{
				// On success the signer list is printed once, with a blank line after each signer.
				foreach(co.com.lorvoro.verify.signatures.model.Certificate certTmp in processResponseVerify.getSigners())
				{
					cert = certTmp;
					System.Console.WriteLine("Cedula: " + getCedulaFirmante(cert.CertificateX509.SubjectName.Name));
					System.Console.WriteLine("Nombre: " + getNombreFirmante(cert.CertificateX509.SubjectName.Name));
					System.Console.WriteLine("Nit: " + getNitFirmante(cert.CertificateX509.SubjectName.Name));
					System.Console.WriteLine("INFORMACION CERTIFICADO EMISOR....");
					foreach(string keyEmisor in cert.SignerInformation.IssuerDN.Keys)
					{
						key = keyEmisor;
						System.Console.WriteLine(key + " = " + cert.SignerInformation.IssuerDN.getElement(key));
					}
					System.Console.WriteLine("INFORMACION CERTIFICADO FIRMANTE....");
					foreach(string keyFirmante in cert.SignerInformation.SignerDN.Keys)
					{
						key = keyFirmante;
						System.Console.WriteLine(key + " = " + cert.SignerInformation.SignerDN.getElement(key));
					}
					System.Console.WriteLine();
				}
				Assert.IsTrue(true);
			}
			System.Console.Write("FIN");
			System.Console.Read();
		}
		/// <summary>
		/// Scans the subject for a CN attribute by splitting on ',' and then each piece on '=',
		/// comparing the trimmed key, so " CN=Test User" still matches. Each match overwrites the
		/// previous one, so the last CN wins, and null comes back when there is none. Example:
		/// "CN=Test User, O=Org" splits into "CN=Test User" and " O=Org", and the first piece
		/// yields "Test User".
		/// </summary>
		protected static string getNombreFirmante(string subject)
		{
			// char.Parse(",") turns the one-character string into the ',' char that Split takes.
			string[] elementosSubject = subject.Split(char.Parse(","));
			string[] elementos;
			string nombre = null;
			foreach(string elemento in elementosSubject)
			{
				elementos = elemento.Split(char.Parse("="));
				if (elementos[0].Trim().Equals("CN"))
				{
					nombre = elementos[1];
				}
			}
			return nombre;
		}

		/// <summary>
		/// Same scan as getNombreFirmante but accepts either of two OID attribute names; if both
		/// appear, whichever comes later in the subject is returned, and null when neither is
		/// present.
		/// </summary>
		protected static string getCedulaFirmante(string subject)
		{
			string[] elementosSubject = subject.Split(char.Parse(","));
			string[] elementos;
			string cedula = null;
			foreach(string elemento in elementosSubject)
			{
				elementos = elemento.Split(char.Parse("="));
				if (elementos[0].Trim().Equals("OID.1.3.6.1.4.1.23267.2.2"))
				{
					cedula = elementos[1];
				}

				if (elementos[0].Trim().Equals("OID.1.3.6.1.4.1.4710.1.3.1"))
				{
					cedula = elementos[1];
				}
			}
			return cedula;
		}

		/// <summary>
		/// Same scan with a single OID attribute name; returns the text after '=' for that
		/// attribute, or null when it is absent.
		/// </summary>
		protected static string getNitFirmante(string subject)
		{
			string[] elementosSubject = subject.Split(char.Parse(","));
			string[] elementos;
			string nit = null;
			foreach(string elemento in elementosSubject)
			{
				elementos = elemento.Split(char.Parse("="));
				if (elementos[0].Trim().Equals("OID.1.3.6.1.4.1.23267.2.3"))
				{
					nit = elementos[1];
				}
			}
			return nit;
		}

        /// <summary>
        /// Stream-based variant with no TestMethod attribute. The signed file is opened for reading
        /// and the clear output file is created, both handed to the parameters in place of byte
        /// arrays, and revocation runs as OCSP_ONLY.
        /// </summary>
        public void attached()
        {
            co.com.lorvoro.verify.signatures.SignParameters signParameters = new co.com.lorvoro.verify.signatures.SignParameters();
            string filePath = @"C:\Users\usuario.prueba\Documents\LORVORO\Escritorio\Backup_Usuario\prueba\te.txt.p7z";
            string fileClear = @"C:\Users\usuario.prueba\Documents\LORVORO\Escritorio\Backup_Usuario\prueba\te.txt";

		    // FileMode.Open throws FileNotFoundException when the signed file is missing, before
		    // any verification starts.
		    signParameters.DocumentStream=(new FileStream(filePath, FileMode.Open));
            // FileMode.Create makes the output file, or truncates an existing one, right here
            // before verifyDocument runs.
            signParameters.DocumentClearStream =(new FileStream(fileClear,FileMode.Create));
            
		    co.com.lorvoro.verify.certificates.revocation.RevocationVerify revocationVerify = new co.com.lorvoro.verify.certificates.revocation.RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.OCSP_ONLY, DateTime.Now, @"C:/CRL/crl", @"http://ocsp.firmas.example");
		    signParameters.RevocationValidation = (revocationVerify);
		    co.com.lorvoro.verify.signatures.VerifySign verifyPKCS7 = co.com.lorvoro.verify.signatures.VerifySignFactory.GetVerifier(co.com.lorvoro.verify.signatures.VerifySignFactory.PKCS7AttachedFile, signParameters);
		    co.com.lorvoro.commons.response.ProcessResponseVerify processResponseVerify = verifyPKCS7.verifyDocument(true);

			string key;
			// On failure only the messages are printed; unlike in Main1, the signers are listed
			// only on success.
			if (!processResponseVerify.isExito())
			{
				foreach(co.com.lorvoro.commons.MessageResponse mensaje in processResponseVerify.getMessageResponse())
				{
					System.Console.WriteLine(mensaje.getMensaje());
				}
			}
			else
			{
				foreach(co.com.lorvoro.verify.signatures.model.Certificate cert in processResponseVerify.getSigners())
				{
					System.Console.WriteLine("INFORMACION CERTIFICADO EMISOR....");
					foreach(string keyEmisor in cert.SignerInformation.IssuerDN.Keys)
					{
						key = keyEmisor;
						System.Console.WriteLine(key + " = " + cert.SignerInformation.IssuerDN.getElement(key));
					}
					System.Console.WriteLine("INFORMACION CERTIFICADO FIRMANTE....");
					foreach(string keyFirmante in cert.SignerInformation.SignerDN.Keys)
					{
						key = keyFirmante;
						System.Console.WriteLine(key + " = " + cert.SignerInformation.SignerDN.getElement(key));
					}
                    System.Console.WriteLine();
                }
				Assert.IsTrue(true);
			}
			System.Console.Write("FIN");
			
			System.Console.Read();
        }


        /// <summary>
        /// Expects the integrity-failure sample to fail: success hits Assert.Fail, and a failure
        /// result passes whatever its messages say.
        /// </summary>
        [TestMethod]
        public void FirmaFallaIntegridad()
        {
            co.com.lorvoro.verify.signatures.SignParameters signParameters = new co.com.lorvoro.verify.signatures.SignParameters();
            signParameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pkcs7\firma2i.p7z");
            co.com.lorvoro.verify.certificates.revocation.RevocationVerify revocationVerify = new co.com.lorvoro.verify.certificates.revocation.RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", @"http://ocsp.firmas.example");
            signParameters.RevocationValidation = (revocationVerify);
		    co.com.lorvoro.verify.signatures.VerifySign verifyPKCS7 = co.com.lorvoro.verify.signatures.VerifySignFactory.GetVerifier(co.com.lorvoro.verify.signatures.VerifySignFactory.PKCS7AttachedFile, signParameters);
		    co.com.lorvoro.commons.response.ProcessResponseVerify processResponseVerify = verifyPKCS7.verifyDocument(true);
            if (!processResponseVerify.isExito())
                foreach (co.com.lorvoro.commons.MessageResponse mensaje in processResponseVerify.getMessageResponse())
                {
                    Assert.IsTrue(true, mensaje.getMensaje());
                }
            else Assert.Fail("El documento falla por integridad.");
        }

        /// <summary>
        /// Same shape as FirmaFallaIntegridad with another sample, again under CRL_ONLY and
        /// expecting a failed verification.
        /// </summary>
        [TestMethod]
        public void FirmaFallaRevocado()
        {
            co.com.lorvoro.verify.signatures.SignParameters signParameters = new co.com.lorvoro.verify.signatures.SignParameters();
            signParameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pkcs7\firma2.p7z");
            co.com.lorvoro.verify.certificates.revocation.RevocationVerify revocationVerify = new co.com.lorvoro.verify.certificates.revocation.RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", @"http://ocsp.firmas.example");
            signParameters.RevocationValidation = (revocationVerify);
		    co.com.lorvoro.verify.signatures.VerifySign verifyPKCS7 = co.com.lorvoro.verify.signatures.VerifySignFactory.GetVerifier(co.com.lorvoro.verify.signatures.VerifySignFactory.PKCS7AttachedFile, signParameters);
		    co.com.lorvoro.commons.response.ProcessResponseVerify processResponseVerify = verifyPKCS7.verifyDocument(true);
            if (!processResponseVerify.isExito())
                foreach (co.com.lorvoro.commons.MessageResponse mensaje in processResponseVerify.getMessageResponse())
                {
                    Assert.IsTrue(true, mensaje.getMensaje());
                }
            else Assert.Fail("El documento tiene firmas inválidas.");
        }

        /// <summary>
        /// Third failure case: a success result fails the test with the integrity message.
        /// </summary>
        [TestMethod]
        public void FirmaFallaIntegridad3()
        {
            co.com.lorvoro.verify.signatures.SignParameters signParameters = new co.com.lorvoro.verify.signatures.SignParameters();
            signParameters.DocumentSigned = File.ReadAllBytes(@"..\..\test\resources\pkcs7\firmai.p7z");
            co.com.lorvoro.verify.certificates.revocation.RevocationVerify revocationVerify = new co.com.lorvoro.verify.certificates.revocation.RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/temp/crl", @"http://ocsp.firmas.example");
            signParameters.RevocationValidation = (revocationVerify);
		    co.com.lorvoro.verify.signatures.VerifySign verifyPKCS7 = co.com.lorvoro.verify.signatures.VerifySignFactory.GetVerifier(co.com.lorvoro.verify.signatures.VerifySignFactory.PKCS7AttachedFile, signParameters);
		    co.com.lorvoro.commons.response.ProcessResponseVerify processResponseVerify = verifyPKCS7.verifyDocument(true);
            if (!processResponseVerify.isExito())
                foreach (co.com.lorvoro.commons.MessageResponse mensaje in processResponseVerify.getMessageResponse())
                {
                    Assert.IsTrue(true, mensaje.getMensaje());
                }
            else Assert.Fail("El documento tiene fallas de integridad.");
        }

        /// <summary>
        /// Expects success under CRL_ONLY with a null OCSP address. The sample comes from an
        /// absolute path, so File.ReadAllBytes throws on a machine where that file is absent.
        /// </summary>
        [TestMethod]
        public void FirmaValida2()
        {
            co.com.lorvoro.verify.signatures.SignParameters signParameters = new co.com.lorvoro.verify.signatures.SignParameters();
            signParameters.DocumentSigned = File.ReadAllBytes(@"C:\Users\usuario.prueba\Desktop\resume\resume.pdf.p7z");
            co.com.lorvoro.verify.certificates.revocation.RevocationVerify revocationVerify = new co.com.lorvoro.verify.certificates.revocation.RevocationVerify(co.com.lorvoro.verify.certificates.revocation.VerifyType.CRL_ONLY, DateTime.Now, @"c:/crl/crl", null);
            signParameters.RevocationValidation = (revocationVerify);
            co.com.lorvoro.verify.signatures.VerifySign verifyPKCS7 = co.com.lorvoro.verify.signatures.VerifySignFactory.GetVerifier(co.com.lorvoro.verify.signatures.VerifySignFactory.PKCS7AttachedFile, signParameters);
            co.com.lorvoro.commons.response.ProcessResponseVerify processResponseVerify = verifyPKCS7.verifyDocument(true);
            // A failed verification fails the test with its first message.
            if (!processResponseVerify.isExito())
                foreach (co.com.lorvoro.commons.MessageResponse mensaje in processResponseVerify.getMessageResponse())
                {
                    Assert.Fail(mensaje.getMensaje());
                }
            else
            {
                Assert.IsTrue(true);
            }
        }
	}
}

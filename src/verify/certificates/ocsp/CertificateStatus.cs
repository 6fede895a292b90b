using System;

///<summary>
///Revocation status code.
///</summary>
namespace co.com.lorvoro.verify.certificates.ocsp
{

 	/// <summary>
 	/// Marked Serializable so the status can be stored or passed by standard .NET serialization.
 	/// </summary>
 	[Serializable()]
	public enum CertificateStatus
	{
		Good,
		Revoked,
		/// <summary>
		/// Unknown is a separate third result and counts neither as Good nor as Revoked.
		/// </summary>
		Unknown
	}
}

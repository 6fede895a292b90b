/*
 * Pairs a hash string with an open FileStream in one mutable holder, reachable both through public
 * fields and through get/set methods.
 */
using System.IO;

namespace VerifyDotNet.source.co.com.lorvoro.verify.certificates.crl
{
    class CRLHash
    {
        public string hash;
        public FileStream pathArchivo;

        /// <summary>
        /// Stores both arguments as given; the stream is neither opened nor disposed here, so its
        /// lifetime stays with the caller.
        /// </summary>
        public CRLHash(string hash, FileStream pathArchivo)
        {
            this.hash = hash;
            this.pathArchivo = pathArchivo;
        }

        public string getHash()
        {
            return hash;
        }

        public void setHash(string hash)
        {
            this.hash = hash;
        }

        public FileStream getPathArchivo()
        {
            return pathArchivo;
        }

        public void setPathArchivo(FileStream pathArchivo)
        {
            this.pathArchivo = pathArchivo;
        }
    }
}

// Stand-in for iTextSharpCert (a renamed iTextSharp 5 that no registry serves): the exception
// that the PdfReader stand-in throws for bytes that are not a PDF.
using System.IO;

namespace iTextSharpCert.text.exceptions
{
    public class InvalidPdfException : IOException
    {
        public InvalidPdfException(string message) : base(message)
        {
        }
    }
}

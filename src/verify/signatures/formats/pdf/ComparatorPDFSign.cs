/*
 * Orders PDF signatures by time in ascending order, using a signature's timestamp date when it has
 * one and its signing date otherwise.
 */
using System;
using System.Collections.Generic;
using iTextSharpCert.text.pdf.security;

namespace co.com.lorvoro.verify.signatures.formats.pdf
{
    [Serializable]
    class ComparatorPDFSign : IComparer<PdfPKCS7>
    {
        public int Compare(PdfPKCS7 u1, PdfPKCS7 u2)
        {
            DateTime d1 = returnDate(u1);
            DateTime d2 = returnDate(u2);
            if (d1 > d2)
            {
                return 1;
            }
            if (d1 < d2)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Equality is by reference only.
        /// </summary>
        public override bool Equals(Object o)
        {
           return (this == o);
            
        }

        private DateTime returnDate(PdfPKCS7 sign) 
        {
            // A TimeStampDate whose year equals DateTime.MaxValue's year counts as no timestamp,
            // the same test VerifySignPDF uses.
            return sign.TimeStampDate.Year != DateTime.MaxValue.Year ? sign.TimeStampDate : sign.SignDate;
        }
      
    }
}

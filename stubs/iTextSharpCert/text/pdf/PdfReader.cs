// Stand-in for iTextSharpCert (a renamed iTextSharp 5 that no registry serves): the reader, form
// fields and PDF objects that VerifyDotNet calls, handed on to iTextSharp.LGPLv2.Core.
using System.Collections.Generic;
using System.IO;
using iTextSharpCert.text.exceptions;
using Lgpl = iTextSharp.text.pdf;

namespace iTextSharpCert.text.pdf
{
    public class PdfReader
    {
        internal readonly Lgpl.PdfReader reader;

        public PdfReader(byte[] pdf) : this(pdf, null)
        {
        }

        public PdfReader(byte[] pdf, byte[] ownerPassword)
        {
            try
            {
                reader = new Lgpl.PdfReader(pdf, ownerPassword);
            }
            catch (Lgpl.BadPasswordException)
            {
                throw;
            }
            catch (IOException e)
            {
                throw new InvalidPdfException(e.Message);
            }
        }

        public AcroFields AcroFields => new AcroFields(reader.AcroFields);

        public static PdfObject GetPdfObject(PdfObject obj)
        {
            return obj == null ? null : PdfObject.Wrap(Lgpl.PdfReader.GetPdfObject(obj.obj));
        }
    }

    public class AcroFields
    {
        private readonly Lgpl.AcroFields fields;

        internal AcroFields(Lgpl.AcroFields fields)
        {
            this.fields = fields;
        }

        /// <summary>Names of the signature fields, the one that covers the most bytes last.</summary>
        public List<string> GetSignatureNames()
        {
            return new List<string>(fields.GetSignatureNames());
        }

        public security.PdfPKCS7 VerifySignature(string name)
        {
            return new security.PdfPKCS7(fields.VerifySignature(name), fields.GetSignatureDictionary(name));
        }

        public PdfDictionary GetSignatureDictionary(string name)
        {
            return (PdfDictionary)PdfObject.Wrap(fields.GetSignatureDictionary(name));
        }
    }

    public class PdfObject
    {
        internal readonly Lgpl.PdfObject obj;

        internal PdfObject(Lgpl.PdfObject obj)
        {
            this.obj = obj;
        }

        /// <summary>
        /// Only dictionaries, names and strings get their own wrapper types. Arrays, numbers and
        /// other objects come back as a plain PdfObject, whereas iTextSharp 5 returns them as
        /// PdfArray, PdfNumber and so on.
        /// </summary>
        internal static PdfObject Wrap(Lgpl.PdfObject obj)
        {
            if (obj is Lgpl.PdfDictionary dictionary)
                return new PdfDictionary(dictionary);
            if (obj is Lgpl.PdfName name)
                return new PdfName(name);
            if (obj is Lgpl.PdfString text)
                return new PdfString(text);
            return obj == null ? null : new PdfObject(obj);
        }

        public override string ToString()
        {
            return obj.ToString();
        }
    }

    public class PdfDictionary : PdfObject
    {
        internal PdfDictionary(Lgpl.PdfDictionary dictionary) : base(dictionary)
        {
        }

        public ICollection<PdfName> Keys
        {
            get
            {
                List<PdfName> keys = new List<PdfName>();
                foreach (Lgpl.PdfName key in ((Lgpl.PdfDictionary)obj).Keys)
                    keys.Add(new PdfName(key));
                return keys;
            }
        }

        public PdfObject Get(PdfName key)
        {
            return Wrap(((Lgpl.PdfDictionary)obj).Get((Lgpl.PdfName)key.obj));
        }
    }

    /// <summary>ToString gives the name with its slash: "/Name".</summary>
    public class PdfName : PdfObject
    {
        public PdfName(string name) : base(new Lgpl.PdfName(name))
        {
        }

        internal PdfName(Lgpl.PdfName name) : base(name)
        {
        }
    }

    public class PdfString : PdfObject
    {
        internal PdfString(Lgpl.PdfString text) : base(text)
        {
        }

        public byte[] GetOriginalBytes()
        {
            return ((Lgpl.PdfString)obj).GetOriginalBytes();
        }
    }
}

/*
 * Defines serializable result holders: a base response with a success flag and an ordered message
 * list, and a derived verification response that adds signer certificates, the cleared document
 * bytes, a file name and a verify type. An internal holder keeps a set of signer name fields as
 * private strings, each with a paired getter and setter. Callers fill a response through setters
 * and addMessage, then read it back through getters. Nothing here validates or copies values.
 */
using System;
using System.Collections.Generic;
using co.com.lorvoro.verify.signatures.model;

namespace co.com.lorvoro.commons.response
{
    /// <summary>
    /// Result of a process: whether it succeeded and the messages that it gathered.
    /// </summary>
    [Serializable]
    public class ProcessResponse
    {
        /// <summary>
        /// Defaults to false, so a response reports failure until setExito(true) is called.
        /// </summary>
        private bool exito;
        /// <summary>
        /// There is no setter, so the list created here, which starts empty, is the one returned
        /// for the object's life.
        /// </summary>
        private LinkedList<MessageResponse> messageResponse = new LinkedList<MessageResponse>();

        public bool isExito()
        {
            return exito;
        }

        public void setExito(bool exito)
        {
            this.exito = exito;
        }

        /// <summary>
        /// Returns the live list, so items a caller adds or removes change this response directly.
        /// </summary>
        public LinkedList<MessageResponse> getMessageResponse()
        {
            return messageResponse;
        }

        /// <summary>
        /// Appends at the tail, so messages come back in the order they were added, with duplicates
        /// kept.
        /// </summary>
        public void addMessage(MessageResponse message)
        {
            messageResponse.AddLast(message);
        }
    }

    /// <summary>
    /// Holds thirteen string fields with one getter and one setter each; all start as null, and
    /// setters store values unchanged.
    /// </summary>
    [Serializable]
    internal class Firmante
    {
        private string CN;
        private string C;
        private string GIVENNAME;
        private string L;
        private string O;
        private string OU;
        private string ST;
        private string STREET;
        private string T;
        private string SERIALNUMBER;
        private string E;
        private string CC;
        private string NIT;

        public string getCN()
        {
            return CN;
        }

        public string getC()
        {
            return C;
        }

        public string getGIVENNAME()
        {
            return GIVENNAME;
        }

        public string getL()
        {
            return L;
        }

        public string getO()
        {
            return O;
        }

        public string getOU()
        {
            return OU;
        }

        public string getST()
        {
            return ST;
        }

        public string getSTREET()
        {
            return STREET;
        }

        public string getT()
        {
            return T;
        }

        public string getSERIALNUMBER()
        {
            return SERIALNUMBER;
        }

        public string getE()
        {
            return E;
        }

        public string getCC()
        {
            return CC;
        }

        public string getNIT()
        {
            return NIT;
        }

        public void setCN(string cN)
        {
            this.CN = cN;
        }

        public void setC(string c)
        {
            this.C = c;
        }

        public void setGIVENNAME(string gIVENNAME)
        {
            this.GIVENNAME = gIVENNAME;
        }

        public void setL(string l)
        {
            this.L = l;
        }

        public void setO(string o)
        {
            this.O = o;
        }

        public void setOU(string oU)
        {
            this.OU = oU;
        }

        public void setST(string sT)
        {
            this.ST = sT;
        }

        public void setSTREET(string sTREET)
        {
            this.STREET = sTREET;
        }

        public void setT(string t)
        {
            this.T = t;
        }

        public void setSERIALNUMBER(string sERIALNUMBER)
        {
            this.SERIALNUMBER = sERIALNUMBER;
        }

        public void setE(string e)
        {
            this.E = e;
        }

        public void setCC(string cC)
        {
            this.CC = cC;
        }

        public void setNIT(string nIT)
        {
            this.NIT = nIT;
        }
    }

    /// <summary>
    /// Inherits the success flag and message list from the base response; the fields below add the
    /// verification output.
    /// </summary>
    [Serializable]
    public class ProcessResponseVerify : ProcessResponse
    {
        /// <summary>
        /// Null until setSigners runs; the list reference is stored and returned as is, so later
        /// changes to it show here.
        /// </summary>
        private List<Certificate> signers;
        /// <summary>
        /// Same handling as signers: the array passed in is the one later returned, so edits by
        /// either side show in both.
        /// </summary>
        private byte[] documentClear;
        private System.IO.Stream documentClearStream;
        private string originalFileName;
        private string verifyType;

        public ProcessResponseVerify() : base()
        {
        }

        public List<Certificate> getSigners()
        {
            return this.signers;
        }

        public void setSigners(List<Certificate> signers)
        {
            this.signers = signers;
        }

        public byte[] getDocumentClear()
        {
            return this.documentClear;
        }

        public void setDocumentClear(byte[] documentClear)
        {
            this.documentClear = documentClear;
        }

        public string getOriginalFileName()
        {
            return originalFileName;
        }

        public void setOriginalFileName(string originalFileName)
        {
            this.originalFileName = originalFileName;
        }

        public string getVerifyType()
        {
            return verifyType;
        }

        public void setVerifyType(string verifyType)
        {
            this.verifyType = verifyType;
        }
    }
}

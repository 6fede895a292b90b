/*
 * Wraps native Windows crypto handles in SafeHandle subclasses, so each handle is released by its
 * matching Win32 call when the wrapper is disposed or finalized. Every wrapper treats 0 and -1 as
 * invalid and offers a Null instance around IntPtr.Zero. Each has a private parameterless
 * constructor, which lets P/Invoke marshalling create the wrapper when a native call returns one.
 * The static Win32 class declares only the release functions that these ReleaseHandle overrides
 * call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32.SafeHandles;

namespace co.com.lorvoro.verify.signatures.formats.pkcs7.LargeCMS
{
    public class SafeNTHeapHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeNTHeapHandle() : base(true)
        {
        }


        public SafeNTHeapHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }


        public static SafeNTHeapHandle Null
        {
            // Wrapping zero makes IsInvalid true, so SafeHandle never calls ReleaseHandle for this
            // instance and disposing it does nothing.
            get { return new SafeNTHeapHandle(IntPtr.Zero); }
        }

        protected override bool ReleaseHandle()
        {
            // The pointer must come from Marshal.AllocHGlobal, because FreeHGlobal is its matching
            // release call.
            Marshal.FreeHGlobal(handle);
            // Returning true reports a successful release, so the runtime raises no release-failed
            // diagnostic.
            return true;
        }
    }

    internal class SafeCSPHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeCSPHandle() : base(true)
        {
        }


        public SafeCSPHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }


        public static SafeCSPHandle Null
        {
            get { return new SafeCSPHandle(IntPtr.Zero); }
        }


        protected override bool ReleaseHandle()
        {
            // CryptReleaseContext requires its flags argument to be zero.
            Win32.CryptReleaseContext(handle, 0);
            return true;
        }
    }

    internal class SafeStoreHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeStoreHandle() : base(true)
        {
        }


        public SafeStoreHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }


        public static SafeStoreHandle Null
        {
            get { return new SafeStoreHandle(IntPtr.Zero); }
        }


        protected override bool ReleaseHandle()
        {
            // Flag value 1 is CERT_CLOSE_STORE_FORCE_FLAG, which makes the store close even if
            // certificate contexts from it are still referenced.
            Win32.CertCloseStore(handle, 1);
            return true;
        }
    }

    internal class SafeMsgHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeMsgHandle() : base(true)
        {
        }


        public SafeMsgHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }


        public static SafeMsgHandle Null
        {
            get { return new SafeMsgHandle(IntPtr.Zero); }
        }


        protected override bool ReleaseHandle()
        {
            Win32.CryptMsgClose(handle);
            return true;
        }
    }


    internal class SafeCertContextHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeCertContextHandle() : base(true)
        {
        }

        public SafeCertContextHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }


        public static SafeCertContextHandle Null
        {
            get { return new SafeCertContextHandle(IntPtr.Zero); }
        }


        protected override bool ReleaseHandle()
        {
            Win32.CertFreeCertificateContext(handle);
            return true;
        }
    }

    /// <summary>
    /// Windows functions that release the handles above.
    /// </summary>
    internal static class Win32
    {
        /// <summary>
        /// SetLastError lets callers read the failure code through Marshal.GetLastWin32Error, but
        /// the ReleaseHandle overrides ignore the boolean result.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CryptMsgClose(IntPtr hCryptMsg);

        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CertFreeCertificateContext(IntPtr pCertContext);
    }
}

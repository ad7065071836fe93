using System;
using System.Runtime.InteropServices;
using System.Security;
using Welmeno.CardManager.Card.Logging;

namespace Welmeno.CardManager.Card.Win32.MD
{
    /// <summary>Microsoft Windows minidriver module.</summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public class MinidriverModule : IDisposable
    {
        /// <summary>CardGetKOVData(PCONTEXT_INFO, const BYTE *, DWORD, BYTE *, DWORD, DWORD *, DWORD)</summary>
        /// <remarks>
        /// Not all MDRVs support this method, but this is the MD/CSP API, not the MD API.
        /// </remarks>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int PFN_CARD_GET_KOV_DATA(
            [In] byte[] keyBlob,
            [In] int keyBlobLen,
            [Out] byte[] data,
            [In] int dataLen,
            out int result,
            [In] uint flags);

        /// <summary>The logger.</summary>
        private static readonly ILog _log = LogManager.GetLogger<MinidriverModule>();

        /// <summary>True if this object has been disposed.</summary>
        private bool _isDisposed;

        /// <summary>Minidriver module.</summary>
        private SafeLibraryHandle _module;

        /// <summary>CardAcquireContext method.</summary>
        private PFN_CARD_ACQUIRE_CONTEXT _cardAcquireContextDelegate;

        /// <summary>CardGetKOVData method.</summary>
        private PFN_CARD_GET_KOV_DATA _cardGetKOVData;

        /// <summary>Initializes a new instance of the <see cref="MinidriverModule"/> class.</summary>
        private MinidriverModule()
        {
        }

        /// <summary>Create a <see cref="MinidriverModule"/> instance.</summary>
        /// <param name="moduleName">The name of the smart card minidriver.</param>
        /// <returns>A new <see cref="MinidriverModule"/> instance.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="moduleName"/> == <see langword="null"/> or empty.</exception>
        /// <exception cref="Win32ExceptionEx"><paramref name="moduleName"/> could not be loaded as an MDRV DLL.</exception>
        [SecurityCritical]
        public static MinidriverModule Create(string moduleName)
        {
            _log.EntryFormat("Create() <= {0}: {1}", "moduleName", moduleName);
            if (string.IsNullOrEmpty(moduleName)) { throw new ArgumentNullException("moduleName"); }

            // The instance is created before the library is loaded so that the catch block can
            // release a partly initialized module.
            var r = new MinidriverModule();
            try
            {
                // The last Win32 error is read right after the failing call, before any other call
                // can overwrite it.
                r._module = Win32Native.LoadLibrary(moduleName);
                if (r._module.IsInvalid)
                {
                    throw new Win32ExceptionEx(Marshal.GetLastWin32Error());
                }

                // CardAcquireContext is mandatory. A DLL without this export is rejected, and the
                // library is unloaded.
                var funcPtr = Win32Native.GetProcAddress(r._module, "CardAcquireContext");
                if (funcPtr == IntPtr.Zero)
                {
                    throw new Win32ExceptionEx(Marshal.GetLastWin32Error());
                }

                // The delegate points into the loaded library and is valid only while _module
                // stays loaded.
                r._cardAcquireContextDelegate = Marshal.GetDelegateForFunctionPointer<PFN_CARD_ACQUIRE_CONTEXT>(funcPtr);

                // CardGetKOVData: Not all MDRVs support this method, but this is the MD/CSP API, not the MD API.
                funcPtr = Win32Native.GetProcAddress(r._module, "CardGetKOVData");
                // This export is optional. If it is absent the field stays null, and
                // CardGetKOVData throws NotSupportedException.
                if (funcPtr != IntPtr.Zero)
                {
                    r._cardGetKOVData = Marshal.GetDelegateForFunctionPointer<PFN_CARD_GET_KOV_DATA>(funcPtr);
                }
            }
            catch (Exception)
            {
                // Releases the library on any failure. The bare throw then rethrows with the
                // original stack.
                r.Dispose();
                throw;
            }

            _log.Exit("Create() =>");
            return r;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            _log.Entry("Dispose() <=");
            // Dispose can be called repeatedly, because _module is set to null after the first
            // release.
            _isDisposed = true;
            if (_module != null)
            {
                _module.Dispose();
                _module = null;
            }

            _log.Exit("Dispose() =>");
            GC.SuppressFinalize(this);
        }

        /// <summary>Throws an <c>ObjectDisposedException</c> if the object is disposed.</summary>
        /// <exception cref="ObjectDisposedException">The minidriver is disposed.</exception>
        private void ThrowIfDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("MinidriverModule");
            }
        }

        /// <summary>Gets the <c>CardAcquireContext</c> function as a delegate.</summary>
        /// <returns><c>CardAcquireContext</c>.</returns>
        internal PFN_CARD_ACQUIRE_CONTEXT CardAcquireContextDelegate
        {
            [SecurityCritical]
            get
            {
                ThrowIfDisposed();
                // The returned delegate calls into the library, so it must not be invoked after
                // this module is disposed.
                return _cardAcquireContextDelegate;
            }
        }

        /// <summary>CardGetKOVData method.</summary>
        /// <exception cref="NotSupportedException">The minidriver module doesn't support this function.</exception>
        [SecurityCritical]
        internal byte[] CardGetKOVData(byte[] keyBlob, uint flags)
        {
            ThrowIfDisposed();
            if (_cardGetKOVData == null)
            {
                throw new NotSupportedException();
            }

            // This is a two-call pattern. The first call passes a null buffer only to learn the
            // required size in length.
            int length = 0, result;
            var hr = _cardGetKOVData(keyBlob, keyBlob.Length, null, 0, out length, flags);
            if (hr != 0)
            {
                throw new MinidriverException(hr);
            }

            var data = new byte[length];
            // The returned array is trimmed to the count in result when the second call writes
            // fewer bytes than the sizing call reported.
            hr = _cardGetKOVData(keyBlob, keyBlob.Length, data, data.Length, out result, flags);
            if (hr != 0)
            {
                throw new MinidriverException(hr);
            }

            if (result < data.Length)
            {
                Array.Resize(ref data, result);
            }

            return data;
        }
    }
}

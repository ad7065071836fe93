/*
 * Opens a PC/SC connection to a reader, loads a smart card minidriver context over it, and then
 * calls the entry points the module places in a CARD_DATA block. Create establishes the context,
 * connects, opens a transaction in shared mode, copies the card name and ATR to unmanaged memory
 * and calls the module's acquire routine. Private wrappers marshal buffers for the property, file,
 * challenge, authentication and container entry points and turn most nonzero HRESULTs into
 * MinidriverException. Public methods build on these wrappers for identifiers, PINs, the container
 * map, the msroots certificate file and vendor properties. _card, the connection handles and
 * _authenticatedPinSet are shared by every call, and Dispose tears them down in reverse order.
 */
using Welmeno.CardManager.Card.Compression;
using Welmeno.CardManager.Card.Logging;
using Welmeno.CardManager.Card.Setting;
using Welmeno.CardManager.Card.Util;
using Welmeno.CardManager.Card.Win32.CNG;
using Welmeno.CardManager.Card.Win32.PCSC;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using static Welmeno.CardManager.Card.Win32.WinCrypt;

namespace Welmeno.CardManager.Card.Win32.MD
{
    /// <summary>
    /// Owns one card connection and one minidriver context. Instances are created only through
    /// Create, and every wrapper refuses to run once Dispose has started.
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public class Minidriver : IDisposable
    {
        static readonly ILog _log = LogManager.GetLogger<Minidriver>();
        /// <summary>
        /// The allocator delegates are held in static readonly fields so they are never collected
        /// while the native module keeps the function pointers taken from them in
        /// CardAcquireContext.
        /// </summary>
        static readonly PFN_CSP_ALLOC _cspAllocDelegate = new PFN_CSP_ALLOC(CspAllocDelegate);
        static readonly PFN_CSP_REALLOC _cspReAllocDelegate = new PFN_CSP_REALLOC(CspReAllocDelegate);
        static readonly PFN_CSP_FREE _cspFreeDelegate = new PFN_CSP_FREE(CspFreeDelegate);
        /// <summary>
        /// Set at the very start of Dispose, so every ThrowIfDisposed check fails from then on,
        /// even while teardown is still running.
        /// </summary>
        bool _isDisposed;
        string _cardName;
        SafeCardContext _cardContext;
        SafeCardHandle _cardHandle;
        CardProtocol _activeProtocol;
        /// <summary>
        /// The share mode is read once from configuration. Only shared mode opens a transaction in
        /// Create and ends it in Dispose.
        /// </summary>
        readonly CardShareMode _cardShareMode = AssemblyConfig.CardExclusiveConnection ? CardShareMode.SCARD_SHARE_EXCLUSIVE : CardShareMode.SCARD_SHARE_SHARED;
        /// <summary>
        /// Receives the card handle and is started in Create, then stopped in Dispose, and only
        /// when the mode is shared and keep-alive was requested.
        /// </summary>
        readonly KeepAliveTransactionThread _keepAliveTransactionThread = new KeepAliveTransactionThread();
        /// <summary>
        /// Unmanaged copies of the card name and ATR. _card points straight into them, so Dispose
        /// frees them only after the module context has been deleted.
        /// </summary>
        SafeUnmanagedMemoryHandle _cardNameUnmanaged;
        SafeUnmanagedMemoryHandle _cardAtrUnmanaged;
        /// <summary>
        /// Filled partly by CardAcquireContext and partly by the module, which writes its function
        /// pointers into this block. Every wrapper passes it by ref so the module can reach its own
        /// context.
        /// </summary>
        CARD_DATA _card;
        bool _keepAliveTransaction;
        /// <summary>
        /// Bit set of the PINs authenticated through VerifyPin or ChangePin. It is only ever ORed
        /// into, and a nonzero value makes Dispose disconnect with a card reset.
        /// </summary>
        uint _authenticatedPinSet;

        /// <summary>
        /// Plain Win32 error codes used as HRESULTs for locally detected errors. The SCARD and NTE
        /// values below are cast with unchecked because their hex values exceed int.MaxValue.
        /// </summary>
        const int ERROR_INVALID_DATA = 13;
        const int ERROR_INSUFFICIENT_BUFFER = 122;
        const int SCARD_E_CANCELLED = unchecked((int)0x80100002);
        const int SCARD_E_INVALID_PARAMETER = unchecked((int)0x80100004);
        const int SCARD_E_INSUFFICIENT_BUFFER = unchecked((int)0x80100008);
        const int SCARD_E_TIMEOUT = unchecked((int)0x8010000A);
        const int SCARD_E_INVALID_VALUE = unchecked((int)0x80100011);
        const int SCARD_E_UNSUPPORTED_FEATURE = unchecked((int)0x80100022);
        const int SCARD_E_FILE_NOT_FOUND = unchecked((int)0x80100024);
        const int SCARD_E_NO_KEY_CONTAINER = unchecked((int)0x80100030);
        const int SCARD_W_WRONG_CHV = unchecked((int)0x8010006B);
        const int SCARD_W_CHV_BLOCKED = unchecked((int)0x8010006C);
        const int SCARD_W_CANCELLED_BY_USER = unchecked((int)0x8010006E);
        const int NTE_NOT_SUPPORTED = unchecked((int)0x80090029);

        /// <summary>
        /// Bits accepted by IncrementCacheFile, one for each freshness counter in the cardcf file.
        /// Any other bit is rejected there.
        /// </summary>
        const uint CF_PINS_FRESHNESS = 1u;
        const uint CF_CONTAINERS_FRESHNESS = 2u;
        const uint CF_FILES_FRESHNESS = 4u;

        /// <summary>
        /// Compared with the vendor reader-type property in IsPinpadSupported.
        /// </summary>
        const uint CUSTOM_PINPAD_READER = 4098u;

        /// <summary>
        /// Private, so Create is the only way to get an instance with the connection and context
        /// set up.
        /// </summary>
        private Minidriver()
        {
        }

        /// <summary>
        /// The setup order matters: the connection must exist before its handles go into _card, and
        /// the unmanaged name and ATR must exist before CardAcquireContext reads their addresses.
        /// On any failure the partial instance is disposed, and Dispose skips the fields that are
        /// still null.
        /// </summary>
        [SecurityCritical]
        public static Minidriver Create(MinidriverModule module, string readerName, byte[] atr, string cardName, bool keepAliveTransaction = false)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }
            if (string.IsNullOrEmpty(readerName))
            {
                throw new ArgumentNullException(nameof(readerName));
            }
            // An empty ATR is rejected with the same exception type as a null one.
            if (atr == null || atr.Length == 0)
            {
                throw new ArgumentNullException(nameof(atr));
            }
            if (string.IsNullOrEmpty(cardName))
            {
                throw new ArgumentNullException(nameof(cardName));
            }
            Minidriver minidriver = new Minidriver();
            try
            {
                minidriver._cardName = cardName;
                minidriver._cardContext = Winscard.SCardEstablishContext(CardScope.SCARD_SCOPE_USER);
                // Asks for either T=0 or T=1 and records the protocol the reader actually
                // negotiated.
                minidriver._cardHandle = Winscard.SCardConnect(minidriver._cardContext, readerName, minidriver._cardShareMode, CardProtocol.SCARD_PROTOCOL_Tx, out minidriver._activeProtocol);
                minidriver._keepAliveTransaction = keepAliveTransaction;
                // The transaction is only opened for shared connections, and Dispose ends it under
                // the same condition.
                if (minidriver._cardShareMode == CardShareMode.SCARD_SHARE_SHARED)
                {
                    Winscard.SCardBeginTransaction(minidriver._cardHandle);
                    if (minidriver._keepAliveTransaction)
                    {
                        minidriver._keepAliveTransactionThread.Start(minidriver._cardHandle);
                    }
                }
                minidriver._cardNameUnmanaged = new SafeUnmanagedMemoryHandle(cardName);
                minidriver._cardAtrUnmanaged = new SafeUnmanagedMemoryHandle(atr);
                // Runs last, because it reads the handles and unmanaged copies made in the steps
                // above.
                minidriver.CardAcquireContext(module.CardAcquireContextDelegate);
            }
            catch (Exception)
            {
                minidriver.Dispose();
                throw;
            }
            return minidriver;
        }

        /// <summary>
        /// Safe to call more than once, because each resource is checked and then nulled or zeroed.
        /// The module context is deleted first, while the name and ATR memory it points to are
        /// still valid. A failure while deleting the context or ending the transaction is only
        /// logged, so the rest of the cleanup still runs.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            if (_card.pfnCardDeleteContext != IntPtr.Zero)
            {
                try
                {
                    CardDeleteContext();
                }
                catch (Exception ex)
                {
                    _log.Warn(ex.ToString());
                }
                finally
                {
                    // Cleared even when deletion fails, so a later Dispose does not call it again
                    // and IsAcquireContext then reports false.
                    _card.pfnCardDeleteContext = IntPtr.Zero;
                }
            }
            if (_cardAtrUnmanaged != null)
            {
                _cardAtrUnmanaged.Dispose();
                _cardAtrUnmanaged = null;
            }
            if (_cardNameUnmanaged != null)
            {
                _cardNameUnmanaged.Dispose();
                _cardNameUnmanaged = null;
            }
            if (_cardHandle != null)
            {
                try
                {
                    if (_cardShareMode == CardShareMode.SCARD_SHARE_SHARED)
                    {
                        if (_keepAliveTransaction)
                        {
                            _keepAliveTransactionThread.Stop();
                        }
                        // Ends the transaction using whatever disposition the handle carries at
                        // this point, which is before the reset below is applied.
                        Winscard.SCardEndTransaction(_cardHandle, _cardHandle.DisconnectDisposition);
                    }
                }
                catch (Exception ex2)
                {
                    _log.Warn(ex2.ToString());
                }
                // If any PIN was authenticated, the handle is set to reset the card when it
                // disconnects, so the card does not stay in an authenticated state.
                if (_authenticatedPinSet != 0)
                {
                    _cardHandle.DisconnectDisposition = CardDisposition.SCARD_RESET_CARD;
                }
                _cardHandle.Dispose();
                _cardHandle = null;
            }
            if (_cardContext != null)
            {
                _cardContext.Dispose();
                _cardContext = null;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Starts from a zeroed block so that no function pointer from an earlier context survives.
        /// The handles go in as raw values from DangerousGetHandle, so the SafeHandle fields must
        /// outlive the context. The module fills in its entry points through the ref parameter, and
        /// a nonzero result is thrown as MinidriverException.
        /// </summary>
        void CardAcquireContext(PFN_CARD_ACQUIRE_CONTEXT cardAcquireContextDelegate)
        {
            _card = default(CARD_DATA);
            // The CARD_DATA structure version requested from the module.
            _card.dwVersion = 7u;
            _card.pfnCspAlloc = Marshal.GetFunctionPointerForDelegate(_cspAllocDelegate);
            _card.pfnCspReAlloc = Marshal.GetFunctionPointerForDelegate(_cspReAllocDelegate);
            _card.pfnCspFree = Marshal.GetFunctionPointerForDelegate(_cspFreeDelegate);
            _card.pbAtr = _cardAtrUnmanaged.DangerousGetHandle();
            _card.cbAtr = _cardAtrUnmanaged.Length;
            _card.pwszCardName = _cardNameUnmanaged.DangerousGetHandle();
            _card.hSCardCtx = _cardContext.DangerousGetHandle();
            _card.hScard = _cardHandle.DangerousGetHandle();

            int hr = cardAcquireContextDelegate(ref _card, 0u);
            if (hr != 0)
            {
                throw new MinidriverException(hr);
            }
        }

        /// <summary>
        /// Builds a delegate from the pointer the module stored in _card and passes the same block
        /// back to it.
        /// </summary>
        void CardDeleteContext()
        {
            PFN_CARD_DELETE_CONTEXT pFN_CARD_DELETE_CONTEXT = Marshal.GetDelegateForFunctionPointer<PFN_CARD_DELETE_CONTEXT>(_card.pfnCardDeleteContext);
            int hr = pFN_CARD_DELETE_CONTEXT(ref _card);
            if (hr != 0)
            {
                throw new MinidriverException(hr);
            }
        }

        void ThrowIfDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(Minidriver));
            }
        }

        /// <summary>
        /// A zero entry point means the module does not provide that function. This check stops the
        /// call before GetDelegateForFunctionPointer would be given a null pointer.
        /// </summary>
        void ThrowIfNotSupported(IntPtr functionPointer)
        {
            if (functionPointer == IntPtr.Zero)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The allocator handed to the module, backed by the HGlobal heap. Buffers the module
        /// returns, such as file data, challenges and session PINs, are released with
        /// CspFreeDelegate so they go back to the same heap.
        /// </summary>
        [SecurityCritical]
        static IntPtr CspAllocDelegate(IntPtr size)
        {
            return Marshal.AllocHGlobal(size);
        }

        [SecurityCritical]
        static IntPtr CspReAllocDelegate(IntPtr address, IntPtr size)
        {
            return Marshal.ReAllocHGlobal(address, size);
        }

        [SecurityCritical]
        static void CspFreeDelegate(IntPtr address)
        {
            Marshal.FreeHGlobal(address);
        }

        /// <summary>
        /// Reads a property into a buffer of expectedLen bytes and returns a copy of it.
        /// </summary>
        byte[] CardGetPropertyAsBytes(string property, int expectedLen, uint flags)
        {
            ThrowIfDisposed();
            ThrowIfNotSupported(_card.pfnCardGetProperty);
            if (string.IsNullOrEmpty(property))
            {
                throw new ArgumentNullException(nameof(property));
            }
            if (expectedLen < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(expectedLen));
            }
            byte[] array = null;
            IntPtr buffer = Marshal.AllocHGlobal(expectedLen);
            try
            {
                PFN_CARD_GET_PROPERTY pFN_CARD_GET_PROPERTY = Marshal.GetDelegateForFunctionPointer<PFN_CARD_GET_PROPERTY>(_card.pfnCardGetProperty);
                int dataLen = 0;
                int hr = pFN_CARD_GET_PROPERTY(ref _card, property, buffer, expectedLen, out dataLen, flags);
                if (hr != 0)
                {
                    throw new MinidriverException(hr);
                }
                // The reported length is honoured only when it lies between 1 and expectedLen - 1.
                // For example, with expectedLen 24, a reported 16 gives 16 bytes, while a reported
                // 0 or 30 gives all 24 bytes of the buffer.
                int length = dataLen > 0 && dataLen < expectedLen ? dataLen : expectedLen;
                array = new byte[length];
                Marshal.Copy(buffer, array, 0, length);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return array;
        }

        /// <summary>
        /// Reads the property through a 4-byte buffer. A module that reports 1 to 3 bytes gets a
        /// shorter array, and that is rejected as ERROR_INVALID_DATA. The value is decoded in
        /// machine byte order.
        /// </summary>
        uint CardGetPropertyAsDword(string property, uint flags)
        {
            ThrowIfDisposed();
            byte[] array = CardGetPropertyAsBytes(property, 4, flags);
            if (array == null || array.Length != 4)
            {
                throw new MinidriverException(ERROR_INVALID_DATA);
            }
            return BitConverter.ToUInt32(array, 0);
        }

        /// <summary>
        /// The caller's struct is first written into the native buffer, so version fields such as
        /// dwVersion reach the module as input. The module must then report exactly the marshalled
        /// size, or the result is rejected as ERROR_INVALID_DATA.
        /// </summary>
        T CardGetPropertyAsStruct<T>(string property, T structure, uint flags) where T : struct
        {
            ThrowIfDisposed();
            ThrowIfNotSupported(_card.pfnCardGetProperty);
            int size = Marshal.SizeOf(structure);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                PFN_CARD_GET_PROPERTY pFN_CARD_GET_PROPERTY = Marshal.GetDelegateForFunctionPointer<PFN_CARD_GET_PROPERTY>(_card.pfnCardGetProperty);
                Marshal.StructureToPtr(structure, buffer, false);
                int dataLen = 0;
                int hr = pFN_CARD_GET_PROPERTY(ref _card, property, buffer, size, out dataLen, flags);
                if (hr != 0)
                {
                    throw new MinidriverException(hr);
                }
                if (dataLen != size)
                {
                    throw new MinidriverException(ERROR_INVALID_DATA);
                }
                structure = Marshal.PtrToStructure<T>(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return structure;
        }

        /// <summary>
        /// Uses a two-call pattern. A 1-byte probe makes the module report the size it needs, the
        /// buffer is reallocated to that size, and the property is read again.
        /// </summary>
        T[] CardGetPropertyAsStructArray<T>(string property, uint flags) where T : struct
        {
            ThrowIfDisposed();
            ThrowIfNotSupported(_card.pfnCardGetProperty);
            List<T> list = new List<T>();
            int itemSize = Marshal.SizeOf<T>();
            int bufferSize = 1;
            IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
            try
            {
                PFN_CARD_GET_PROPERTY pFN_CARD_GET_PROPERTY = Marshal.GetDelegateForFunctionPointer<PFN_CARD_GET_PROPERTY>(_card.pfnCardGetProperty);
                int dataLen = 0;
                int hr = pFN_CARD_GET_PROPERTY(ref _card, property, buffer, bufferSize, out dataLen, flags);
                // SCARD_E_INVALID_PARAMETER is remapped to SCARD_E_UNSUPPORTED_FEATURE, so
                // GetPinsEx and GetContainersEx need to test for only one code when a property is
                // unknown. Both insufficient-buffer codes are folded into one value that triggers
                // the retry.
                if (hr == SCARD_E_INVALID_PARAMETER)
                {
                    hr = SCARD_E_UNSUPPORTED_FEATURE;
                }
                else if (hr == SCARD_E_INSUFFICIENT_BUFFER)
                {
                    hr = ERROR_INSUFFICIENT_BUFFER;
                }
                if (hr == ERROR_INSUFFICIENT_BUFFER)
                {
                    bufferSize = dataLen;
                    Marshal.FreeHGlobal(buffer);
                    buffer = Marshal.AllocHGlobal(bufferSize);
                    dataLen = 0;
                    hr = pFN_CARD_GET_PROPERTY(ref _card, property, buffer, bufferSize, out dataLen, flags);
                }
                if (hr != 0)
                {
                    throw new MinidriverException(hr);
                }
                // The second call must fill the buffer exactly with whole items. For example, with
                // an item size of 12, a dataLen of 36 gives 3 items, while 30 is rejected.
                if (dataLen != bufferSize || dataLen % itemSize != 0)
                {
                    throw new MinidriverException(ERROR_INVALID_DATA);
                }
                int count = dataLen / itemSize;
                for (int i = 0; i < count; ++i)
                {
                    T item = Marshal.PtrToStructure<T>(IntPtr.Add(buffer, i * itemSize));
                    list.Add(item);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Copies the payload to HGlobal for the duration of the call. An empty payload is refused,
        /// which is why the Reinit methods send a single zero byte.
        /// </summary>
        void CardSetProperty(string property, byte[] data, uint flags)
        {
            ThrowIfDisposed();
            ThrowIfNotSupported(_card.pfnCardSetProperty);
            if (string.IsNullOrEmpty(property))
            {
                throw new ArgumentNullException(nameof(property));
            }
            if (data == null || data.Length == 0)
            {
                throw new ArgumentNullException(nameof(data));
            }
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.Copy(data, 0, buffer, data.Length);
                PFN_CARD_SET_PROPERTY pFN_CARD_SET_PROPERTY = Marshal.GetDelegateForFunctionPointer<PFN_CARD_SET_PROPERTY>(_card.pfnCardSetProperty);
                int hr = pFN_CARD_SET_PROPERTY(ref _card, property, buffer, data.Length, flags);
                if (hr != 0)
                {
                    throw new MinidriverException(hr);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Sends the pointer value as raw bytes of the process word size: 4 bytes in a 32-bit
        /// process and 8 bytes in a 64-bit one.
        /// </summary>
        public void CardSetProperty(string property, IntPtr handle, uint flags)
        {
            ThrowIfDisposed();
            byte[] data;
            if (IntPtr.Size == 4)
            {
                data = BitConverter.GetBytes(handle.ToInt32());
            }
            else
            {
                data = BitConverter.GetBytes(handle.ToInt64());
            }
            CardSetProperty(property, data, flags);
        }

        /// <summary>
        /// Calls the module's change or unblock routine, with the flags choosing which operation
        /// runs. Outcomes the user can recover from come back as CardAuthStatus values, and only
        /// other nonzero HRESULTs are thrown.
        /// </summary>
        CardAuthStatus CardChangeAuthenticatorEx(uint flags, PIN_ID authenticatingPinId, byte[] authenticatingPinData, PIN_ID targetPinId, byte[] targetPinData, int retryCount, out int attemptsRemaining)
        {
            ThrowIfDisposed();
            ThrowIfNotSupported(_card.pfnCardChangeAuthenticatorEx);
            PFN_CARD_CHANGE_AUTHENTICATOR_EX pFN_CARD_CHANGE_AUTHENTICATOR_EX = Marshal.GetDelegateForFunctionPointer<PFN_CARD_CHANGE_AUTHENTICATOR_EX>(_card.pfnCardChangeAuthenticatorEx);
            // The value -1 marks a retry count that was not reported, and the status mapping below
            // checks for it.
            attemptsRemaining = -1;
            CardAuthStatus result;
            int hr = pFN_CARD_CHANGE_AUTHENTICATOR_EX(ref _card, flags, authenticatingPinId, authenticatingPinData, (authenticatingPinData != null) ? authenticatingPinData.Length : 0, targetPinId, targetPinData, (targetPinData != null) ? targetPinData.Length : 0, retryCount, out attemptsRemaining);
            switch (hr)
            {
                case SCARD_W_WRONG_CHV:
                case SCARD_W_CHV_BLOCKED:
                    {
                        // Without a reported count, the error code decides: a blocked PIN maps to
                        // NotAllowed and a wrong PIN to Failed. With a count, 0 remaining maps to
                        // NotAllowed and any other count to Failed. For example, a wrong PIN with
                        // 0 tries left is reported as NotAllowed.
                        if (attemptsRemaining == -1)
                            result = (hr == SCARD_W_CHV_BLOCKED) ? CardAuthStatus.KeyNotFoundOrCredentialsEmptyOrAuthenticationNotAllowed : CardAuthStatus.KeyNotFoundOrCredentialsNotEmptyOrAuthenticationFailed;
                        else
                            result = (attemptsRemaining == 0) ? CardAuthStatus.KeyNotFoundOrCredentialsEmptyOrAuthenticationNotAllowed : CardAuthStatus.KeyNotFoundOrCredentialsNotEmptyOrAuthenticationFailed;
                        break;
                    }

                case SCARD_E_TIMEOUT:
                    {
                        result = CardAuthStatus.CancelByTimeout;
                        break;
                    }

                case SCARD_W_CANCELLED_BY_USER:
                case SCARD_E_CANCELLED:
                    {
                        result = CardAuthStatus.CancelByUser;
                        break;
                    }

                default:
                    {
                        if (hr != 0)
                            throw new MinidriverException(hr);

                        result = CardAuthStatus.OK;
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Creates a file with the given initial size and access condition. UpdateMsroots uses it
        /// only after a write reports that the file is missing.
        /// </summary>
        void CardCreateFile(string directoryName, string fileName, int initialCreationSize, CARD_FILE_ACCESS_CONDITION accessCondition)
        {
            ThrowIfDisposed();
            ThrowIfNotSupported(_card.pfnCardCreateFile);
            PFN_CARD_CREATE_FILE pFN_CARD_CREATE_FILE = Marshal.GetDelegateForFunctionPointer<PFN_CARD_CREATE_FILE>(_card.pfnCardCreateFile);
            int hr = pFN_CARD_CREATE_FILE(ref _card, directoryName, fileName, initialCreationSize, accessCondition);
            if (hr != 0)
            {
                throw new MinidriverException(hr);
            }
        }

        /// <summary>
        /// The module allocates the returned data through pfnCspAlloc, so every caller must release
        /// a nonzero pointer with CspFreeDelegate, including when it throws later.
        /// </summary>
        void CardReadFile(string directoryName, string fileName, uint flags, out IntPtr data, out int dataLen)
        {
            ThrowIfDisposed();
            ThrowIfNotSupported(_card.pfnCardReadFile);
            PFN_CARD_READ_FILE card_READ_FILE = Marshal.GetDelegateForFunctionPointer<PFN_CARD_READ_FILE>(_card.pfnCardReadFile);
            int hr = card_READ_FILE(ref _card, directoryName, fileName, flags, out data, out dataLen);
            if (hr != 0)
            {
                throw new MinidriverException(hr);
            }
        }

        /// <summary>
        /// Passes a caller-owned native buffer, so the caller allocates it and frees it afterwards.
        /// </summary>
        void CardWriteFile(string directoryName, string fileName, uint flags, IntPtr data, int dataLen)
        {
            ThrowIfDisposed();
            ThrowIfNotSupported(_card.pfnCardWriteFile);
            PFN_CARD_WRITE_FILE card_WRITE_FILE = Marshal.GetDelegateForFunctionPointer<PFN_CARD_WRITE_FILE>(_card.pfnCardWriteFile);
            int hr = card_WRITE_FILE(ref _card, directoryName, fileName, flags, data, dataLen);
            if (hr != 0)
            {
                throw new MinidriverException(hr);
            }
        }

        /// <summary>
        /// Copies the module's buffer into a managed array and frees it in finally, even if the
        /// copy throws.
        /// </summary>
        byte[] CardReadFile(string directoryName, string fileName, uint flags)
        {
            ThrowIfDisposed();
            byte[] array;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                CardReadFile(directoryName, fileName, flags, out buffer, out int dataLen);
                array = new byte[dataLen];
                Marshal.Copy(buffer, array, 0, dataLen);
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    CspFreeDelegate(buffer);
                }
            }
            return array;
        }

        /// <summary>
        /// Stages the array in HGlobal memory for the native write and frees it again when the
        /// write returns or throws.
        /// </summary>
        void CardWriteFile(string directoryName, string fileName, uint flags, byte[] data)
        {
            ThrowIfDisposed();
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.Copy(data, 0, buffer, data.Length);
                CardWriteFile(directoryName, fileName, flags, buffer, data.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The challenge buffer is allocated by the module and released here once it has been
        /// copied. If the call fails, the pointer stays zero and nothing is freed.
        /// </summary>
        byte[] CardGetChallengeEx(PIN_ID pinId, uint flags)
        {
            ThrowIfDisposed();
            ThrowIfNotSupported(_card.pfnCardGetChallengeEx);
            PFN_CARD_GET_CHALLENGE_EX pFN_CARD_GET_CHALLENGE_EX = Marshal.GetDelegateForFunctionPointer<PFN_CARD_GET_CHALLENGE_EX>(_card.pfnCardGetChallengeEx);
            byte[] result;
            IntPtr challenge = IntPtr.Zero;
            try
            {
                int challengeLen;
                int hr = pFN_CARD_GET_CHALLENGE_EX(ref _card, pinId, out challenge, out challengeLen, flags);
                if (hr != 0)
                {
                    throw new MinidriverException(hr);
                }
                result = new byte[challengeLen];
                Marshal.Copy(challenge, result, 0, challengeLen);
            }
            finally
            {
                if (challenge != IntPtr.Zero)
                {
                    CspFreeDelegate(challenge);
                }
            }
            return result;
        }

        /// <summary>
        /// Logs the PIN id on entry and only an exit marker, never the challenge bytes.
        /// </summary>
        public byte[] GetChallenge(PIN_ID pinId)
        {
            ThrowIfDisposed();
            _log.EntryFormat($"{nameof(GetChallenge)}() <= {{0}}: {{1}}", nameof(pinId), pinId);
            byte[] result = CardGetChallengeEx(pinId, 0);
            _log.Exit($"{nameof(GetChallenge)}() =>");
            return result;
        }

        /// <summary>
        /// The session PIN is copied only when the call succeeds and returns a buffer. That buffer
        /// is freed in finally, whatever status results. The status mapping is the same as in
        /// CardChangeAuthenticatorEx.
        /// </summary>
        CardAuthStatus CardAuthenticateEx(PIN_ID pinId, uint flags, byte[] pinData, out byte[] sessionPin, out int attemptsRemaining)
        {
            ThrowIfDisposed();
            ThrowIfNotSupported(_card.pfnCardAuthenticateEx);
            PFN_CARD_AUTHENTICATE_EX pFN_CARD_AUTHENTICATE_EX = Marshal.GetDelegateForFunctionPointer<PFN_CARD_AUTHENTICATE_EX>(_card.pfnCardAuthenticateEx);
            sessionPin = null;
            attemptsRemaining = -1;
            CardAuthStatus result;
            IntPtr sessionPinBuffer = IntPtr.Zero;
            try
            {
                int sessionPinLen;
                int hr = pFN_CARD_AUTHENTICATE_EX(ref _card, pinId, flags, pinData, (pinData != null) ? pinData.Length : 0, out sessionPinBuffer, out sessionPinLen, out attemptsRemaining);
                if (hr == 0 && sessionPinBuffer != IntPtr.Zero)
                {
                    sessionPin = new byte[sessionPinLen];
                    Marshal.Copy(sessionPinBuffer, sessionPin, 0, sessionPinLen);
                }
                switch (hr)
                {
                    case SCARD_W_WRONG_CHV:
                    case SCARD_W_CHV_BLOCKED:
                        {
                            if (attemptsRemaining == -1)
                                result = (hr == SCARD_W_CHV_BLOCKED) ? CardAuthStatus.KeyNotFoundOrCredentialsEmptyOrAuthenticationNotAllowed : CardAuthStatus.KeyNotFoundOrCredentialsNotEmptyOrAuthenticationFailed;
                            else
                                result = (attemptsRemaining == 0) ? CardAuthStatus.KeyNotFoundOrCredentialsEmptyOrAuthenticationNotAllowed : CardAuthStatus.KeyNotFoundOrCredentialsNotEmptyOrAuthenticationFailed;
                            break;
                        }

                    case SCARD_E_TIMEOUT:
                        {
                            result = CardAuthStatus.CancelByTimeout;
                            break;
                        }

                    case SCARD_W_CANCELLED_BY_USER:
                    case SCARD_E_CANCELLED:
                        {
                            result = CardAuthStatus.CancelByUser;
                            break;
                        }

                    default:
                        {
                            if (hr != 0)
                                throw new MinidriverException(hr);

                            result = CardAuthStatus.OK;
                            break;
                        }
                }
            }
            finally
            {
                if (sessionPinBuffer != IntPtr.Zero)
                {
                    CspFreeDelegate(sessionPinBuffer);
                }
            }
            return result;
        }

        /// <summary>
        /// Takes a PIN set bitmask, not a single id. UnblockPin builds it with MdUtil.CreatePinSet.
        /// </summary>
        void CardDeauthenticateEx(uint pinSet, uint flags)
        {
            ThrowIfDisposed();
            ThrowIfNotSupported(_card.pfnCardDeauthenticateEx);
            PFN_CARD_DEAUTHENTICATE_EX pFN_CARD_DEAUTHENTICATE_EX = Marshal.GetDelegateForFunctionPointer<PFN_CARD_DEAUTHENTICATE_EX>(_card.pfnCardDeauthenticateEx);
            int hr = pFN_CARD_DEAUTHENTICATE_EX(ref _card, pinSet, flags);
            if (hr != 0)
            {
                throw new MinidriverException(hr);
            }
        }

        void CardSetContainerProperty(byte index, string property, byte[] data, uint flags)
        {
            ThrowIfDisposed();
            ThrowIfNotSupported(_card.pfnCardSetContainerProperty);
            if (string.IsNullOrEmpty(property))
            {
                throw new ArgumentNullException(nameof(property));
            }
            if (data == null || data.Length == 0)
            {
                throw new ArgumentNullException(nameof(data));
            }
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.Copy(data, 0, buffer, data.Length);
                PFN_CARD_SET_CONTAINER_PROPERTY pFN_CARD_SET_CONTAINER_PROPERTY = Marshal.GetDelegateForFunctionPointer<PFN_CARD_SET_CONTAINER_PROPERTY>(_card.pfnCardSetContainerProperty);
                int hr = pFN_CARD_SET_CONTAINER_PROPERTY(ref _card, index, property, buffer, data.Length, flags);
                if (hr != 0)
                {
                    throw new MinidriverException(hr);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Encodes the flag as a 4-byte integer, 1 or 0, in machine byte order.
        /// </summary>
        void CardSetContainerProperty(byte index, string property, bool value, uint flags)
        {
            ThrowIfDisposed();
            byte[] data = BitConverter.GetBytes(value ? 1 : 0);
            CardSetContainerProperty(index, property, data, flags);
        }

        /// <summary>
        /// True from a successful CardAcquireContext until Dispose clears the delete-context
        /// pointer.
        /// </summary>
        public bool IsAcquireContext()
        {
            ThrowIfDisposed();
            return !(_card.pfnCardDeleteContext == IntPtr.Zero);
        }

        public byte[] GetSerialNumber()
        {
            ThrowIfDisposed();
            // Requests 16 bytes. Because of the truncation rule in CardGetPropertyAsBytes, the
            // result can be shorter.
            return CardGetPropertyAsBytes("Card Serial Number", 16, 0u);
        }

        public byte[] GetSerialNumber24()
        {
            ThrowIfDisposed();
            return CardGetPropertyAsBytes("Custom Card Serial Number Full", 24, 0u);
        }

        public byte[] GetGuid()
        {
            ThrowIfDisposed();
            return CardGetPropertyAsBytes("Card Identifier", 16, 0u);
        }

        /// <summary>
        /// Returns true or false only when the vendor reader-type property is readable. It returns
        /// null when the module rejects the property as invalid or unsupported, and rethrows any
        /// other error.
        /// </summary>
        public bool? IsPinpadSupported()
        {
            ThrowIfDisposed();
            bool? result = null;
            try
            {
                uint readerType = CardGetPropertyAsDword("Welmeno Custom Reader Type", 0u);
                result = (readerType == CUSTOM_PINPAD_READER);
            }
            catch (MinidriverException ex)
            {
                if (ex.HResult != SCARD_E_INVALID_PARAMETER && ex.HResult != SCARD_E_UNSUPPORTED_FEATURE)
                {
                    throw;
                }
                _log.WarnFormat("{0}() {1}", nameof(IsPinpadSupported), ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Walks PIN ids 1 through 7 and skips any id whose bit is not set in the PIN List mask.
        /// Each PIN found is queried with its id passed as the flags argument.
        /// </summary>
        public PIN_ID_INFO[] GetPins()
        {
            ThrowIfDisposed();
            List<PIN_ID_INFO> list = new List<PIN_ID_INFO>();
            uint pinList = CardGetPropertyAsDword("PIN List", 0u);
            for (uint pinId = 1; pinId < 8u; ++pinId)
            {
                if (MdUtil.IsPinSet(pinList, pinId))
                {
                    PIN_INFO pin_INFO;
                    pin_INFO = default(PIN_INFO);
                    // Both version fields are filled in before the call because
                    // CardGetPropertyAsStruct sends the struct to the module as input.
                    pin_INFO.dwVersion = 6u;
                    pin_INFO.PinCachePolicy.dwVersion = 6u;
                    pin_INFO = CardGetPropertyAsStruct("PIN Information", pin_INFO, pinId);
                    PIN_ID_INFO item;
                    item = default(PIN_ID_INFO);
                    item.Id = (PIN_ID)pinId;
                    item.Info = pin_INFO;
                    list.Add(item);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// A property unknown to the module yields an empty array instead of an exception, because
        /// CardGetPropertyAsStructArray maps both rejection codes to SCARD_E_UNSUPPORTED_FEATURE.
        /// </summary>
        public CUSTOM_PIN_INFO[] GetPinsEx()
        {
            ThrowIfDisposed();
            try
            {
                return CardGetPropertyAsStructArray<CUSTOM_PIN_INFO>("Welmeno Custom Pins Info", 0u);
            }
            catch (MinidriverException ex)
            {
                if (ex.HResult != SCARD_E_UNSUPPORTED_FEATURE)
                {
                    throw;
                }
                _log.WarnFormat("{0}() {1}", nameof(GetPinsEx), ex.Message);
                return new CUSTOM_PIN_INFO[0];
            }
        }

        /// <summary>
        /// Follows the same unsupported-means-empty rule as GetPinsEx.
        /// </summary>
        public CUSTOM_CONTAINER_INFO[] GetContainersEx()
        {
            ThrowIfDisposed();
            try
            {
                return CardGetPropertyAsStructArray<CUSTOM_CONTAINER_INFO>("Welmeno Custom Containers Info", 0u);
            }
            catch (MinidriverException ex)
            {
                if (ex.HResult != SCARD_E_UNSUPPORTED_FEATURE)
                {
                    throw;
                }
                _log.WarnFormat("{0}() {1}", nameof(GetContainersEx), ex.Message);
                return new CUSTOM_CONTAINER_INFO[0];
            }
        }

        public CARD_FREE_SPACE_INFO GetFreeSpace()
        {
            ThrowIfDisposed();
            CARD_FREE_SPACE_INFO structure;
            structure = default(CARD_FREE_SPACE_INFO);
            // The struct version is set before the call because it is sent to the module as input.
            structure.dwVersion = 1u;
            return CardGetPropertyAsStruct("Free Space", structure, 0u);
        }

        /// <summary>
        /// A zero window handle is never sent, and a module that does not support the property is
        /// only logged.
        /// </summary>
        public void SetParentWindow(IntPtr hwndParent)
        {
            ThrowIfDisposed();
            try
            {
                if (hwndParent != IntPtr.Zero)
                    CardSetProperty("Parent Window", hwndParent, 0u);
            }
            catch (MinidriverException ex)
            {
                if (ex.HResult != SCARD_E_UNSUPPORTED_FEATURE)
                {
                    throw;
                }
                _log.WarnFormat("{0}() {1}", nameof(SetParentWindow), ex.Message);
            }
        }

        /// <summary>
        /// An admin key is turned into a response to a fresh card challenge first. A successful
        /// check adds the PIN to _authenticatedPinSet, so Dispose later resets the card.
        /// </summary>
        public CardAuthStatus VerifyPin(PIN_ID pinId, PinType pinType, byte[] pinData, out int attemptsRemaining)
        {
            ThrowIfDisposed();
            _log.EntryFormat($"{nameof(VerifyPin)}() <= {{0}}: {{1}}", nameof(pinId), pinId);
            byte[] pinData2 = ComputeCryptogramIfAdminKey(pinId, pinType, pinData);
            byte[] pin;
            // The session PIN returned by the module is not kept.
            CardAuthStatus cardAuthStatus = CardAuthenticateEx(pinId, 0, pinData2, out pin, out attemptsRemaining);
            if (cardAuthStatus == CardAuthStatus.OK)
            {
                _authenticatedPinSet |= MdUtil.CreatePinSet(pinId);
            }
            // Cancellations are logged like success. Failures are logged with the remaining
            // attempt count.
            switch (cardAuthStatus)
            {
                case CardAuthStatus.OK:
                case CardAuthStatus.CancelByUser:
                case CardAuthStatus.CancelByTimeout:
                    {
                        _log.ExitFormat($"{nameof(VerifyPin)}() => {{0}}", cardAuthStatus);
                        break;
                    }

                default:
                    {
                        _log.ErrorFormat($"{nameof(VerifyPin)}() => {{0}}, {{1}}: {{2}}", cardAuthStatus, nameof(attemptsRemaining), attemptsRemaining);
                        break;
                    }
            }
            return cardAuthStatus;
        }

        /// <summary>
        /// Authenticates with the old value, turned into a cryptogram for admin keys, and changes
        /// the same PIN id. The flag value here is 2, where UnblockPin passes 1.
        /// </summary>
        public CardAuthStatus ChangePin(PIN_ID pinId, PinType pinType, byte[] oldPinData, byte[] newPinData, int retryCount, out int attemptsRemaining)
        {
            ThrowIfDisposed();
            _log.EntryFormat($"{nameof(ChangePin)}() <= {{0}}: {{1}}", nameof(pinId), pinId);
            byte[] authenticatingPinData = ComputeCryptogramIfAdminKey(pinId, pinType, oldPinData);
            CardAuthStatus cardAuthStatus = CardChangeAuthenticatorEx(2u, pinId, authenticatingPinData, pinId, newPinData, retryCount, out attemptsRemaining);
            // On success, the PIN is recorded as authenticated and the cardcf PIN counter is
            // bumped for the three role ids. A failure while bumping is only logged, so the change
            // status is still returned.
            if (cardAuthStatus == CardAuthStatus.OK)
            {
                _authenticatedPinSet |= MdUtil.CreatePinSet(pinId);
                try
                {
                    switch (pinId)
                    {
                        case PIN_ID.ROLE_USER:
                        case PIN_ID.ROLE_ADMIN:
                        case PIN_ID.ROLE_EVERYONE:
                            IncrementCacheFile(CF_PINS_FRESHNESS);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    _log.Warn(ex.ToString());
                }
            }
            switch (cardAuthStatus)
            {
                case CardAuthStatus.OK:
                case CardAuthStatus.CancelByUser:
                case CardAuthStatus.CancelByTimeout:
                    {
                        _log.ExitFormat($"{nameof(ChangePin)}() => {{0}}", cardAuthStatus);
                        break;
                    }

                default:
                    {
                        _log.ErrorFormat($"{nameof(ChangePin)}() => {{0}}, {{1}}: {{2}}", cardAuthStatus, nameof(attemptsRemaining), attemptsRemaining);
                        break;
                    }
            }
            return cardAuthStatus;
        }

        /// <summary>
        /// Once the unblock succeeds, the method logs in again with a known credential so it can
        /// bump the cardcf PIN counter, then logs out. It prefers the new PIN when that is a role
        /// id with data. Otherwise it falls back to the unblocking credential, and only a 24-byte
        /// admin key can be turned into a response.
        /// </summary>
        public CardAuthStatus UnblockPin(PIN_ID unblockPinId, PinType unblockPinType, byte[] unblockPinData, PIN_ID newPinId, byte[] newPinData, int retryCount, out int attemptsRemaining)
        {
            ThrowIfDisposed();
            _log.EntryFormat($"{nameof(UnblockPin)}() <= {{0}}: {{1}}, {{2}}: {{3}}", nameof(unblockPinId), unblockPinId, nameof(newPinId), newPinId);
            byte[] authenticatingPinData = ComputeCryptogramIfAdminKey(unblockPinId, unblockPinType, unblockPinData);
            CardAuthStatus cardAuthStatus = CardChangeAuthenticatorEx(1u, unblockPinId, authenticatingPinData, newPinId, newPinData, retryCount, out attemptsRemaining);
            if (cardAuthStatus == CardAuthStatus.OK)
            {
                try
                {
                    PIN_ID pin_ID = PIN_ID.ROLE_EVERYONE;
                    byte[] pinData = null;
                    if (newPinData != null && (newPinId == PIN_ID.ROLE_USER || newPinId == PIN_ID.ROLE_ADMIN || newPinId == PIN_ID.ROLE_EVERYONE))
                    {
                        pin_ID = newPinId;
                        pinData = newPinData;
                    }
                    else if (unblockPinData != null && (unblockPinId == PIN_ID.ROLE_USER || unblockPinId == PIN_ID.ROLE_ADMIN || unblockPinId == PIN_ID.ROLE_EVERYONE))
                    {
                        if (unblockPinType == PinType.AdminKey)
                        {
                            if (unblockPinData.Length == 24)
                            {
                                pin_ID = unblockPinId;
                                byte[] challenge = CardGetChallengeEx(pin_ID, 0u);
                                pinData = TripleDesEncryptChallenge(unblockPinData, challenge);
                            }
                        }
                        else
                        {
                            pin_ID = unblockPinId;
                            pinData = unblockPinData;
                        }
                    }
                    // The re-login is skipped when the chosen id converts to zero.
                    if ((uint)pin_ID > 0u && CardAuthenticateEx(pin_ID, 0u, pinData, out _, out _) == CardAuthStatus.OK)
                    {
                        try
                        {
                            IncrementCacheFile(CF_PINS_FRESHNESS);
                        }
                        finally
                        {
                            // Deauthentication runs in finally, so the temporary login ends even
                            // if bumping the counter fails. That is also why it is never added to
                            // _authenticatedPinSet.
                            uint pinSet = MdUtil.CreatePinSet(pin_ID);
                            CardDeauthenticateEx(pinSet, 0u);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Warn(ex.ToString());
                }
            }
            switch (cardAuthStatus)
            {
                case CardAuthStatus.OK:
                case CardAuthStatus.CancelByUser:
                case CardAuthStatus.CancelByTimeout:
                    {
                        _log.ExitFormat($"{nameof(UnblockPin)}() => {{0}}", cardAuthStatus);
                        break;
                    }

                default:
                    {
                        _log.ErrorFormat($"{nameof(UnblockPin)}() => {{0}}, {{1}}: {{2}}", cardAuthStatus, nameof(attemptsRemaining), attemptsRemaining);
                        break;
                    }
            }
            return cardAuthStatus;
        }

        /// <summary>
        /// Non-admin data is returned unchanged. For an admin key, empty data is refused and an
        /// 8-byte value is sent unchanged. Any other length is encrypted against a fresh challenge,
        /// which TripleDesEncryptChallenge accepts only for a 24-byte key. For example, a 24-byte
        /// key and an 8-byte challenge give an 8-byte cryptogram.
        /// </summary>
        byte[] ComputeCryptogramIfAdminKey(PIN_ID pinId, PinType pinType, byte[] pinData)
        {
            byte[] result = pinData;
            if (pinType == PinType.AdminKey)
            {
                if (pinData == null || pinData.Length == 0)
                {
                    throw new ArgumentNullException(nameof(pinData));
                }
                if (pinData.Length != 8)
                {
                    byte[] challenge = CardGetChallengeEx(pinId, 0u);
                    result = TripleDesEncryptChallenge(pinData, challenge);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads cardcf from the root directory, bumps the selected counters, and writes it back
        /// through the same module-allocated buffer.
        /// </summary>
        void IncrementCacheFile(uint cfFlags)
        {
            // This mask is every bit except the low three, so a flags value of zero or one that
            // carries an unknown bit is refused.
            uint invalidFlagsMask = 4294967288u;
            if (cfFlags == 0 || (cfFlags & invalidFlagsMask) != 0)
            {
                throw new MinidriverException(SCARD_E_INVALID_PARAMETER);
            }
            CARD_CACHE_FILE_FORMAT structure;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                CardReadFile(null, "cardcf", 0u, out buffer, out int dataLen);
                // The file must be exactly one CARD_CACHE_FILE_FORMAT record. Any other length is
                // rejected before the buffer is parsed.
                if (dataLen != Marshal.SizeOf<CARD_CACHE_FILE_FORMAT>())
                {
                    throw new MinidriverException(ERROR_INVALID_DATA);
                }
                structure = Marshal.PtrToStructure<CARD_CACHE_FILE_FORMAT>(buffer);
                if ((cfFlags & CF_PINS_FRESHNESS) != 0)
                {
                    // Each counter wraps instead of overflowing: a byte goes from 255 to 0, and a
                    // ushort from 65535 to 0. For example, flags 6 bump the container and file
                    // counters and leave the PIN counter as it is.
                    if (structure.bPinsFreshness < byte.MaxValue)
                    {
                        structure.bPinsFreshness++;
                    }
                    else
                    {
                        structure.bPinsFreshness = 0;
                    }
                }
                if ((cfFlags & CF_CONTAINERS_FRESHNESS) != 0)
                {
                    if (structure.wContainersFreshness < ushort.MaxValue)
                    {
                        structure.wContainersFreshness++;
                    }
                    else
                    {
                        structure.wContainersFreshness = 0;
                    }
                }
                if ((cfFlags & CF_FILES_FRESHNESS) != 0)
                {
                    if (structure.wFilesFreshness < ushort.MaxValue)
                    {
                        structure.wFilesFreshness++;
                    }
                    else
                    {
                        structure.wFilesFreshness = 0;
                    }
                }
                Marshal.StructureToPtr(structure, buffer, false);
                CardWriteFile(null, "cardcf", 0u, buffer, dataLen);
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    CspFreeDelegate(buffer);
                }
            }
        }

        /// <summary>
        /// Encrypts one 8-byte challenge with a 24-byte 3DES key through CNG. In ECB mode with an
        /// input of exactly one block, the output is one 8-byte block.
        /// </summary>
        public static byte[] TripleDesEncryptChallenge(byte[] key, byte[] challenge)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (key.Length != 24)
            {
                throw new ArgumentOutOfRangeException(nameof(key));
            }
            if (challenge == null)
            {
                throw new ArgumentNullException(nameof(challenge));
            }
            if (challenge.Length != 8)
            {
                throw new ArgumentOutOfRangeException(nameof(challenge));
            }
            byte[] result;
            using (SafeBCryptAlgorithmHandle safeBCryptAlgorithmHandle = BCrypt.BCryptOpenAlgorithmProvider("3DES", "Microsoft Primitive Provider", (uint)BCryptOpenAlgorithmProviderFlags.None))
            {
                BCrypt.BCryptSetProperty(safeBCryptAlgorithmHandle, "ChainingMode", "ChainingModeECB", 0u);
                // The key object buffer is sized from the provider's ObjectLength, and a missing
                // value is reported as NTE_NOT_SUPPORTED.
                int? objectLength = (int?)BCrypt.BCryptGetPropertyAsDword(safeBCryptAlgorithmHandle, "ObjectLength", 0u);
                if (objectLength == null)
                {
                    throw new BCryptException(NTE_NOT_SUPPORTED);
                }
                using SafeUnmanagedMemoryHandle safeUnmanagedMemoryHandle = new SafeUnmanagedMemoryHandle(objectLength.GetValueOrDefault());
                // Builds a key data blob: the magic bytes, version 1 as a 4-byte integer, the key
                // length as a 4-byte integer, and then the 24 key bytes.
                byte[] key2 = (from c in new byte[][]{
                        BCrypt.BCRYPT_KEY_DATA_BLOB_MAGIC,
                        BitConverter.GetBytes(1),
                        BitConverter.GetBytes(key.Length),
                        key
                    }
                    from arr in c
                    select arr).ToArray<byte>();
                using (SafeBCryptKeyHandle safeBCryptKeyHandle = BCrypt.BCryptImportKey(safeBCryptAlgorithmHandle, null, "KeyDataBlob", safeUnmanagedMemoryHandle, key2, 0u))
                {
                    result = BCrypt.BCryptEncrypt(safeBCryptKeyHandle, IntPtr.Zero, challenge, null, 0u);
                }
                // Once the key handle has been released, the blob's copy of the key is overwritten
                // with random bytes.
                Crypt.GetRandomNonZeroBytes(key2);
            }
            return result;
        }

        public string GetDefaultContainer()
        {
            ThrowIfDisposed();
            CONTAINER_MAP_RECORD[] containers = GetContainers();
            return GetDefaultContainer(containers);
        }

        /// <summary>
        /// Returns the name of the first record that has both the valid bit (1) and the default bit
        /// (2) set, or null if no record has both.
        /// </summary>
        public string GetDefaultContainer(CONTAINER_MAP_RECORD[] containers)
        {
            ThrowIfDisposed();
            if (containers == null)
            {
                throw new ArgumentNullException(nameof(containers));
            }
            string result = null;
            for (int i = 0; i < containers.Length; ++i)
            {
                if ((containers[i].bFlags & 1) != 0 && (containers[i].bFlags & 2) != 0)
                {
                    result = containers[i].wszGuid;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// The index comes from the container map, so an unknown or invalid name throws
        /// SCARD_E_NO_KEY_CONTAINER before anything is written. Afterwards the container and file
        /// counters in cardcf are both bumped.
        /// </summary>
        public void SetDefaultContainer(string containerName, bool state)
        {
            ThrowIfDisposed();
            if (string.IsNullOrEmpty(containerName))
            {
                throw new ArgumentNullException(nameof(containerName));
            }
            byte b = FindContainerIndex(containerName);
            CardSetContainerProperty(b, "Welmeno Custom Container Default Status", state, 0u);
            IncrementCacheFile(CF_CONTAINERS_FRESHNESS | CF_FILES_FRESHNESS);
        }

        /// <summary>
        /// Parses mscp/cmapfile as back-to-back fixed-size records. A length that is not a whole
        /// multiple of the record size is rejected, so 3 records need exactly 3 × recordSize bytes.
        /// </summary>
        public CONTAINER_MAP_RECORD[] GetContainers()
        {
            ThrowIfDisposed();
            List<CONTAINER_MAP_RECORD> list = new List<CONTAINER_MAP_RECORD>();
            int recordSize = Marshal.SizeOf<CONTAINER_MAP_RECORD>();
            IntPtr buffer = IntPtr.Zero;
            try
            {
                CardReadFile("mscp", "cmapfile", 0u, out buffer, out int dataLen);
                if (dataLen % recordSize != 0)
                {
                    throw new MinidriverException(ERROR_INVALID_DATA);
                }
                int count = dataLen / recordSize;
                for (int i = 0; i < count; ++i)
                {
                    CONTAINER_MAP_RECORD item = Marshal.PtrToStructure<CONTAINER_MAP_RECORD>(IntPtr.Add(buffer, i * recordSize));
                    list.Add(item);
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    CspFreeDelegate(buffer);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns the map position of the first valid record whose name matches exactly, with
        /// case-sensitive ordinal comparison. The index is the record position that the container
        /// property calls expect.
        /// </summary>
        public byte FindContainerIndex(string containerName)
        {
            int index = -1;
            CONTAINER_MAP_RECORD[] containers = GetContainers();
            for (int i = 0; i < containers.Length; ++i)
            {
                if ((containers[i].bFlags & 1) != 0 && !(containers[i].wszGuid != containerName))
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
            {
                throw new MinidriverException(SCARD_E_NO_KEY_CONTAINER);
            }
            return (byte)index;
        }

        /// <summary>
        /// The expected layout is the bytes 1 and 0, then a 16-bit little-endian length, then
        /// deflate data. For example, the header 01 00 34 12 gives an expected length of 52 + 18 ×
        /// 256 = 4660.
        /// </summary>
        byte[] UncompressCertificate(byte[] buffer)
        {
            byte[] result;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using MemoryStream memoryStream2 = new MemoryStream(buffer);
                using ZLibDeflateStream zLibDeflateStream = new ZLibDeflateStream(memoryStream2, CompressionMode.Decompress);
                // The four header bytes are read straight from the source stream, so the deflate
                // stream starts reading just after them.
                int headerByte0 = memoryStream2.ReadByte();
                int headerByte1 = memoryStream2.ReadByte();
                int expectedLength = memoryStream2.ReadByte() + memoryStream2.ReadByte() * 256;
                if (headerByte0 != 1 || headerByte1 != 0)
                {
                    throw new MinidriverException(SCARD_E_INVALID_VALUE);
                }
                zLibDeflateStream.CopyTo(memoryStream);
                result = memoryStream.ToArray();
                // The expected length in the header must equal the decompressed size, or the data
                // is rejected as SCARD_E_INVALID_VALUE.
                if (expectedLength != result.Length)
                {
                    throw new MinidriverException(SCARD_E_INVALID_VALUE);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the same 4-byte header that UncompressCertificate checks, followed by the deflate
        /// output. For example, a 1300-byte input gets the header bytes 1, 0, 20, 5.
        /// </summary>
        byte[] CompressCertificate(byte[] buffer)
        {
            byte[] result;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The deflate stream leaves memoryStream open, and it is disposed before ToArray,
                // so its final output is included.
                using (ZLibDeflateStream zLibDeflateStream = new ZLibDeflateStream(memoryStream, CompressionLevel.Optimal, true))
                {
                    memoryStream.WriteByte((byte)1);
                    memoryStream.WriteByte((byte)0);
                    memoryStream.WriteByte((byte)(buffer.Length % 256));
                    memoryStream.WriteByte((byte)(buffer.Length / 256));
                    zLibDeflateStream.Write(buffer, 0, buffer.Length);
                }
                result = memoryStream.ToArray();
            }
            return result;
        }

        /// <summary>
        /// When the card reports no certificate compression of its own, the file is expected in the
        /// header-plus-deflate format and is expanded here. A missing msroots file gives an empty
        /// collection, and any other error is rethrown.
        /// </summary>
        public X509Certificate2Collection ReadMsroots()
        {
            ThrowIfDisposed();
            X509Certificate2Collection x509Certificate2Collection = new X509Certificate2Collection();
            try
            {
                CARD_CAPABILITIES structure;
                structure = default(CARD_CAPABILITIES);
                structure.dwVersion = 1u;
                structure = CardGetPropertyAsStruct("Capabilities", structure, 0u);
                byte[] buffer = CardReadFile("mscp", "msroots", 0u);
                if (!structure.fCertificateCompression)
                {
                    buffer = UncompressCertificate(buffer);
                }
                x509Certificate2Collection.Import(buffer);
            }
            catch (MinidriverException ex)
            {
                if (ex.HResult != SCARD_E_FILE_NOT_FOUND)
                {
                    throw;
                }
            }
            return x509Certificate2Collection;
        }

        /// <summary>
        /// Packs the certificates the same way ReadMsroots unpacks them. If the write finds no
        /// file, the file is created at the payload size and the write is retried. The file counter
        /// in cardcf is then bumped.
        /// </summary>
        public void UpdateMsroots(X509Certificate2Collection certificates)
        {
            ThrowIfDisposed();
            if (certificates == null)
            {
                throw new ArgumentNullException(nameof(certificates));
            }
            CARD_CAPABILITIES structure;
            structure = default(CARD_CAPABILITIES);
            structure.dwVersion = 1u;
            structure = CardGetPropertyAsStruct("Capabilities", structure, 0u);
            byte[] array = ExportCertStoreAsPkcs7(certificates);
            if (!structure.fCertificateCompression)
            {
                array = CompressCertificate(array);
            }
            try
            {
                CardWriteFile("mscp", "msroots", 0u, array);
            }
            catch (MinidriverException ex)
            {
                if (ex.HResult != SCARD_E_FILE_NOT_FOUND)
                {
                    throw;
                }
                CardCreateFile("mscp", "msroots", array.Length, CARD_FILE_ACCESS_CONDITION.EveryoneReadUserWriteAc);
                CardWriteFile("mscp", "msroots", 0u, array);
            }
            IncrementCacheFile(CF_FILES_FRESHNESS);
        }

        /// <summary>
        /// Walks back from the end of the PKCS #7 export until the last two bytes are 49 and 0,
        /// without going below 8 bytes. For example, an export ending in 49, 0, 0, 0 loses its last
        /// two bytes.
        /// </summary>
        byte[] ExportCertStoreAsPkcs7(X509Certificate2Collection certificates)
        {
            byte[] array = certificates.Export(X509ContentType.Pkcs7);
            int length = array.Length;
            while (length > 8 && (array[length - 2] != 49 || array[length - 1] != 0))
            {
                --length;
            }
            return array.Take(length).ToArray();
        }

        /// <summary>
        /// A module that rejects the property as invalid or unsupported yields the NONE value
        /// instead of an exception.
        /// </summary>
        public CUSTOM_CP_CARD_FEATUTE ReadCardFeatures()
        {
            ThrowIfDisposed();
            try
            {
                return (CUSTOM_CP_CARD_FEATUTE)CardGetPropertyAsDword("Welmeno Custom Card Features", 0u);
            }
            catch (MinidriverException ex)
            {
                if (ex.HResult != SCARD_E_INVALID_PARAMETER && ex.HResult != SCARD_E_UNSUPPORTED_FEATURE)
                {
                    throw;
                }
                _log.WarnFormat("{0}() {1}", nameof(ReadCardFeatures), ex.Message);
                return CUSTOM_CP_CARD_FEATUTE.CUSTOM_CP_CARD_FEATUTE_NONE;
            }
        }

        /// <summary>
        /// A module that rejects the property as invalid or unsupported yields the UNKNOWN value
        /// instead of an exception.
        /// </summary>
        public CUSTOM_CP_CARD_TYPE ReadCardType()
        {
            ThrowIfDisposed();
            try
            {
                return (CUSTOM_CP_CARD_TYPE)CardGetPropertyAsDword("Welmeno Custom Card Type", 0u);
            }
            catch (MinidriverException ex)
            {
                if (ex.HResult != SCARD_E_INVALID_PARAMETER && ex.HResult != SCARD_E_UNSUPPORTED_FEATURE)
                {
                    throw;
                }
                _log.WarnFormat("{0}() {1}", nameof(ReadCardType), ex.Message);
                return CUSTOM_CP_CARD_TYPE.CUSTOM_CP_CARD_TYPE_UNKNOWN;
            }
        }

        /// <summary>
        /// Sends a one-byte zero payload, because CardSetProperty refuses empty data.
        /// </summary>
        public void ReinitNoAuth()
        {
            ThrowIfDisposed();
            byte[] param = new byte[1];
            CardSetProperty("Welmeno Custom Operation Reinit No Authentication", param, 0u);
        }

        public void Reinit()
        {
            ThrowIfDisposed();
            byte[] param = new byte[1];
            CardSetProperty("Welmeno Custom Operation Reinit", param, 0u);
        }

        /// <summary>
        /// A value of exactly 1 gives true, and any other value gives false. It returns null when
        /// the module rejects the property as invalid or unsupported.
        /// </summary>
        public System.Nullable<bool> GetForceKeyOriginProofMode()
        {
            ThrowIfDisposed();
            System.Nullable<bool> result;
            try
            {
                result = new System.Nullable<bool>(CardGetPropertyAsDword("Custom Force KOV Data", 0) == 1);
            }
            catch (MinidriverException ex)
            {
                if (ex.HResult != SCARD_E_INVALID_PARAMETER && ex.HResult != SCARD_E_UNSUPPORTED_FEATURE)
                {
                    throw;
                }
                _log.WarnFormat("{0}() {1}", nameof(GetForceKeyOriginProofMode), ex.Message);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Writes the flag as a 4-byte integer, 1 or 0, which is the value
        /// GetForceKeyOriginProofMode compares with 1.
        /// </summary>
        public void SetForceKeyOriginProofMode(bool enable)
        {
            ThrowIfDisposed();
            byte[] data = BitConverter.GetBytes(enable ? 1 : 0);
            CardSetProperty("Custom Force KOV Data", data, 0u);
        }

    }
}

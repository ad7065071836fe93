/*
 * Runs a background thread that calls SCardStatus on one card handle every 500 ms until stopped,
 * with all output buffers null, and discards the result. Start launches the thread only when none
 * is running and ignores later calls with another handle. Stop signals the event, waits for the
 * loop to exit and resets all fields so Start can be called again. An exception inside the loop is
 * logged and ends the thread without reaching the caller.
 */
using Welmeno.CardManager.Card.Logging;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Welmeno.CardManager.Card.Win32.PCSC
{
    internal class KeepAliveTransactionThread
    {
        /// <summary>
        /// Interval in milliseconds between status calls; a stop request wakes the wait at once.
        /// </summary>
        private const int KEEP_ALIVE_TRANSACTION_TIMEOUT = 500;

        private AutoResetEvent _stopRequestEvent;
        private SafeCardHandle _cardHandle;
        private Thread _thread;

        private const string WINSCARD = "winscard.dll";

        [DllImport(WINSCARD, CharSet = CharSet.Unicode)]
        private extern static int SCardStatus([In] SafeCardHandle card,
            [In] IntPtr reader, [In] IntPtr readerLen, out uint state, out uint protocol,
            [In] IntPtr atr, [In] IntPtr atrLen);

        internal KeepAliveTransactionThread()
        {
        }

        public void Start(SafeCardHandle cardHandle)
        {
            if (cardHandle == null)
            {
                throw new ArgumentNullException("cardHandle");
            }

            // The handle must be open and valid; it is only stored and is never closed here.
            if (cardHandle.IsInvalid || cardHandle.IsClosed)
            {
                throw new ArgumentOutOfRangeException("cardHandle", "Invalid card handle.");
            }

            if (_thread == null)
            {
                _stopRequestEvent = new AutoResetEvent(false);
                _cardHandle = cardHandle;
                _thread = new Thread(ThreadProc);
                _thread.IsBackground = true;
                _thread.Start();
            }
        }

        public void Stop()
        {
            if (_thread != null)
            {
                // The event is auto-reset, so a Set issued before the thread reaches WaitOne is
                // still seen and the loop exits.
                _stopRequestEvent.Set();

                // Wait the thread to stop
                if (!_thread.ThreadState.HasFlag(ThreadState.Stopped))
                {
                    _thread.Join();
                }

                _thread = null;
                _cardHandle = null;
                _stopRequestEvent.Dispose();
                _stopRequestEvent = null;
            }
        }

        private void ThreadProc()
        {
            try
            {
                _log.Info("KeepAliveTransaction thread started.");

                // WaitOne returns false on timeout, giving one status call per interval, and true
                // once Stop signals.
                while (!_stopRequestEvent.WaitOne(KEEP_ALIVE_TRANSACTION_TIMEOUT))
                {
                    uint state, protocol;
                    SCardStatus(_cardHandle, IntPtr.Zero, IntPtr.Zero,
                        out state, out protocol, IntPtr.Zero, IntPtr.Zero);
                }

                _log.Info("KeepAliveTransaction thread stopped.");
            }
            catch (Exception ex)
            {
                _log.Error("KeepAliveTransaction thread stopped due to an exception.", ex);
            }
        }

        private static readonly ILog _log = LogManager.GetLogger<KeepAliveTransactionThread>();
    }
}

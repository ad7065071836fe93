/*
 * Ties one minidriver context, created from the card at construction, to a disposable object.
 * After Dispose, Id and MD throw ObjectDisposedException. A repeated Dispose finds the context
 * already null and only logs.
 */
using Welmeno.CardManager.Card.Logging;
using Welmeno.CardManager.Card.Win32.MD;
using System;

namespace Welmeno.CardManager.Card
{
    public class MinidriverTransaction : IDisposable
    {
        private bool _isDisposed;

        private readonly int _id;
        public int Id
        {
            get
            {
                ThrowIfDisposed();
                return _id;
            }
        }

        private Minidriver _md;
        internal Minidriver MD
        {
            get
            {
                ThrowIfDisposed();
                return _md;
            }
        }

        internal MinidriverTransaction(MinidriverCard card, bool keepAlive = false)
        {
            _log.Entry(".ctor() <=");

            _id = GenerateId();
            // keepAlive is passed unchanged to the card's context factory.
            _md = card.CreateMinidriverContext(keepAlive);

            _log.ExitFormat(".ctor() => {0}: {1}", "_id", _id);
        }

        public void Dispose()
        {
            _log.EntryFormat("Dispose() <= {0}: {1}", "_id", _id);

            // Set first so the accessors reject use even if disposing the context throws.
            _isDisposed = true;

            if (_md != null)
            {
                _md.Dispose();
                _md = null;
            }

            _log.Exit("Dispose() =>");
            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            return _id.ToString();
        }

        /// <summary>
        /// Gives milliseconds since local midnight, in the range 0 to 86399999; for example,
        /// 10:00:00.500 gives 36000500.
        /// </summary>
        private int GenerateId()
        {
            return (int)DateTime.Now.TimeOfDay.TotalMilliseconds;
        }

        private void ThrowIfDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("MinidriverTransaction");
            }
        }

        private static readonly ILog _log = LogManager.GetLogger<MinidriverTransaction>();
    }
}

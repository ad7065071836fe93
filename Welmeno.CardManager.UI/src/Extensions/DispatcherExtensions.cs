/*
 * Helpers that run a delegate on a dispatcher's thread, calling it directly when already there and
 * marshalling it otherwise. TryInvoke overloads wait for the delegate, while TryBeginInvoke
 * overloads return at once when they marshal. DoEvents lets queued dispatcher work run before
 * returning.
 */
using System;
using System.Windows.Threading;

namespace Welmeno.CardManager.Extensions
{
    public static class DispatcherExtensions
    {
        public static void TryInvoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        public static T TryInvoke<T>(this Dispatcher dispatcher, Func<T> action)
        {
            if (dispatcher.CheckAccess())
            {
                return action();
            }

            var result = default(T);
            // The result is captured in the closure because the Action overload of Invoke is used;
            // Invoke blocks until the delegate has run, so result is set before it is returned.
            dispatcher.Invoke(new Action(() => result = action()));
            return result;
        }

        public static void TryInvoke(this Dispatcher dispatcher, DispatcherPriority priority, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                // On the dispatcher thread the priority is ignored and the action runs at once.
                action();
            }
            else
            {
                dispatcher.Invoke(priority, action);
            }
        }

        public static void TryBeginInvoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                // On the dispatcher thread nothing is deferred: the action has finished before the
                // method returns, unlike on the queued path.
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        public static void TryBeginInvoke(this Dispatcher dispatcher, DispatcherPriority priority, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(priority, action);
            }
        }

        public static void DoEvents(this Dispatcher dispatcher)
        {
            // A nested frame keeps pumping messages; ExitFrame is queued at Background priority,
            // so work queued at higher priorities runs before the frame ends and the call returns.
            var frame = new DispatcherFrame();
            dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private static object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }
    }
}

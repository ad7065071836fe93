/*
 * Returns a WPF Dispatcher on request, hiding where it comes from.
 */
using System.Windows.Threading;

namespace Welmeno.CardManager.Services
{
    public interface IDispatcherProvider
    {
        Dispatcher GetDispatcher();
    }
}

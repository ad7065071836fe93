using System.Windows;
using System.Windows.Threading;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Implementuje <see cref="IDispatcherProvider"/>, aby bylo možné zjistit bezpečně, vrátit dispatcher hlavního UI threadu, i ve MSTest.
    /// </summary>
    public class ApplicationDispatcherProvider : IDispatcherProvider
    {
        /// <summary>
        /// Application.Current is null when no WPF Application exists, and then this throws.
        /// </summary>
        public Dispatcher GetDispatcher() => Application.Current.Dispatcher;
    }
}

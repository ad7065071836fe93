/*
 * Shows message boxes on the dispatcher's thread under a caption that is looked up once from the
 * localized application title. Each box is wrapped in a wait event that is published on the main
 * window context as DialogWaitEvent, reset before the box opens and set after it closes, even when
 * showing it throws. The main window context is resolved lazily from the service locator and
 * cached. The IDialogViewHost overloads cast the owner to Window, so a host that is not a Window
 * throws InvalidCastException.
 */
using Welmeno.CardManager.Extensions;
using System;
using System.Windows;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Views;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services
{
    [LoggingAspect]
    public class DialogBoxService : IDialogBoxService
    {
        private readonly IServiceLocator serviceLocator;
        private readonly ILocalizationService localizationService;
        private readonly IWaitEventProvider waitEventProvider;
        /// <summary>
        /// Not readonly because it is filled on first use by GetMainWindowContext and then reused.
        /// </summary>
        private IMainWindowContext mainWindowContext;
        private readonly IDispatcherProvider dispatcherProvider;
        /// <summary>
        /// Cached after the first Show, so a later change of language does not update the caption.
        /// </summary>
        private string caption;

        public DialogBoxService(IServiceLocator serviceLocator, ILocalizationService localizationService, IWaitEventProvider waitEventProvider, IDispatcherProvider dispatcherProvider)
        {
            Guard.ThrowIfNull(serviceLocator, nameof(serviceLocator));
            Guard.ThrowIfNull(localizationService, nameof(localizationService));
            Guard.ThrowIfNull(waitEventProvider, nameof(waitEventProvider));
            Guard.ThrowIfNull(dispatcherProvider, nameof(dispatcherProvider));
            this.serviceLocator = serviceLocator;
            this.localizationService = localizationService;
            this.waitEventProvider = waitEventProvider;
            this.dispatcherProvider = dispatcherProvider;
        }

        #region IDialogBoxService Implementation

        public MessageBoxResult Show(System.Windows.Window owner, string messageText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            caption = caption ?? localizationService.GetLocalizedText("Application_Title");
            var result = MessageBoxResult.None;
            // result is only assigned inside the delegate. If the dispatcher does not run it, the
            // caller gets MessageBoxResult.None.
            dispatcherProvider.GetDispatcher().TryInvoke(() =>
            {
                result = RunWithWaitEvent(() => MessageBox.Show(owner, messageText, caption, button, icon, defaultResult));
            });
            return result;
        }

        /// <summary>
        /// Convenience overload: it defaults to an OK button and the information icon, and passes
        /// MessageBoxResult.None as the default result.
        /// </summary>
        public MessageBoxResult Show(System.Windows.Window owner, string messageText, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage messageBoxImage = MessageBoxImage.Information) => Show(owner, messageText, button, messageBoxImage, MessageBoxResult.None);

        public MessageBoxResult Show(IDialogViewHost owner, string messageText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) => Show((System.Windows.Window)owner, messageText, button, icon, defaultResult);

        public void ShowError(System.Windows.Window owner, string errorText)
        {
            Show(owner, errorText, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        public void ShowError(IDialogViewHost owner, string errorText)
        {
            Show((System.Windows.Window)owner, errorText, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Takes a wait event from the provider and stores it on the main window context. It resets
        /// the event, runs the action, and sets the event again in finally, so the event is
        /// signalled even if the action throws. The action's return value is passed back unchanged.
        /// </summary>
        private T RunWithWaitEvent<T>(Func<T> action)
        {
            IWaitEvent waitEvent = waitEventProvider.GetWaitEvent(true);
            GetMainWindowContext().DialogWaitEvent = waitEvent;
            waitEvent.ResetEvent();
            try
            {                
                return action();
            }
            finally
            {
                waitEvent.SetEvent();
            }
        }

        private IMainWindowContext GetMainWindowContext()
        {
            if (mainWindowContext != null)
            {
                return mainWindowContext;
            }

            // A null from the locator throws ArgumentNullException. A non-null context is cached
            // for every later call.
            mainWindowContext = (serviceLocator.Resolve<IMainWindowContext>() ?? throw new ArgumentNullException(nameof(mainWindowContext)));

            return mainWindowContext;
        }

        #endregion
    }
}

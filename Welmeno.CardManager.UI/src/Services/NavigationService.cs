/*
 * Opens views for the card manager UI, either inside the main window's content frame or in a modal
 * dialog window, and resolves every view, window and some view models through the service locator.
 * Content navigation goes through ShowContentView, which puts the shared content frame into the
 * main window and can then call Run on the view with a NavigationContext. Each dialog overload
 * resolves a new dialog window, makes the main window its owner when it is a WPF Window, blocks in
 * ShowDialog and returns the result the dialog window recorded. The PIN navigation methods use the
 * PIN actions service to turn a PinType into PinInfo or a PIN view model, then pass it to a view
 * under a fixed parameter key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Castle.Core;
using Castle.Core.Logging;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Util;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.ViewModels;
using Welmeno.CardManager.Views;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services
{
    [LoggingAspect]
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Hosts content views, and when it is a WPF Window it also becomes the owner of every
        /// dialog opened here.
        /// </summary>
        private readonly IMainWindow mainWindow;
        private readonly IServiceLocator serviceLocator;
        private readonly IPinActionsService pinActionsService;

        /// <summary>
        /// Starts as NullLogger.Instance so logging calls need no null checks, and the public
        /// setter lets a container replace it after construction.
        /// </summary>
        public ILogger Logger { get; set; }

        public NavigationService(IMainWindow mainWindow, IServiceLocator serviceLocator, IPinActionsService pinActionsService)
        {
            Guard.ThrowIfNull(mainWindow, nameof(mainWindow));
            Guard.ThrowIfNull(serviceLocator, nameof(serviceLocator));
            Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));

            this.mainWindow = mainWindow;
            this.serviceLocator = serviceLocator;
            this.pinActionsService = pinActionsService;
            this.Logger = NullLogger.Instance;
        }

        public void ShowContentView<T>(NavigationContext args, bool invokeRun) where T : UserControl, IView
        {
            var view = this.serviceLocator.Resolve<T>();
            var contentFrameView = this.serviceLocator.Resolve<IContentBaseView>();

            // The frame goes into the main window and receives the view before Run is called, so
            // the view is already on screen when it gets args.
            this.mainWindow.ShowContentView(contentFrameView as UserControl);
            contentFrameView.ViewModel.ShowContent(view);

            // A view that does not implement IRunnableView ignores invokeRun.
            if (invokeRun)
            {
                (view as IRunnableView)?.Run(args);
            }
        }

        /// <summary>
        /// Shows T in a new closable dialog with whatever view model it resolves with. It returns
        /// the window's SpecifiedDialogResult, not the value of Window.ShowDialog.
        /// </summary>
        public MessageBoxResult ShowDialog<T>() where T : UserControl, IDialogView
        {
            var windowView = this.serviceLocator.Resolve<IDialogWindow>();
            var view = this.serviceLocator.Resolve<T>();

            windowView.ShowContentView(view, true);

            if (this.mainWindow is Window window)
            {
                windowView.Owner = window;
            }

            // This call blocks until the dialog closes, so the SpecifiedDialogResult read next is
            // final.
            windowView.ShowDialog();

            return windowView.SpecifiedDialogResult;
        }

        /// <summary>
        /// Works like the single-type overload but also hands back the view's view model, so the
        /// caller can read values entered in the dialog, as ShowSecurePasswordDialog does with the
        /// password.
        /// </summary>
        public MessageBoxResult ShowDialog<T, V>(out V result) where T : UserControl, IDialogView<V> where V : IDialogViewModel
        {
            var windowView = this.serviceLocator.Resolve<IDialogWindow>();
            var view = this.serviceLocator.Resolve<T>();

            windowView.ShowContentView(view, true);

            if (this.mainWindow is Window window)
            {
                windowView.Owner = window;
            }

            windowView.ShowDialog();

            // This is read after the dialog has closed, and the cast holds because T is
            // constrained to IDialogView<V>.
            result = ((IDialogView<V>)view).ViewModel;
            return windowView.SpecifiedDialogResult;
        }

        /// <summary>
        /// Resolves V itself and lets the caller set it up before the view exists. It then returns
        /// that same instance together with the result, so preset fields and edited values travel
        /// in one object.
        /// </summary>
        public IDialogResult<V> ShowDialog<T, V>(
            System.Action<V> viewModelConfigurator, 
            bool canClose = true) where T : UserControl, IDialogView<V> where V : class, IDialogViewModel
        {
            var vm = this.serviceLocator.Resolve<V>();

            viewModelConfigurator?.Invoke(vm);

            // canClose is passed on to the dialog window, while the other overloads always pass
            // true.
            var result = ShowDialog<T, V>(vm, canClose);

            return new DialogResult<V>
            {
                Model = vm,
                Result = result
            };
        }

        public MessageBoxResult ShowDialog<T, V>(V viewModelInstance, bool canClose = true) where T : UserControl, IDialogView<V> where V : IDialogViewModel
        {
            var windowView = this.serviceLocator.Resolve<IDialogWindow>();

            // The caller's instance goes to the locator as a named argument under the key
            // ViewModel, so T is resolved with this view model.
            var par = new Dictionary<string, object>
            {
                { "ViewModel", viewModelInstance }
            };

            var view = this.serviceLocator.Resolve<T>(par);

            windowView.ShowContentView(view, canClose);

            if (this.mainWindow is Window window)
            {
                windowView.Owner = window;
            }

            windowView.ShowDialog();

            return windowView.SpecifiedDialogResult;
        }

        public MessageBoxResult ShowDialog<T>(NavigationContext args, bool invokeRun = false) where T : UserControl, IDialogView
        {
            var ownerWindow = this.mainWindow as Window;
            var windowView = this.serviceLocator.Resolve<IDialogWindow>();
            var view = this.serviceLocator.Resolve<T>();

            windowView.ShowContentView(view, true);

            // Run happens here before the owner is set and before the dialog opens, so the view
            // receives args while it is not yet shown.
            if (invokeRun)
            {
                (view as IRunnableView)?.Run(args);
            }

            if (ownerWindow != null)
            {
                windowView.Owner = ownerWindow;
            }

            windowView.ShowDialog();

            return windowView.SpecifiedDialogResult;
        }

        public SecureString ShowSecurePasswordDialog()
        {
            var result = ShowDialog<GetPfxPasswordView, IGetPfxPasswordViewModel>(out var vm);

            // Any other result, such as a cancelled dialog, gives null, so callers must treat null
            // as no password.
            if (result == MessageBoxResult.OK)
            {
                return vm.Password;
            }

            return null;
        }

        public void NavigatePin(CardInfoViewModel cardViewModel, PinType pinType)
        {
            // Builds the PIN view model for this card and type, then opens the detail view through
            // the PinInfoViewModel overload.
            var pinViewModel = pinActionsService.GetPinObjectInfoViewModel(cardViewModel, pinType);
            this.NavigatePin(pinViewModel);
        }

        public void NavigatePin(PinInfoViewModel pinViewModel)
        {
            // The view model travels only as ObjectContext, with no Params, and PinDetailView gets
            // it through Run.
            var args = new NavigationContext
            {
                ObjectContext = pinViewModel
            };

            this.ShowContentView<PinDetailView>(args, true);
        }

        public void NavigateChangePin(CardInfoViewModel cardViewModel, PinType pinType)
        {
            // Each PinType overload below looks up PinInfo from the card's CardInfo and delegates
            // to the PinInfo overload.
            PinInfo pinInfo = pinActionsService.GetPinObjectInfo(cardViewModel.CardInfo, pinType);
            this.NavigateChangePin(cardViewModel, pinInfo);
        }

        public void NavigateChangePin(CardInfoViewModel cardViewModel, PinInfo pinInfo)
        {
            // The card view model goes into ObjectContext and the PIN goes under ChangePin. Only
            // this plain string links the value to the receiving view.
            var args = new NavigationContext
            {
                ObjectContext = cardViewModel,
                Params = new Dictionary<string, object>
                {
                    { "ChangePin", pinInfo }
                }
            };

            this.ShowContentView<ChangePinView>(args, true);
        }

        public void NavigateUnblockPin(CardInfoViewModel cardViewModel, PinType pinType)
        {
            PinInfo pinInfo = pinActionsService.GetPinObjectInfo(cardViewModel.CardInfo, pinType);
            this.NavigateUnblockPin(cardViewModel, pinInfo);
        }

        public void NavigateUnblockPin(CardInfoViewModel cardViewModel, PinInfo pinInfo)
        {
            var cardInfo = cardViewModel.CardInfo;

            // Takes the first PIN in UnblockPermission order that is not of type GP, is
            // initialized and is not blocked. If no PIN qualifies, null is passed on as
            // UnblockedByPin.
            var unblockedByPin = pinInfo.UnblockPermission.FirstOrDefault(p =>
                p.Type != PinType.GP &&
                cardInfo.GetIsPinInitialized(p) &&
                !cardInfo.GetIsPinBlocked(p));

            this.NavigateUnblockPin(cardViewModel, pinInfo, unblockedByPin);
        }

        public void NavigateUnblockPin(
            CardInfoViewModel cardViewModel, 
            PinInfo unblockedPin,
            PinInfo unblockedByPin)
        {
            // Both PINs go into Params under separate keys, and unblockedByPin may be null.
            var args = new NavigationContext
            {
                ObjectContext = cardViewModel,
                Params = new Dictionary<string, object>
                {
                    { "UnblockedPin", unblockedPin },
                    { "UnblockedByPin", unblockedByPin }
                }
            };

            this.ShowContentView<UnblockPinView>(args, true);
        }

        public void NavigateInitializePin(CardInfoViewModel cardViewModel, PinType pinType)
        {
            var pinInfo = pinActionsService.GetPinObjectInfo(cardViewModel.CardInfo, pinType);
            this.NavigateInitializePin(cardViewModel, pinInfo);
        }

        public void NavigateInitializePin(CardInfoViewModel cardViewModel, PinInfo pinInfo)
        {
            var args = new NavigationContext
            {
                ObjectContext = cardViewModel,
                Params = new Dictionary<string, object>
                {
                    { "InitPin", pinInfo }
                }
            };

            this.ShowContentView<InitializePinView>(args, true);
        }

        public void NavigateRemoteUnblockPinObject(CardInfoViewModel cardViewModel, PinType pinType)
        {
            var pinInfo = pinActionsService.GetPinObjectInfo(cardViewModel.CardInfo, pinType);
            this.NavigateRemoteUnblockPinObject(cardViewModel, pinInfo);
        }

        public void NavigateRemoteUnblockPinObject(CardInfoViewModel cardViewModel, PinInfo pinInfo)
        {
            // Uses the same UnblockedPin key as the local unblock view but adds no UnblockedByPin
            // entry.
            var args = new NavigationContext
            {
                ObjectContext = cardViewModel,
                Params = new Dictionary<string, object>
                {
                    { "UnblockedPin", pinInfo }
                }
            };

            this.ShowContentView<RemoteUnblockPinView>(args, true);
        }
    }
}

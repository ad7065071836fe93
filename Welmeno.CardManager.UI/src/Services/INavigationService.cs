using System;
using System.Windows;
using System.Windows.Controls;
using Welmeno.CardManager.ViewModels;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Allow programmatic navigation 
    /// </summary>
    // ReSharper disable once InconsistentNaming
    // ReSharper disable UnusedMemberInSuper.Global
    public interface INavigationService
    {
        /// <summary>
        /// When invokeRun is true, the view model's Run is called after the view is shown.
        /// </summary>
        void ShowContentView<T>(NavigationContext args, bool invokeRun) where T : UserControl, Views.IView;

        /// <summary>
        /// Displays a modal dialog view
        /// </summary>
        /// <typeparam name="T">UI type</typeparam>
        MessageBoxResult ShowDialog<T>() where T : UserControl, Views.IDialogView;

        /// <summary>
        /// Displays a modal dialog view
        /// </summary>
        /// <typeparam name="TView">View type</typeparam>
        /// <typeparam name="TViewModel">ViewModel type</typeparam>
        /// <returns>Dialog result</returns>
        MessageBoxResult ShowDialog<TView, TViewModel>(out TViewModel result) 
            where TView : UserControl, Views.IDialogView<TViewModel>
            where TViewModel : IDialogViewModel;

        /// <summary>
        /// Displays a modal dialog view
        /// </summary>
        /// <typeparam name="TView">View type</typeparam>
        /// <typeparam name="TViewModel">ViewModel type</typeparam>
        /// <returns>Dialog result</returns>
        MessageBoxResult ShowDialog<TView, TViewModel>(TViewModel viewModelInstance, bool canClose = true) 
            where TView : UserControl, Views.IDialogView<TViewModel>
            where TViewModel : IDialogViewModel;

        /// <summary>
        /// The configurator sets up the new view model before the dialog is shown; the result holds
        /// both the button and the model.
        /// </summary>
        IDialogResult<V> ShowDialog<T, V>(Action<V> viewModelConfigurator, bool canClose = true) 
            where T : UserControl, Views.IDialogView<V>
            where V : class, IDialogViewModel;

        /// <summary>
        /// Shows a dialog with navigation arguments; invokeRun is false by default.
        /// </summary>
        MessageBoxResult ShowDialog<T>(NavigationContext args, bool invokeRun = false) 
            where T : UserControl, Views.IDialogView;

        /// <summary>
        /// PIN navigation by PIN type looks up the PIN on the card; the PinInfo overloads use the
        /// PIN given.
        /// </summary>
        void NavigatePin(CardInfoViewModel cardViewModel, PinType pinType);
        void NavigatePin(PinInfoViewModel pinViewModel);
        void NavigateChangePin(CardInfoViewModel cardViewModel, PinType pinType);
        void NavigateChangePin(CardInfoViewModel cardViewModel, PinInfo pinInfo);
        void NavigateUnblockPin(CardInfoViewModel cardViewModel, PinType pinType);
        void NavigateUnblockPin(CardInfoViewModel cardViewModel, PinInfo pinInfo);
        /// <summary>
        /// unblockedByPin is the PIN, such as a PUK, that authorizes the unblock.
        /// </summary>
        void NavigateUnblockPin(CardInfoViewModel cardViewModel, PinInfo unblockedPin, PinInfo unblockedByPin);
        void NavigateInitializePin(CardInfoViewModel cardViewModel, PinType pinType);
        void NavigateInitializePin(CardInfoViewModel cardViewModel, PinInfo pinInfo);
        void NavigateRemoteUnblockPinObject(CardInfoViewModel cardViewModel, PinType pinType);
        void NavigateRemoteUnblockPinObject(CardInfoViewModel context, PinInfo pinInfo);
    }
    // ReSharper restore UnusedMemberInSuper.Global
}

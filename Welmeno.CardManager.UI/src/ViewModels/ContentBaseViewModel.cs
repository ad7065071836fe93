/*
 * Hosts one swappable content control and exposes the title, title image and vertical scroll mode
 * of whatever it currently shows. ShowContent deactivates the outgoing control's data context,
 * swaps ContentView, then activates the incoming one. The ContentView setter announces the derived
 * properties so bindings refresh. While a view model is active, its ViewTitle changes are
 * forwarded as this object's own ViewTitle change.
 */
namespace Welmeno.CardManager.ViewModels;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Extensions;
using Views;

public class ContentBaseViewModel : ViewModelBase, IContentBaseViewModel
{
    private UserControl contentView;


    /// <summary>
    /// Null when no content is shown or its DataContext does not implement IWithTitleViewModel.
    /// </summary>
    public string ViewTitle => this.GetTypedView()?.ViewTitle;

    private IWithTitleViewModel GetTypedView()
    {
        return this.ContentView?.DataContext as IWithTitleViewModel;
    }

    public ScrollBarVisibility VerticalScrollMode
    {
        get
        {
            // Views that do not implement IScrollableView, including a null ContentView, fall back
            // to Visible.
            if (this.ContentView is IScrollableView scrollable)
            {
                return scrollable.VerticalScrollMode;
            }

            return ScrollBarVisibility.Visible;
        }
    }

    public string TitleImage => this.GetTypedView()?.TitleImage;

    public UserControl ContentView
    {
        get => contentView;
        private set
        {
            if (Equals(contentView, value))
            {
                return;
            }

            // The derived properties read through ContentView, so they are announced only after
            // the field changes. Setting the same control returns before any event is raised.
            contentView = value;
            this.RaisePropertyChanged(nameof(this.ViewTitle));
            this.RaisePropertyChanged(nameof(this.VerticalScrollMode));
            this.RaisePropertyChanged(nameof(this.TitleImage));
            this.RaisePropertyChanged();
        }
    }

    public void ShowContent(UserControl control)
    {
        // The old data context is unhooked before the swap and the new one hooked after, so only
        // the shown view model stays subscribed. Showing the current control again still runs
        // Deactivate then Activate on it, which leaves a single subscription.
        this.DeactivateView(this.ContentView);
        this.ContentView = control;
        this.ActivateView(this.ContentView);
    }

    private void DeactivateView(UserControl control)
    {
        this.GetDispatcher().TryInvoke(() =>
        {
            if (control?.DataContext is not null)
            {
                if (control?.DataContext is INotifyPropertyChanged notifyChanged)
                {
                    notifyChanged.PropertyChanged -= this.InnerControlPropertyChanged;
                }

                if (control?.DataContext is IActivateAwareViewModel activateViewModel)
                {
                    activateViewModel.Deactivate();
                }
            }
        });
    }

    private void ActivateView(UserControl control)
    {
        this.GetDispatcher().TryInvoke(() =>
        {
            if (control?.DataContext is not null)
            {
                if (control?.DataContext is INotifyPropertyChanged notifyChanged)
                {
                    notifyChanged.PropertyChanged += this.InnerControlPropertyChanged;
                }

                if (control?.DataContext is IActivateAwareViewModel activateViewModel)
                {
                    activateViewModel.Activate();
                }
            }
        });
    }

    /// <summary>
    /// Only ViewTitle is relayed; other inner property changes, TitleImage among them, are ignored
    /// here.
    /// </summary>
    private void InnerControlPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(this.ViewTitle))
        {
            this.RaisePropertyChanged(e.PropertyName);
        }
    }
}

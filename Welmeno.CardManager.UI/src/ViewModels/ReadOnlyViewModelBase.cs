/*
 * Base for view models that only raise change notifications; the event starts with an empty
 * handler, so invoking it never meets null.
 */
namespace Welmeno.CardManager.ViewModels;

using System.ComponentModel;
using System.Runtime.CompilerServices;

public abstract class ReadOnlyViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged = (o, e) =>
    {
    };

    protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

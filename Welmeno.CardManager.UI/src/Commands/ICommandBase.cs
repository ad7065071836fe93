using System.Windows.Input;

namespace Welmeno.CardManager.Commands;

/// <summary>
/// A command whose owner tells its bindings when CanExecute may have changed.
/// </summary>
public interface ICommandBase : ICommand
{
    /// <summary>
    /// Raises CanExecuteChanged, so bound controls ask CanExecute again.
    /// </summary>
    void RaiseCanExecuteChanged();
}

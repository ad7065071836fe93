using System.Windows.Input;

namespace Welmeno.CardManager.Commands;

/// <summary>
/// Base of the commands of this assembly: raises CanExecuteChanged on request and hands the
/// untyped ICommand calls to the derived command.
/// </summary>
public abstract class CommandBase : ICommandBase
{
    public event EventHandler? CanExecuteChanged;

    public void RaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Whether the command may run with the parameter a binding passes.
    /// </summary>
    protected abstract bool CanExecuteCore(object? parameter);

    /// <summary>
    /// Runs the command with the parameter a binding passes.
    /// </summary>
    protected abstract void ExecuteCore(object? parameter);

    bool ICommand.CanExecute(object? parameter)
    {
        return CanExecuteCore(parameter);
    }

    void ICommand.Execute(object? parameter)
    {
        ExecuteCore(parameter);
    }
}

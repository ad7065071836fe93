namespace Welmeno.CardManager.Commands;

/// <summary>
/// A command taking a parameter of type T over an action and an optional predicate; without a
/// predicate it can always run. A binding's parameter that is not a T is passed as default(T).
/// </summary>
public class RelayCommand<T> : CommandBase
{
    private readonly Action<T> execute;
    private readonly Func<T, bool>? canExecute;

    public RelayCommand(Action<T> execute, Func<T, bool>? canExecute = null)
    {
        this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        this.canExecute = canExecute;
    }

    /// <summary>
    /// Whether the command may run with the parameter.
    /// </summary>
    public bool CanExecute(T parameter)
    {
        return canExecute?.Invoke(parameter) ?? true;
    }

    /// <summary>
    /// Runs the action when the command may run with the parameter; returns whether it ran.
    /// </summary>
    public bool TryExecute(T parameter)
    {
        if (!CanExecute(parameter))
        {
            return false;
        }

        execute(parameter);
        return true;
    }

    protected override bool CanExecuteCore(object? parameter)
    {
        return CanExecute(Convert(parameter));
    }

    protected override void ExecuteCore(object? parameter)
    {
        execute(Convert(parameter));
    }

    private static T Convert(object? parameter)
    {
        return parameter is T value ? value : default!;
    }
}

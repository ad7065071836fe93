namespace Welmeno.CardManager.Commands;

/// <summary>
/// A command without a parameter over an action and an optional predicate; without a predicate
/// it can always run.
/// </summary>
public class RelayCommand : CommandBase
{
    private readonly Action execute;
    private readonly Func<bool>? canExecute;

    public RelayCommand(Action execute, Func<bool>? canExecute = null)
    {
        this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        this.canExecute = canExecute;
    }

    /// <summary>
    /// Whether the command may run now.
    /// </summary>
    public bool CanExecute => canExecute?.Invoke() ?? true;

    /// <summary>
    /// Runs the action when the command may run; returns whether it ran.
    /// </summary>
    public bool TryExecute()
    {
        if (!CanExecute)
        {
            return false;
        }

        execute();
        return true;
    }

    protected override bool CanExecuteCore(object? parameter)
    {
        return CanExecute;
    }

    protected override void ExecuteCore(object? parameter)
    {
        execute();
    }
}

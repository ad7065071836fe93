namespace Welmeno.CardManager.Commands;

/// <summary>
/// A command without a parameter over an asynchronous action and a predicate. A binding starts
/// the action and does not wait for it; its exceptions surface on the caller's context.
/// </summary>
public class AsyncRelayCommand : CommandBase
{
    private readonly Func<Task> execute;
    private readonly Func<bool>? canExecute;

    public AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
    {
        this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        this.canExecute = canExecute;
    }

    /// <summary>
    /// Whether the command may run now.
    /// </summary>
    public bool CanExecute => canExecute?.Invoke() ?? true;

    protected override bool CanExecuteCore(object? parameter)
    {
        return CanExecute;
    }

    protected override async void ExecuteCore(object? parameter)
    {
        await execute();
    }
}

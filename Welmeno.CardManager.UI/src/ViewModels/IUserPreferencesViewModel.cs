namespace Welmeno.CardManager.ViewModels;

/// <summary>
/// Dialog with the user's preferences (logging levels).
/// </summary>
public interface IUserPreferencesViewModel : IRunnableViewModel, IDialogViewModel
{
}

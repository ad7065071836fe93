namespace Welmeno.CardManager.Views;

/// <summary>
/// Dialog with the user's preferences.
/// </summary>
public interface IUserPreferencesView : IRunnableView, IDialogView
{
}

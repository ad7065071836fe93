namespace Welmeno.CardManager.ViewModels;

/// <summary>
/// Page with the application version, its licence and related information.
/// </summary>
public interface IAboutApplicationViewModel : IRunnableViewModel
{
}

namespace Welmeno.CardManager.ViewModels;

/// <summary>
/// Page listing the issues found on the readers and cards.
/// </summary>
public interface IIssueListViewModel : IRunnableViewModel
{
}

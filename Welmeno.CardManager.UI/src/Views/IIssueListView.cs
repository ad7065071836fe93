namespace Welmeno.CardManager.Views;

/// <summary>
/// Page that lists the issues found and their fixes.
/// </summary>
public interface IIssueListView : IRunnableView
{
}

namespace Welmeno.CardManager.ViewModels;

/// <summary>
/// Page shown at start, before anything is selected in the tree.
/// </summary>
public interface IStartupContentViewModel : IRunnableViewModel
{
}

namespace Welmeno.CardManager.Views;

/// <summary>
/// Dialog that calculates the answer to a card challenge.
/// </summary>
public interface IAnswerCalculatorView : IRunnableView, IDialogView
{
}

namespace Welmeno.CardManager.Views;

/// <summary>
/// Detail page of a card.
/// </summary>
public interface ICardDetailView : IRunnableView
{
}

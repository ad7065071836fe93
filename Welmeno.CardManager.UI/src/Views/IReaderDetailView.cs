namespace Welmeno.CardManager.Views;

/// <summary>
/// Detail page of a card reader.
/// </summary>
public interface IReaderDetailView : IRunnableView
{
}

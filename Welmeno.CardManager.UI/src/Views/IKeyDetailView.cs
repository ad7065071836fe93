namespace Welmeno.CardManager.Views;

/// <summary>
/// Detail page of a key container.
/// </summary>
public interface IKeyDetailView : IRunnableView
{
}

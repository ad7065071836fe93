namespace Welmeno.CardManager.ViewModels;

/// <summary>
/// Marker for page view models; the container registers every class that carries it under its
/// default interface.
/// </summary>
public interface IViewModel
{
}

namespace Welmeno.CardManager.Views;

/// <summary>
/// Marker for the views the container registers and the navigation shows.
/// </summary>
public interface IView
{
}

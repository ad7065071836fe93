namespace Welmeno.CardManager.Views;

/// <summary>
/// About page: version, licence and features.
/// </summary>
public interface IAboutApplicationView : IRunnableView
{
}

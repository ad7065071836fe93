/*
 * Title text and title image for view models that show a heading.
 */
namespace Welmeno.CardManager.ViewModels;

public interface IWithTitleViewModel
{
    string ViewTitle { get; }
    string TitleImage { get; }
}

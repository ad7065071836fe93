/*
 * View model hook pair for being activated and deactivated.
 */
namespace Welmeno.CardManager.ViewModels
{
    public interface IActivateAwareViewModel
    {
        void Activate();
        void Deactivate();
    }
}

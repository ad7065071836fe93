/*
 * Returns an IWaitEvent; initialState defaults to true.
 */
namespace Welmeno.CardManager.Services
{
    public interface IWaitEventProvider
    {
        IWaitEvent GetWaitEvent(bool initialState = true);
    }
}

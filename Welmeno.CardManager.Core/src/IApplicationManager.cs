/*
 * Contract for starting the application and for closing it, optionally after asking whether
 * closing may proceed.
 */
namespace Welmeno.CardManager
{
    public interface IApplicationManager
    {
        void RunApp();

        bool QueryCloseApp();

        void CloseApp(bool shouldQuery = true);
    }
}

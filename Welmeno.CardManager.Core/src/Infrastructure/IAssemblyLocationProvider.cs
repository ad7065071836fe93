/*
 * Contract returning an assembly location as a string, with the assembly chosen by the
 * implementation.
 */
namespace Welmeno.CardManager.Infrastructure
{
    public interface IAssemblyLocationProvider
    {
        string GetLocation();
    }
}

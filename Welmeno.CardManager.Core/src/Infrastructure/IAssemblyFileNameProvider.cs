/*
 * Contract returning an assembly's file name, either for a default assembly or for a given one.
 */
using System.Reflection;

namespace Welmeno.CardManager.Infrastructure
{
    public interface IAssemblyFileNameProvider
    {
        string GetFileName();

        string GetFileName(Assembly assembly);
    }
}

/*
 * Contract returning a version string, either by default or for a given assembly.
 */
using System.Reflection;

namespace Welmeno.CardManager.Infrastructure
{
    public interface IAssemblyVersionProvider
    {
        string GetVersion();

        string GetVersion(Assembly assembly);
    }
}

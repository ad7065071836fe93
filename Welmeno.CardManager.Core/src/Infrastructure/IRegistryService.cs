/*
 * Contract for registry access addressed by hive name and key name. It tests, creates and lists
 * subkeys, and it checks, reads and writes named values as strings.
 */
using System.Collections.Generic;

namespace Welmeno.CardManager.Infrastructure
{
    public interface IRegistryService
    {
        bool ExistKey(string hiveName, string keyName);

        bool SetKey(string hiveName, string keyName);

        List<string> GetSubkeyNames(string hiveName, string keyName);

        bool ExistValue(string hiveName, string keyName, string name, string value);

        string GetValue(string hiveName, string keyName, string name);

        bool SetValue(string hiveName, string keyName, string name, string value);
    }
}

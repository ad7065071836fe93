/*
 * Returns the ICommand registered under a given string name.
 */
using System.Windows.Input;

namespace Welmeno.CardManager.ViewModels;

public interface INamedCommandResolver
{
    ICommand GetCommand(string name);
}

/*
 * Hands out the SPE event view model through GetModel.
 */
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Services
{
    public interface ISpeEventViewModelProvider
    {
        ISpeEventViewModel GetModel();
    }
}

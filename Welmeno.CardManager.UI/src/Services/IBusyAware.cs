/*
 * Settable busy state for an object: a flag, a title, and an optionally visible cancel backed by a
 * token source.
 */
using System.Threading;

namespace Welmeno.CardManager.Services
{
    public interface IBusyAware
    {
        // ReSharper disable UnusedMemberInSuper.Global
        bool IsBusy { get; set; }
        string BusyTitle { get; set; }
        bool IsBusyCancelButtonVisible { get; set; }
        CancellationTokenSource CancellationTokenSource { get; set; }
    }
}

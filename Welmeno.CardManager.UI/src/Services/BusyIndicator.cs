/*
 * Marks an IBusyAware target as busy for the life of a using scope and puts back its busy title,
 * cancel-button visibility and cancellation source on Dispose. The constructor saves those three
 * values and sets IsBusy only if the target was not already busy, so a nested indicator leaves the
 * outer one's busy state alone. While the scope is open, Message, IsCancellable and
 * CancellationTokenSource read and write the target directly.
 */
using System.Threading;

namespace Welmeno.CardManager.Services;

public sealed class BusyIndicator : IBusyIndicator
{
    private IBusyAware? busyAware;

    /// <summary>
    /// True when the target was already busy at construction; Dispose then leaves IsBusy set.
    /// </summary>
    private readonly bool canSkipBusy;

    private bool isDisposed;

    private string? originalMessage;

    private readonly bool originalIsCancelButtonVisible;

    private readonly CancellationTokenSource? originalCancellationTokenSource;

    public string Message
    {
        get => busyAware!.BusyTitle;
        set => busyAware!.BusyTitle = value;
    }

    public bool IsCancellable
    {
        get => busyAware!.IsBusyCancelButtonVisible;
        set
        {
            busyAware!.IsBusyCancelButtonVisible = value;
            // Turning cancellation on gives the target a fresh token source and turning it off
            // clears it, so read CancellationTokenSource again after changing this.
            busyAware!.CancellationTokenSource = value ? new CancellationTokenSource() : null;
        }
    }

    public CancellationTokenSource? CancellationTokenSource
    {
        get => busyAware!.CancellationTokenSource;
    }

    public BusyIndicator(IBusyAware busyAware)
    {
        Guard.ThrowIfNull(busyAware, nameof(busyAware));
        this.busyAware = busyAware;
        originalMessage = new string(busyAware.BusyTitle.AsSpan());
        originalIsCancelButtonVisible = busyAware.IsBusyCancelButtonVisible;
        originalCancellationTokenSource = busyAware.CancellationTokenSource;
        canSkipBusy = this.busyAware.IsBusy;
        if (!canSkipBusy)
        {
            this.busyAware.IsBusy = true;
        }

        isDisposed = false;
    }

    public void Dispose()
    {
        if (isDisposed)
            return;

        busyAware!.BusyTitle = originalMessage;

        if (!canSkipBusy) busyAware.IsBusy = false;

        busyAware!.BusyTitle = originalMessage;
        busyAware.IsBusyCancelButtonVisible = originalIsCancelButtonVisible;
        busyAware.CancellationTokenSource = originalCancellationTokenSource;

        originalMessage = null;
        busyAware = null;
        isDisposed = true;
    }
}

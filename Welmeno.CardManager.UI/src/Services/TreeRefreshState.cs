namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Result of the last tree refresh.
    /// </summary>
    public enum TreeRefreshState
    {
        Success,
        NotLoaded,
        UserCanceled,
        CardError,
        GeneralError,

        // The names the main window view model sets.
        Refreshing = NotLoaded,
        Completed = Success,
        CompletedWithErrors = CardError,
        Canceled = UserCanceled,
        CriticalError = GeneralError
    }
}

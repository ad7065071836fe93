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
        GeneralError
    }
}

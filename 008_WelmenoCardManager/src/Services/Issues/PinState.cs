namespace Welmeno.CardManager.Services.Issues
{
    /// <summary>
    /// PIN status (UPIN, CHV)
    /// </summary>
    internal enum PinState
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// Uninitialized
        /// </summary>
        Uninitialized,

        /// <summary>
        /// Blocked
        /// </summary>
        Blocked,

        /// <summary>
        /// Valid
        /// </summary>
        Valid,

        /// <summary>
        /// Temporary PIN (PUK)
        /// </summary>
        Temporary
    }
}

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
        Temporary,

        /// <summary>
        /// PIN object doesn't exist
        /// </summary>
        NonExist,

        /// <summary>
        /// No condition on the PIN object: the names the EOP tasks use for None
        /// </summary>
        Ignore = None,
        Undefined = None
    }
}

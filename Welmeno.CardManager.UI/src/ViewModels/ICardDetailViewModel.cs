namespace Welmeno.CardManager.ViewModels
{
    /// <summary>
    /// Detail view of a card, filled from its context view model.
    /// </summary>
    public interface ICardDetailViewModel : IRunnableViewModel
    {
        CardInfoViewModel Context { get; set; }

        // -- properties --

        string ViewTitle { get; set; }
        string CardName { get; set; }
        string CardAtr { get; set; }
        string CardModuleName { get; set; }
        string SerialNumber { get; set; }
        string FullSerialNumber { get; set; }
        /// <summary>
        /// Null when the value is not known.
        /// </summary>
        uint? FreeSpace { get; set; }
        /// <summary>
        /// Number of empty containers (key places) in case of RSA keys 
        /// </summary>
        uint? FreeKeyContainers { get; set; }
        /// <summary>
        /// Null when the value is not known; ContainersText and FreeSpaceText are the display text.
        /// </summary>
        uint? TotalKeyContainers { get; set; }
        string ContainersText { get; }
        string FreeSpaceText { get; }
    }
}

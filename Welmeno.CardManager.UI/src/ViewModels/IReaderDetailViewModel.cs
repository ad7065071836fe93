/*
 * Detail screen for a card reader: its name, communication type, vendor name, IFD type and
 * version, and channel id, held next to its ReaderInfoViewModel context.
 */
namespace Welmeno.CardManager.ViewModels;

public interface IReaderDetailViewModel : IRunnableViewModel
{
    ReaderInfoViewModel Context { get; set; }
    string Name { get; set; }
    string CommunicationType { get; set; }
    string VendorName { get; set; }
    string VendorIfdType { get; set; }
    string VendorIfdVersion { get; set; }
    string ChannelId { get; set; }
}

/*
 * Holds a status value paired with a message text for extra certificate information.
 */
namespace Welmeno.CardManager.ViewModels;

public class CertificateAdditionalInfo
{
    public CertificateInfoStatusType Status { get; set; }
    public string Message { get; set; } = null!;
}

using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Services;

public class AppTypeTools
{
    public static AppType GetAppType()
    {
        // For now the applications is only made for PIV so we can simply say its VerifyPIV for the mainforms.
        return AppType.VerifyPIV;
    }

    /// <summary>
    /// The mapping is fixed by GetAppType, so this currently always yields CardFamily.PIV; the CAC
    /// and Unknown arms apply only if that changes.
    /// </summary>
    public static CardFamily GetCardFamilyByAppType()
    {
        return GetAppType() switch
        {
            AppType.VerifyPIV => CardFamily.PIV,
            AppType.VerifyCAC => CardFamily.CAC,
            _ => CardFamily.Unknown
        };
    }
}

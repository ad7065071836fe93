/*
 * Two enums: AppType lists five application variants, and ApplicationBrand lists two brands, Eop
 * and ProId.
 */
namespace Welmeno.CardManager
{
    public enum AppType
    {
        Eop,
        ProId,
        VerifyPIV,
        VerifyCAC,
        CardManagerPlus
    }
}

namespace Welmeno.CardManager.Infrastructure
{
    public enum ApplicationBrand
    {
        Eop,
        ProId
    }
}

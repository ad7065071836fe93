/*
 * Turns an optional KeySpecs value into a usage label, short or long, with the text taken from the
 * localization service.
 */
using Castle.Core.Logging;
using Welmeno.CardManager.Card.Win32.KSP;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services
{
    [LoggingAspect]
    public class KeyTextService : IKeyTextService
    {
        private readonly ILocalizationService localizationService;

        public global::Castle.Core.Logging.ILogger Logger { get; set; }

        public KeyTextService(ILocalizationService localizationService)
        {
            Guard.ThrowIfNull(localizationService, nameof(localizationService));
            this.localizationService = localizationService;
            // Logger starts as NullLogger.Instance until a logger is assigned.
            this.Logger = NullLogger.Instance;
        }

        public string GetKeyUsageString(KeySpecs? keySpecs, bool longVersion = false)
        {
            // Null yields an empty string in both forms.
            if (!keySpecs.HasValue)
            {
                return string.Empty;
            }

            switch (keySpecs.Value)
            {
                // KeyExchange has no short label, so the short form is empty and only the long
                // form is looked up.
                case KeySpecs.KeyExchange:
                    if (!longVersion)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return localizationService.GetLocalizedText("KeyTextService_KeySpecLong_Exchange");
                    }
                // Signature has separate short and long resource keys.
                case KeySpecs.Signature:
                    if (!longVersion)
                    {
                        return localizationService.GetLocalizedText("KeyTextService_KeySpec_Signature");
                    }
                    else
                    {
                        return localizationService.GetLocalizedText("KeyTextService_KeySpecLong_Signature");
                    }
            }
            // Any other value returns its enum name as text, without localization.
            return keySpecs.ToString();
        }
    }
}

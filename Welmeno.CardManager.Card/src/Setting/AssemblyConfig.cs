using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Logging;

namespace Welmeno.CardManager.Card.Setting
{
    /// <summary>
    /// Process-wide settings of the card library. The fluent setters store into the static values
    /// the library reads, so a host configures the library once at start-up.
    /// </summary>
    public class AssemblyConfig
    {
        /// <summary>
        /// When true, cards are opened with SCARD_SHARE_EXCLUSIVE, otherwise shared.
        /// </summary>
        public static bool CardExclusiveConnection { get; private set; }

        /// <summary>
        /// Supported card families; <see cref="CardFamily.Unknown"/> means no filter.
        /// </summary>
        public static CardFamily CardFamily { get; private set; }

        public static PinLanguageId PinLanguageId { get; private set; }

        /// <summary>
        /// Hands the factory to <see cref="LogManager"/>; loggers created afterwards write to it.
        /// </summary>
        public AssemblyConfig UseLogging(ILogFactory logFactory)
        {
            LogManager.LogFactory = logFactory;
            return this;
        }

        public AssemblyConfig UseCardExclusiveConnection(bool exclusiveConnection)
        {
            CardExclusiveConnection = exclusiveConnection;
            return this;
        }

        public AssemblyConfig SetCardFamilyFiltr(CardFamily cardFamily)
        {
            CardFamily = cardFamily;
            return this;
        }

        public AssemblyConfig SetPinLanguageId(PinLanguageId pinLanguageId)
        {
            PinLanguageId = pinLanguageId;
            return this;
        }
    }
}

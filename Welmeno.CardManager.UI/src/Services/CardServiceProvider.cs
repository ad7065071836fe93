/*
 * Hands out card services for a given reader, building a new CardService on every call. The second
 * overload also passes an SPE event delegate through to it. The injected service locator is
 * checked for null and stored.
 */
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Infrastructure;

namespace Welmeno.CardManager.Services
{
    public class CardServiceProvider : ICardServiceProvider
    {
        private readonly IServiceLocator serviceLocator;
        public CardServiceProvider(IServiceLocator serviceLocator)
        {
            Guard.ThrowIfNull(serviceLocator, nameof(serviceLocator));
            this.serviceLocator = serviceLocator;
        }

        public ICardService GetCardService(ReaderInfo reader)
        {
            return new CardService(reader);
        }

        /// <summary>
        /// Same as the single-argument overload, except that speDelegate is handed to the
        /// CardService constructor along with the reader.
        /// </summary>
        public ICardService GetCardService(ReaderInfo reader, SpeEventDelegate speDelegate)
        {
            return new CardService(reader, speDelegate);
        }
    }
}

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Reads readers and cards into the view models of the navigation tree.
    /// </summary>
    public interface ICardReaderService
    {
        /// <summary>
        /// Lists the readers only; the card data is read later by ReadCardInfo.
        /// </summary>
        Task<IEnumerable<ReaderInfoViewModel>> GetReaderOnlyInfo(CancellationToken cancellationToken);
        /// <summary>
        /// Fills the given reader view model with the data of its card.
        /// </summary>
        Task ReadCardInfo(ReaderInfoViewModel reader, CancellationToken cancellationToken);

        /// <summary>
        /// Refreshes card property (ATR, freespace, SN,...) of the card view model
        /// </summary>
        void RefreshProperties(CardInfoViewModel card);

        /// <summary>
        /// Determines whether a card (of the specified reader) is present
        /// </summary>
        /// <param name="cardInfo">Card to check</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if a card is present. False if a card is not present.</returns>
        /// <exception cref="CardException">In case of any problem with card check</exception>
        Task<bool> GetIsCardPresentAsync(CardInfo cardInfo, CancellationToken cancellationToken);
    }
}

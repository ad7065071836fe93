using System.Threading;
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.Card
{
    /// <summary>
    /// Lists the PC/SC readers and reads what is known of a reader and its card.
    /// </summary>
    public interface IReaderService
    {
        string[] GetReaderNames(CancellationToken cancellationToken);

        ReaderInfo GetReaderInfo(string readerName, CancellationToken cancellationToken);
    }
}

/*
 * Declares the low-level card calls, each run inside a MinidriverTransaction that
 * CreateMinidriverTransaction returns and the caller passes to every other member.
 */
using Welmeno.CardManager.Card.Win32.MD;

namespace Welmeno.CardManager.Card
{
    /// <summary>
    /// Low-level card operations over a minidriver transaction.
    /// </summary>
    public interface ICardLowLevelService
    {
        MinidriverTransaction CreateMinidriverTransaction(bool keepAlive = false);
        string GetCardSerialNumber(MinidriverTransaction transaction);
        /// <summary>
        /// This overload also gives back a second serial string through fullSerialNumber besides
        /// the returned one.
        /// </summary>
        string GetCardSerialNumber(MinidriverTransaction transaction, out string fullSerialNumber);
        string GetCardSerialNumber24(MinidriverTransaction transaction);
        CardOperations GetCardOperations(MinidriverTransaction transaction);
        void RecycleNoAuth(MinidriverTransaction transaction);
        void RecycleAdminResponse(MinidriverTransaction transaction, PIN_ID pinId, byte[] response);
        byte[] ChallengeRequest(MinidriverTransaction transaction, PIN_ID pinId);
    }
}

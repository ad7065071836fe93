/*
 * Holds shared constant defaults; the only one is a retry count of zero.
 */
namespace Welmeno.CardManager
{
    public static class Defaults
    {
        public const int RetryCount = 0;
    }
}

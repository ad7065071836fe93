namespace Welmeno.CardManager.Card.Win32.MD
{
    public static class PinIdExtensions
    {
        /// <summary>
        /// System applet role is a resource intensive cache suitable only for
        /// limited number of applications. Use this extension to identify if
        /// the PIN id is a system applet role or not.
        /// </summary>
        public static bool IsSystemAppletRole(this PIN_ID pinId)
        {
            // PIN ids from 100001 up count as system applet roles.
            return (uint)pinId >= 100001u;
        }
    }
}

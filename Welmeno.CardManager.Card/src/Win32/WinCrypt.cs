namespace Welmeno.CardManager.Card.Win32
{
    /// <summary>
    /// Home of wincrypt.h constants; Minidriver imports it with "using static". The minidriver
    /// declares the codes it needs itself, so nothing is taken from here yet.
    /// </summary>
    public static class WinCrypt
    {
    }
}

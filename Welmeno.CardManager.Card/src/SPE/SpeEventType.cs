/*
 * Names the stages of a PIN entry on the reader's keypad.
 */
namespace Welmeno.CardManager.Card.SPE
{
    public enum SpeEventType
    {
        Start,
        Restart,
        KeyPress,
        Finish
    }
}

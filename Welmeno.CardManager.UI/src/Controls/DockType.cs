namespace Welmeno.CardManager.Controls
{
    /// <summary>
    /// The edge of a <see cref="DockPanel"/> a child takes, or Fill for the middle that remains.
    /// </summary>
    public enum DockType
    {
        Left,
        Top,
        Right,
        Bottom,
        Fill
    }
}

namespace Welmeno.CardManager.Models
{
    /// <summary>
    /// One piece of a parsed resource text; a plain piece unless a subclass says otherwise.
    /// </summary>
    public class ResourceTextItem
    {
        public ResourceTextItemType TextItemType { get; set; }

        public string Text { get; set; }
    }
}

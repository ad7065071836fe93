namespace Welmeno.CardManager.Models
{
    /// <summary>
    /// A piece shown in bold.
    /// </summary>
    public class BoldResourceTextItem : ResourceTextItem
    {
        public BoldResourceTextItem()
        {
            TextItemType = ResourceTextItemType.Bold;
        }
    }
}

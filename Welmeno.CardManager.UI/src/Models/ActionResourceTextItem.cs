namespace Welmeno.CardManager.Models
{
    /// <summary>
    /// A piece shown as a link that runs the named command with the parameter (null when the tag
    /// has none).
    /// </summary>
    public class ActionResourceTextItem : ResourceTextItem
    {
        public ActionResourceTextItem()
        {
            TextItemType = ResourceTextItemType.Action;
        }

        public string CommandName { get; set; }

        public string CommandParameter { get; set; }
    }
}

/*
 * Four kinds a resource text item can take: text, action, bold, line break.
 */
namespace Welmeno.CardManager.Models
{
    public enum ResourceTextItemType
    {
        Text,
        Action,
        Bold,
        LineBreak
    }
}

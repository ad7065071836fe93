/*
 * Declares an empty internal class with only a parameterless constructor.
 */
namespace Welmeno.CardManager.Skins
{
    class PlaceholderClass
    {
        public PlaceholderClass()
        {

        }
    }
}

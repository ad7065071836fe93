/*
 * Defines a ComponentResourceKey that is identified by this class plus the field's own name as its
 * ID.
 */
using System.Windows;

namespace Welmeno.CardManager.Resources
{
    public static class ResourceKeys
    {
        public static readonly ComponentResourceKey ControlNormalBorderKey = new(typeof(ResourceKeys), nameof(ControlNormalBorderKey));
    }
}

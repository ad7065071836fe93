/*
 * Walks the visual tree below an element depth first, yielding each child before its own
 * descendants.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Welmeno.CardManager.Extensions
{
    public static class DependencyObjectExtensions
    {
        public static T GetVisualDescendant<T>(this DependencyObject visual) where T : DependencyObject
        {
            // Returns the first match in that order, or null when there is none; the walk stops at
            // the match.
            return (T)visual.GetVisualDescendants().FirstOrDefault(d => d is T);
        }

        public static IEnumerable<DependencyObject> GetVisualDescendants(this DependencyObject visual)
        {
            // Lazy: nothing is read until the sequence is enumerated, and a null root yields an
            // empty sequence.
            if (visual == null) yield break;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                var child = VisualTreeHelper.GetChild(visual, i);
                yield return child;
                foreach (var descendants in child.GetVisualDescendants())
                {
                    yield return descendants;
                }
            }
        }
    }
}

/*
 * Lays out child elements by docking each one against the left, top, right or bottom edge of the
 * space that earlier children have not taken, with at most one child filling whatever is left. The
 * attached DockType property tells each child's edge. It defaults to Left and is validated against
 * its five values, and changing it on a child asks the parent panel to measure again.
 * MeasureOverride sizes the panel from the docked children in collection order. ArrangeOverride
 * then places them in the same order and arranges the Fill child last.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welmeno.CardManager.Controls
{
    public class DockPanel : Panel
    {
        /// <summary>
        /// No metadata flags mark this property as affecting measure; OnDockChanged does that work
        /// by invalidating the parent panel.
        /// </summary>
        public static readonly DependencyProperty DockTypeProperty =
            DependencyProperty.RegisterAttached("DockType", typeof(DockType), typeof(DockPanel),
                                                new FrameworkPropertyMetadata(DockType.Left, OnDockChanged),
                                                IsValidDock);

        static DockPanel()
        {
        }

        [AttachedPropertyBrowsableForChildren]
        public static void SetDockType(UIElement element, DockType dock)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.SetValue(DockTypeProperty, dock);
        }

        [AttachedPropertyBrowsableForChildren]
        public static DockType GetDockType(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return (DockType)element.GetValue(DockTypeProperty);
        }

        /// <summary>
        /// Validate callback for the property: casting any integer to DockType succeeds, so this
        /// switch is what rejects a value such as (DockType)99 and makes the set throw.
        /// </summary>
        internal static bool IsValidDock(object o)
        {
            var dock = (DockType)o;
            switch (dock)
            {
                case DockType.Left:
                case DockType.Top:
                case DockType.Right:
                case DockType.Bottom:
                case DockType.Fill:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Places children in collection order, each into the rectangle still free after the ones
        /// before it, so markup order decides which child takes an edge first. Left and Top
        /// children take their desired width or height and move the near edge of the free region
        /// inward. Right and Bottom children do the same from the far edge.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var children = InternalChildren;
            // Found before the loop so the loop can skip it and it can receive only the space left
            // after every docked child; two Fill children make this throw.
            var filledElement = FindFilledElement(children);
            var totalChildren = children.Count;
            var left = 0.0;
            var top = 0.0;
            var right = 0.0;
            var bottom = 0.0;
            for (var i = 0; i < totalChildren; i++)
            {
                var element = children[i];
                if (element == null || element.Equals(filledElement))
                {
                    continue;
                }

                var desiredSize = element.DesiredSize;
                // Starts from the whole free region; Math.Max clamps to zero once docked children
                // exceed the panel, so later children get an empty rectangle rather than a
                // negative size.
                var finalRect = new Rect(left, top, Math.Max(0.0, arrangeSize.Width - (left + right)), Math.Max(0.0, arrangeSize.Height - (top + bottom)));
                // Example in a 300x200 panel: a Left child 50 wide gets (0,0,50,200) and left
                // becomes 50; a following Right child 40 wide gets X = 300 - 40 = 260, width 40
                // and height 200.
                switch (GetDockType(element))
                {
                    case DockType.Left:
                        left += desiredSize.Width;
                        finalRect.Width = desiredSize.Width;
                        break;

                    case DockType.Right:
                        right += desiredSize.Width;
                        finalRect.X = Math.Max(0.0, arrangeSize.Width - right);
                        finalRect.Width = desiredSize.Width;
                        break;

                    case DockType.Top:
                        top += desiredSize.Height;
                        finalRect.Height = desiredSize.Height;
                        break;

                    case DockType.Bottom:
                        bottom += desiredSize.Height;
                        finalRect.Y = Math.Max(0.0, arrangeSize.Height - bottom);
                        finalRect.Height = desiredSize.Height;
                        break;
                }
                element.Arrange(finalRect);
            }

            if (filledElement != null)
            {
                var element = filledElement;
                // With the two children in the example above, the Fill child receives
                // (50,0,210,200).
                var finalRect = new Rect(left, top, Math.Max(0.0, arrangeSize.Width - (left + right)), Math.Max(0.0, arrangeSize.Height - (top + bottom)));
                element.Arrange(finalRect);
            }
            // Returns the offered size unchanged, so the panel claims all the space its parent
            // gives it.
            return arrangeSize;
        }

        /// <summary>
        /// Measures children in collection order, each against the space earlier children left.
        /// Docked widths and heights accumulate along their own axis, while the other axis keeps
        /// the largest extent seen, offset by what was already stacked across it.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var children = InternalChildren;
            var usedWidth = 0.0;
            var usedHeight = 0.0;
            var accumulatedWidth = 0.0;
            var accumulatedHeight = 0.0;
            for (int i = 0, totalChildren = children.Count; i < totalChildren; i++)
            {
                var element = children[i];
                if (element == null)
                {
                    continue;
                }

                // A Fill child is measured here too but matches no case below, so it adds nothing
                // to the panel's desired size.
                var myConstraint = new Size(Math.Max(0.0, constraint.Width - accumulatedWidth), Math.Max(0.0, constraint.Height - accumulatedHeight));
                element.Measure(myConstraint);
                var desiredSize = element.DesiredSize;
                // Example with constraint 200x100: a Left child wanting 50x80 sets usedHeight to
                // 80 and accumulatedWidth to 50; a following Top child, measured against 150x100
                // and wanting 120x30, sets usedWidth to 50 + 120 = 170 and accumulatedHeight to
                // 30.
                switch (GetDockType(element))
                {
                    case DockType.Left:
                    case DockType.Right:
                        usedHeight = Math.Max(usedHeight, accumulatedHeight + desiredSize.Height);
                        accumulatedWidth += desiredSize.Width;
                        break;

                    case DockType.Top:
                    case DockType.Bottom:
                        usedWidth = Math.Max(usedWidth, accumulatedWidth + desiredSize.Width);
                        accumulatedHeight += desiredSize.Height;
                        break;
                }
            }
            // These maxima cover children stacked on one axis only; the example above ends at
            // 170x80.
            usedWidth = Math.Max(usedWidth, accumulatedWidth);
            usedHeight = Math.Max(usedHeight, accumulatedHeight);
            return new Size(usedWidth, usedHeight);
        }

        private UIElement FindFilledElement(UIElementCollection children)
        {
            // OfType drops null entries; when no child is marked Fill, FirstOrDefault yields null.
            var candidates = children.OfType<UIElement>().Where(e => GetDockType(e) == DockType.Fill).ToList();
            if (candidates.Count > 1)
            {
                throw new InvalidOperationException("Invalid markup - DockPanel contains multiple children with DockType.Fill specified");
            }

            return candidates.FirstOrDefault();
        }

        private static void OnDockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a DockPanel that is the visual parent is invalidated; an element without such a
            // parent triggers nothing.
            var element = d as UIElement;
            if (element != null)
            {
                var parent = VisualTreeHelper.GetParent(element) as DockPanel;
                parent?.InvalidateMeasure();
            }
        }
    }
}

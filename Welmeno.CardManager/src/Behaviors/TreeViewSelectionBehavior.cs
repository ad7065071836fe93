using System.Windows;
using System.Windows.Controls;

namespace Welmeno.CardManager.Behaviors
{
    /// <summary>
    /// Binds the selected item of a TreeView to a view-model property in both directions: the
    /// user's selection is written to the binding, and an item set by the view model is selected in
    /// the tree, expanding the branches above it so that its container exists.
    /// </summary>
    public static class TreeViewSelectionBehavior
    {
        /// <summary>
        /// Tells whether <paramref name="child"/> is a direct child of <paramref name="parent"/>.
        /// </summary>
        public delegate bool IsChildOfPredicate(object child, object parent);

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.RegisterAttached(
            "SelectedItem", typeof(object), typeof(TreeViewSelectionBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static readonly DependencyProperty IsChildOfProperty = DependencyProperty.RegisterAttached(
            "IsChildOf", typeof(IsChildOfPredicate), typeof(TreeViewSelectionBehavior), new PropertyMetadata(null, OnIsChildOfChanged));

        public static object GetSelectedItem(DependencyObject obj) => obj.GetValue(SelectedItemProperty);

        public static void SetSelectedItem(DependencyObject obj, object value) => obj.SetValue(SelectedItemProperty, value);

        public static IsChildOfPredicate GetIsChildOf(DependencyObject obj) => (IsChildOfPredicate)obj.GetValue(IsChildOfProperty);

        public static void SetIsChildOf(DependencyObject obj, IsChildOfPredicate value) => obj.SetValue(IsChildOfProperty, value);

        private static void OnIsChildOfChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => Attach(d as TreeView);

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TreeView treeView)
            {
                return;
            }

            Attach(treeView);
            if (e.NewValue != null && !ReferenceEquals(treeView.SelectedItem, e.NewValue))
            {
                Select(treeView, e.NewValue, GetIsChildOf(treeView));
            }
        }

        private static void Attach(TreeView? treeView)
        {
            if (treeView == null)
            {
                return;
            }

            treeView.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
            treeView.SelectedItemChanged += OnTreeViewSelectedItemChanged;
        }

        private static void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) =>
            SetSelectedItem((DependencyObject)sender, e.NewValue);

        /// <summary>
        /// Searches the branches depth first; the branch whose item the predicate names as the
        /// target's parent is searched before the others.
        /// </summary>
        private static bool Select(ItemsControl parent, object target, IsChildOfPredicate? isChildOf)
        {
            var items = parent.Items.Cast<object>()
                .OrderByDescending(item => isChildOf != null && isChildOf(target, item))
                .ToList();

            foreach (object item in items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is not TreeViewItem container)
                {
                    continue;
                }

                if (ReferenceEquals(item, target))
                {
                    container.IsSelected = true;
                    container.BringIntoView();
                    return true;
                }

                bool wasExpanded = container.IsExpanded;
                container.IsExpanded = true;
                container.UpdateLayout();
                if (Select(container, target, isChildOf))
                {
                    return true;
                }

                container.IsExpanded = wasExpanded;
            }

            return false;
        }
    }
}

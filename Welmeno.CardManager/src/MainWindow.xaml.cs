/*
 * Code-behind for the main window: the injected view model becomes the data context of the window
 * and of LayoutRoot, and content views are shown through it. Closing is cancelled whenever the
 * view model's ApplicationManager declines QueryCloseApp. The remaining handlers adjust
 * interaction: a right click selects the tree item under the pointer, and context menus are hidden
 * when they have no visible items.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Castle.Core.Logging;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.ViewModels;
using Welmeno.CardManager.Views;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Welmeno.CardManager
{
    public partial class MainWindow : IMainWindow
    {
        public ILogger? Logger { get; set; }

        private readonly IMainWindowViewModel _viewModel;
        private readonly IFeatureService _featureService;

        public MainWindow(IMainWindowViewModel viewModel, IFeatureService featureService)
        {
            InitializeComponent();

            DataContext = viewModel;
            LayoutRoot.DataContext = viewModel;

            _viewModel = viewModel;
            _featureService = featureService;
            Logger = NullLogger.Instance;
        }

        public void ShowContentView(UserControl view)
        {
            Guard.ThrowIfNull(view, nameof(view));

            _viewModel.ShowContent(view);
        }

        public IMainWindowViewModel ViewModel => _viewModel;

        /// <summary>
        /// Explicit implementation that forwards to WPF's IsEnabled, so disabling through
        /// IMainWindow disables the window itself.
        /// </summary>
        bool IMainWindow.IsEnabled { get => base.IsEnabled; set => base.IsEnabled = value; }

        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // QueryCloseApp may show dialogs, and a false answer keeps the window open. It caches
            // a positive answer, so a later close after confirmation is not asked again.
            e.Cancel = !_viewModel.ApplicationManager.QueryCloseApp();
        }

        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is usually an element inside the item's template, so the visual tree
            // is walked upward to the enclosing TreeViewItem. The result is null when the click
            // was outside any item.
            TreeViewItem? nodeClicked = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as System.Windows.DependencyObject);
            if (nodeClicked is not null)
            {
                nodeClicked.IsSelected = true; // klik pravým tlačítkem myši vybere položku v TreeView
                // The event is marked handled only when an item was found; other right clicks pass
                // on unchanged.
                e.Handled = true;
            }
        }

        /// <summary>
        /// The nearest element of type T at or above source in the visual tree, or null.
        /// </summary>
        private static T? VisualUpwardSearch<T>(DependencyObject? source) where T : DependencyObject
        {
            // Stops at the first T found, or when GetParent returns null at the top of the tree.
            while (source is not null and not T)
            {
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);
            }

            return source as T;
        }

        /// <summary>
        /// This event is raised when the Window has been closed.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            Logger.Info("Ukončení aplikace");
        }

        private void OnContextMenuOpening(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                // Whenever this handler runs, the sender's context menu, if it has one, is closed
                // and hidden.
                ContextMenu? cm = fe.ContextMenu;
                if (cm is not null)
                {
                    cm.IsOpen = false;
                    cm.Visibility = Visibility.Hidden;
                }
            }
        }

        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;
            if (cm is not null)
            {
                // Skryj, pokud neexistují platné položky
                if (cm.Items.OfType<MenuItem>().ToList().All(i => i.Visibility != Visibility.Visible))
                {
                    cm.IsOpen = false;
                    cm.Visibility = Visibility.Hidden;
                    e.Handled = true;
                }
                else
                {
                    cm.Visibility = Visibility.Visible;
                    cm.IsOpen = true;
                    e.Handled = false;
                }
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
        }
    }
}

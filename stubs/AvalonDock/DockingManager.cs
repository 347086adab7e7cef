// Stand-in for the AvalonDock library, which no served package provides. It holds only the types
// and members the program uses: the docking manager is a tab control over the document pane's
// documents, each tab headed by its Title with a close button.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using AvalonDock.Layout;

namespace AvalonDock
{
    /// <summary>
    /// 文档区
    /// </summary>
    [ContentProperty("Layout")]
    public class DockingManager : TabControl
    {
        private LayoutRoot layout;
        private LayoutDocumentPane pane;

        public DockingManager()
        {
            var header = new FrameworkElementFactory(typeof(StackPanel));
            header.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetBinding(TextBlock.TextProperty, new Binding("Title"));
            header.AppendChild(title);
            var close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(ContentControl.ContentProperty, "×");
            close.SetValue(MarginProperty, new Thickness(6, 0, 0, 0));
            close.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                ((LayoutContent)((FrameworkElement)s).DataContext).Close();
            }));
            header.AppendChild(close);
            ItemTemplate = new DataTemplate { VisualTree = header };

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new Binding("Content"));
            ContentTemplate = new DataTemplate { VisualTree = content };

            SelectionChanged += (s, e) =>
            {
                if (pane != null && e.OriginalSource == this)
                    pane.SelectedContentIndex = SelectedIndex;
            };
        }

        /// <summary>
        /// AvalonDock lays out the whole layout tree, with panes that can be split, floated and
        /// docked. Here only the first document pane found directly in the root panel is shown, as
        /// tabs, and every other child is ignored.
        /// </summary>
        public LayoutRoot Layout
        {
            get { return layout; }
            set
            {
                layout = value;
                pane = null;
                foreach (var child in layout.RootPanel.Children)
                {
                    if (child is LayoutDocumentPane documentPane)
                    {
                        pane = documentPane;
                        break;
                    }
                }
                ItemsSource = pane?.Children;
                if (pane != null)
                    pane.SelectedContentIndexChanged += (s, e) => SelectedIndex = pane.SelectedContentIndex;
            }
        }
    }
}

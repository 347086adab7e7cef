// Stand-in for the Fluent.Ribbon library, which no served package provides. It holds only the
// types and members the program uses, as plain WPF controls: the ribbon is a tab control of tabs
// of button groups with a tool bar beside it.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]

namespace Fluent
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public class RibbonWindow : Window
    {
    }

    /// <summary>
    /// 功能区：工具栏加选项卡，双击选项卡标题折叠或展开
    /// </summary>
    [ContentProperty("Tabs")]
    public class Ribbon : ContentControl
    {
        public static readonly DependencyProperty IsMinimizedProperty = DependencyProperty.Register(
            "IsMinimized", typeof(bool), typeof(Ribbon), new PropertyMetadata(false, OnIsMinimizedChanged));

        private readonly TabControl tabControl = new TabControl();

        public Ribbon()
        {
            var toolBar = new ItemsControl { ItemsSource = ToolBarItems, HorizontalAlignment = HorizontalAlignment.Right };
            tabControl.ItemsSource = Tabs;
            tabControl.MouseDoubleClick += (s, e) =>
            {
                if (e.OriginalSource is FrameworkElement element && element.TemplatedParent is TabItem)
                    IsMinimized = !IsMinimized;
            };
            var panel = new DockPanel();
            DockPanel.SetDock(toolBar, Dock.Top);
            panel.Children.Add(toolBar);
            panel.Children.Add(tabControl);
            Content = panel;
        }

        public ObservableCollection<RibbonTabItem> Tabs { get; } = new ObservableCollection<RibbonTabItem>();

        /// <summary>
        /// ContextualGroups is only kept here and never drawn. Fluent.Ribbon shows contextual group
        /// headers over their tabs.
        /// </summary>
        public ObservableCollection<RibbonContextualTabGroup> ContextualGroups { get; } = new ObservableCollection<RibbonContextualTabGroup>();

        public ObservableCollection<UIElement> ToolBarItems { get; } = new ObservableCollection<UIElement>();

        public int SelectedTabIndex
        {
            get { return tabControl.SelectedIndex; }
            set { tabControl.SelectedIndex = value; }
        }

        public bool IsMinimized
        {
            get { return (bool)GetValue(IsMinimizedProperty); }
            set { SetValue(IsMinimizedProperty, value); }
        }

        public event DependencyPropertyChangedEventHandler IsMinimizedChanged;

        private static void OnIsMinimizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ribbon = (Ribbon)d;
            foreach (var tab in ribbon.Tabs)
            {
                // Minimizing here only collapses each tab's groups. In Fluent.Ribbon, a minimized
                // ribbon still opens a tab's groups in a popup when the tab is clicked.
                tab.GroupsHost.Visibility = ribbon.IsMinimized ? Visibility.Collapsed : Visibility.Visible;
            }
            ribbon.IsMinimizedChanged?.Invoke(ribbon, e);
        }
    }

    /// <summary>
    /// 上下文选项卡组
    /// </summary>
    public class RibbonContextualTabGroup : FrameworkElement
    {
        public object Header { get; set; }
    }

    /// <summary>
    /// 选项卡：一行按钮组
    /// </summary>
    [ContentProperty("Groups")]
    public class RibbonTabItem : TabItem
    {
        public static readonly DependencyProperty GroupProperty = DependencyProperty.Register(
            "Group", typeof(RibbonContextualTabGroup), typeof(RibbonTabItem));

        public RibbonTabItem()
        {
            GroupsHost = new ItemsControl { ItemsSource = Groups };
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            GroupsHost.ItemsPanel = new ItemsPanelTemplate(panel);
            Content = GroupsHost;
        }

        public ObservableCollection<RibbonGroupBox> Groups { get; } = new ObservableCollection<RibbonGroupBox>();

        internal ItemsControl GroupsHost { get; }

        public RibbonContextualTabGroup Group
        {
            get { return (RibbonContextualTabGroup)GetValue(GroupProperty); }
            set { SetValue(GroupProperty, value); }
        }
    }

    /// <summary>
    /// 按钮组：标题下一行按钮
    /// </summary>
    [ContentProperty("Items")]
    public class RibbonGroupBox : GroupBox
    {
        private readonly StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonGroupBox()
        {
            Content = panel;
        }

        public UIElementCollection Items
        {
            get { return panel.Children; }
        }
    }

    /// <summary>
    /// 功能区按钮，Header 即按钮文字
    /// </summary>
    public class Button : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(object), typeof(Button), new PropertyMetadata(null, (d, e) => ((Button)d).Content = e.NewValue));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// SizeDefinition is ignored here, while Fluent.Ribbon uses it to choose the large, middle
        /// or small form of the button.
        /// </summary>
        public string SizeDefinition { get; set; }
    }

    /// <summary>
    /// 下拉按钮：单击在按钮下方展开其菜单项
    /// </summary>
    [ContentProperty("Items")]
    public class DropDownButton : Button
    {
        private readonly ContextMenu menu = new ContextMenu { Placement = PlacementMode.Bottom };

        public DropDownButton()
        {
            menu.PlacementTarget = this;
        }

        public ItemCollection Items
        {
            get { return menu.Items; }
        }

        protected override void OnClick()
        {
            base.OnClick();
            menu.IsOpen = true;
        }
    }

    /// <summary>
    /// 菜单项
    /// </summary>
    public class MenuItem : System.Windows.Controls.MenuItem
    {
    }
}

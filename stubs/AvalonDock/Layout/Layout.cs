// Stand-in for the AvalonDock layout model (see DockingManager.cs): a root, a panel and the
// document pane with its documents.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Markup;

namespace AvalonDock.Layout
{
    /// <summary>
    /// 布局根
    /// </summary>
    [ContentProperty("RootPanel")]
    public class LayoutRoot
    {
        public LayoutPanel RootPanel { get; set; }
    }

    /// <summary>
    /// 布局面板
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutPanel
    {
        /// <summary>
        /// Orientation is only stored here. In AvalonDock, a layout panel arranges its children
        /// side by side or stacked according to it.
        /// </summary>
        public Orientation Orientation { get; set; }

        public ObservableCollection<object> Children { get; } = new ObservableCollection<object>();
    }

    /// <summary>
    /// 文档面板
    /// </summary>
    public class LayoutDocumentPane
    {
        private int selectedContentIndex = -1;

        public LayoutDocumentPane()
        {
            Children.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (LayoutContent item in e.NewItems)
                        item.Parent = this;
                // A document leaving left of the selected one moves the selection down with it.
                if (e.OldItems != null && e.OldStartingIndex < selectedContentIndex)
                    selectedContentIndex--;
            };
        }

        public ObservableCollection<LayoutContent> Children { get; } = new ObservableCollection<LayoutContent>();

        /// <summary>
        /// 当前文档，选中的文档为活动文档
        /// </summary>
        public int SelectedContentIndex
        {
            get { return selectedContentIndex; }
            set
            {
                if (selectedContentIndex == value)
                    return;
                selectedContentIndex = value;
                for (int i = 0; i < Children.Count; i++)
                    Children[i].IsActive = i == value;
                SelectedContentIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal event EventHandler SelectedContentIndexChanged;

        public int IndexOf(LayoutContent content)
        {
            return Children.IndexOf(content);
        }
    }

    /// <summary>
    /// 文档内容
    /// </summary>
    public abstract class LayoutContent
    {
        private bool isActive;

        /// <summary>
        /// ContentId is only stored here. AvalonDock uses it to match content when a saved layout
        /// is loaded again.
        /// </summary>
        public string ContentId { get; set; }

        public string Title { get; set; }

        public object Content { get; set; }

        internal LayoutDocumentPane Parent { get; set; }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive == value)
                    return;
                isActive = value;
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsActiveChanged;

        public event EventHandler<CancelEventArgs> Closing;

        public event EventHandler Closed;

        /// <summary>
        /// 关闭：Closing 可取消，然后移出面板并触发 Closed
        /// </summary>
        public void Close()
        {
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel)
                return;
            IsActive = false;
            Parent?.Children.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// 文档
    /// </summary>
    public class LayoutDocument : LayoutContent
    {
    }
}

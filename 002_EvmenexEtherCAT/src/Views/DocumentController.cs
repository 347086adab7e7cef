/*
 * Manages the tabs of one AvalonDock document pane. Documents reach the pane two ways: Open builds
 * a new LayoutDocument from a view factory registered by id and ties its closing and closed events
 * to a view-model controller, while GoTo reuses a LayoutDocument registered together with a lazily
 * built visual. A CollectionChanged handler on the pane keeps a list of the ContentIds currently
 * shown, which IsOpen reads; Activate, Close and GetDocument search the pane's children directly.
 */
using AvalonDock.Layout;
using Evmenex.EtherCAT.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// 文档管理
    /// </summary>
    public class DocumentController : Controller.IViewController
    {
        private LayoutDocumentPane documentPane;
        /// <summary>
        /// Documents registered through Register(document, view), keyed by ContentId; entries stay
        /// here after the tab is closed so GoTo can show them again.
        /// </summary>
        private Dictionary<string, LayoutDocument> documents;
        /// <summary>
        /// Visuals for those documents, built on the first GoTo; Enable only touches ones already
        /// built.
        /// </summary>
        private Dictionary<string, Lazy<Visual>> visuals;
        private Dictionary<string, Func<ModelBase, ContentControl>> _viewMap;
        /// <summary>
        /// ContentIds of documents currently in the pane, maintained by OnDocChanged.
        /// </summary>
        private List<string> _docs;
        /// <summary>
        /// 初始化
        /// </summary>
        public DocumentController(LayoutDocumentPane documentPane)
        {
            if (documentPane == null)
                throw new ArgumentNullException("documentPane");

            this.documentPane = documentPane;
            documents = new Dictionary<string, LayoutDocument>();
            visuals = new Dictionary<string, Lazy<Visual>>();
            _viewMap = new Dictionary<string, Func<ModelBase, ContentControl>>();
            _docs = new List<string>();

            documentPane.Children.CollectionChanged += OnDocChanged;
        }

        private void OnDocChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (LayoutContent newItem in e.NewItems)
                    {
                        // Skips ids already listed, so each ContentId appears at most once.
                        if (_docs.IndexOf(newItem.ContentId) == -1)
                        {
                            _docs.Add(newItem.ContentId);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (LayoutContent oldItem in e.OldItems)
                    {
                        _docs.Remove(oldItem.ContentId);
                    }
                    break;
                // Replace, Move and Reset leave the id list unchanged.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                default:
                    break;
            }
        }

        /// <summary>
        /// 注册窗口
        /// </summary>
        /// <param name="id">窗口ID</param>
        /// <param name="callBack">窗口模型</param>
        public void Register(string id, Func<ModelBase, ContentControl> callBack)
        {
            // Overwrites any earlier factory registered for the same id.
            _viewMap[id] = callBack;
        }

        public void Register(LayoutDocument document, Lazy<Visual> view)
        {
            // A second registration with a known ContentId is ignored, keeping the first document
            // and visual.
            if (documents.ContainsKey(document.ContentId))
                return;

            documents.Add(document.ContentId, document);
            visuals.Add(document.ContentId, view);
        }


        /// <summary>
        /// 切换到文档
        /// </summary>
        public void GoTo(string id)
        {
            if (documents.ContainsKey(id))
            {
                var document = documents[id];
                // Already in the pane: just select its tab. Otherwise the lazy visual is created,
                // or reused after an earlier close, and the document is added and selected;
                // unknown ids do nothing.
                if (documentPane.Children.Contains(document))
                {
                    documentPane.SelectedContentIndex = documentPane.IndexOf(document);
                    return;
                }
                document.Content = visuals[id].Value;
                documentPane.Children.Add(document);
                documentPane.SelectedContentIndex = documentPane.IndexOf(document);
            }
        }
        /// <summary>
        /// 禁用所有窗口
        /// </summary>
        public void Enable(bool value, string exclude = "0")
        {
            // Visuals not yet created are skipped, so a view built later by GoTo keeps its own
            // enabled state; exclude names one key left untouched, by default "0".
            foreach (var item in visuals)
            {
                if (item.Key == exclude)
                    continue;
                if (item.Value.IsValueCreated)
                {
                    if (item.Value.Value is System.Windows.UIElement element)
                    {
                        element.IsEnabled = value;
                    }
                }
            }
        }

        /// <summary>
        /// 文档是否存在
        /// </summary>
        public bool IsOpen(string id)
        {
            return _docs.IndexOf(id) >= 0;
        }
        /// <summary>
        /// 激活文档
        /// </summary>
        /// <param name="id">文档ID</param>
        public void Activate(string id)
        {
            // Searches the pane's children rather than the id list, so a missing id simply
            // returns.
            var document = documentPane.Children.FirstOrDefault(s => s.ContentId == id);
            if (document == null)
                return;
            var index = documentPane.IndexOf(document);
            if (index < 0)
                return;
            documentPane.SelectedContentIndex = index;
        }
        /// <summary>
        /// 打开文档
        /// </summary>
        /// <param name="id">文档ID</param>
        /// <param name="title">文档标题</param>
        /// <param name="controller">模型控制器</param>
        public void Open(string id, string title, Controller.IViewModelController controller)
        {
            // When the id is already open the existing tab is selected and the passed controller
            // is left unused.
            if (IsOpen(id))
            {
                Activate(id);
                return;
            }
            LayoutDocument document = new LayoutDocument();
            document.ContentId = id;
            document.Title = title;
            // Closing is cancelled whenever controller.CanClose returns false; the controller is
            // disposed only once the tab has actually closed.
            document.Closing += (s, e) => { e.Cancel = !controller.CanClose(); };
            document.Closed += (s, e) => { controller.Dispose(); };
            // Throws if no factory was registered for this id.
            document.Content = _viewMap[id].Invoke(controller.ViewModel);
            documentPane.Children.Add(document);

            documentPane.SelectedContentIndex = documentPane.IndexOf(document);
        }

        /// <summary>
        /// 打开文档；文档没有模态形式，与 Open 相同
        /// </summary>
        public void OpenModal(string id, string title, Controller.IViewModelController controller)
        {
            Open(id, title, controller);
        }

        /// <summary>
        /// 关闭文档
        /// </summary>
        /// <param name="id">文档ID</param>
        public void Close(string id)
        {
            GetDocument(id)?.Close();
        }

        /// <summary>
        /// 获取文档
        /// </summary>
        public LayoutDocument GetDocument(string id)
        {
            // Returns null when no child has this ContentId, which makes Close do nothing for
            // unknown ids.
            return documentPane.Children.Cast<LayoutDocument>().FirstOrDefault(s => s.ContentId == id);
        }
    }
}

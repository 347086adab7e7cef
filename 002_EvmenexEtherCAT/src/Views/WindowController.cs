/*
 * Opens WPF windows by id: Register stores a factory that builds a window from a view model, Open
 * or OpenModal builds it, records it in a map of open windows and shows it owned by the main
 * window, and the Closed handler removes it from the map using the id stored in the window's Tag.
 * While an id is in the map, further opens only activate the existing window.
 */
using Evmenex.EtherCAT.Controller;
using Evmenex.EtherCAT.Models;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// 窗口管理
    /// </summary>
    public class WindowController : Controller.IViewController
    {
        private Dictionary<string, Func<ModelBase, Window>> _viewMap;
        /// <summary>
        /// Windows currently open, keyed by id; IsOpen, Activate and Close read it.
        /// </summary>
        private Dictionary<string, Window> _windowMap;
        /// <summary>
        /// 初始化
        /// </summary>
        public WindowController()
        {
            _viewMap = new Dictionary<string, Func<ModelBase, Window>>();
            _windowMap = new Dictionary<string, Window>();
        }
        /// <summary>
        /// 窗口关闭
        /// </summary>
        private void WindowClose(object sender, EventArgs e)
        {
            var wnd = sender as Window;
            // Relies on Tag holding the id set by Open or OpenModal.
            _windowMap.Remove(wnd.Tag as string);
        }
        /// <summary>
        /// 注册窗口
        /// </summary>
        /// <param name="id">窗口ID</param>
        /// <param name="fac">窗口模型</param>
        public void Register(string id, Func<ModelBase, Window> fac)
        {
            _viewMap[id] = fac;
        }
        /// <summary>
        /// 激活窗口
        /// </summary>
        /// <param name="id">窗口ID</param>
        public void Activate(string id)
        {
            // Ids with no open window are ignored.
            if (_windowMap.ContainsKey(id))
            {
                _windowMap[id].Activate();
            }
        }
        /// <summary>
        /// 窗口存在
        /// </summary>
        /// <param name="id">窗口ID</param>
        public bool IsOpen(string id)
        {
            return _windowMap.ContainsKey(id);
        }
        /// <summary>
        /// 打开窗口
        /// </summary>
        /// <param name="id">窗口ID</param>
        /// <param name="title">窗口标题</param>
        /// <param name="controller">模型控制器</param>
        public void Open(string id, string title, IViewModelController controller)
        {
            if (IsOpen(id))
            {
                Activate(id);
                return;
            }
            _windowMap[id] = _viewMap[id](controller.ViewModel);
            // Tag carries the id so WindowClose can find the map entry to remove.
            _windowMap[id].Tag = id;
            // A false CanClose cancels the close, so the window and its map entry remain.
            _windowMap[id].Closing += (s, e) => { e.Cancel = !controller.CanClose(); };
            _windowMap[id].Closed += WindowClose;
            _windowMap[id].Owner = Application.Current.MainWindow;
            // The title is set after the factory runs, so it replaces any title the factory gave.
            _windowMap[id].Title = title;
            _windowMap[id].Show();
        }
        /// <summary>
        /// 打开模态窗口
        /// </summary>
        /// <param name="id">窗口ID</param>
        /// <param name="title">窗口标题</param>
        /// <param name="controller">模型控制器</param>
        public void OpenModal(string id, string title, IViewModelController controller)
        {
            if (IsOpen(id))
            {
                Activate(id);
                return;
            }
            _windowMap[id] = _viewMap[id](controller.ViewModel);
            _windowMap[id].Tag = id;
            _windowMap[id].Closing += (s, e) => { e.Cancel = !controller.CanClose(); };
            _windowMap[id].Closed += WindowClose;
            _windowMap[id].Owner = Application.Current.MainWindow;
            _windowMap[id].Title = title;
            // ShowDialog blocks until the window closes, so on return the window has already been
            // removed from the map.
            _windowMap[id].ShowDialog();
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="id">窗口ID</param>
        public void Close(string id)
        {
            // The id must be open; the dictionary indexer throws for an id with no window.
            _windowMap[id].Close();
        }
    }
}

using Evmenex.EtherCAT.Models;
using PropertyChanged;
using System;
using System.Windows.Input;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// A menu item that is its own command: executing it passes the parameter to the action given
    /// to the constructor.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ObjectIndexMenuItemViewModel : ICommand
    {
        private readonly Action<TreeNode<ObjectIndexViewModel>> action;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="action"></param>
        public ObjectIndexMenuItemViewModel(Action<TreeNode<ObjectIndexViewModel>> action)
        {
            this.action = action;
        }

        /// <summary>
        /// 对象字典索引菜单项标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// For conformance with interface ICommand. Not used.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// 不判断
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // Always executable, so CanExecuteChanged is never raised.
            return true;
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            // A parameter that is not a TreeNode<ObjectIndexViewModel> reaches the action as null.
            this.action(parameter as TreeNode<ObjectIndexViewModel>);
        }
    }
}

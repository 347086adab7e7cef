using System.Collections.ObjectModel;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 树节点
    /// </summary>
    /// <typeparam name="T">树节点内容的类型</typeparam>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class TreeNode<T>
    {
        /// <summary>
        /// 初始化 <see cref="TreeNode{T}" /> 类的新实例
        /// </summary>
        public TreeNode()
        {
        }

        /// <summary>
        /// 初始化 <see cref="TreeNode{T}" /> 类的新实例
        /// </summary>
        /// <param name="item">节点内容</param>
        public TreeNode(T item)
        {
            Item = item;
            // Only this constructor creates Children. A node built with the parameterless
            // constructor has null Children until one is assigned.
            Children = new ObservableCollection<TreeNode<T>>();
        }

        /// <summary>
        /// 树形图节点内容
        /// </summary>
        public T Item { get; set; }
        /// <summary>
        /// 树节点是否选中标志
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// 树节点的子节点
        /// </summary>
        public ObservableCollection<TreeNode<T>> Children { get; set; }
    }
}

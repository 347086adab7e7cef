using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 对象索引类别ViewModel
    /// </summary>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class ObjectIndexViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 通知属性改变，织入的属性和子类共用
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 初始化 <see cref="ObjectIndexViewModel" /> 类的新实例
        /// </summary>
        public ObjectIndexViewModel() { }
        /// <summary>
        /// 初始化 <see cref="ObjectIndexViewModel" /> 类的新实例
        /// </summary>
        public ObjectIndexViewModel(string title, int index, int count)
            : this(title, false, index, count, 0)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ObjectIndexViewModel" /> 类的新实例
        /// </summary>
        public ObjectIndexViewModel(string title, int index, int count, int number)
            : this(title, false, index, count, number)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ObjectIndexViewModel" /> 类的新实例
        /// </summary>
        public ObjectIndexViewModel(string title, bool isSelected, int index, int count, int number)
        {
            // IsSelected is stored as given and no selection callback runs here, so IsSelected1
            // stays false even for a selected category with zero Index and Count.
            Title = title;
            this.IsSelected = isSelected;
            Index = index;
            Count = count;
            Number = number;

            // The context menu starts hidden, and MenuItems stays null until a caller assigns it.
            MenuVisiable = false;
        }

        /// <summary>
        /// 对象类别标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 是否选中对象类别
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// 对象类别的索引起始位置
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 对象类别的索引数目
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// 从站编号
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// 是否为选中值
        /// </summary>
        public bool IsSelected1 { get; set; }

        /// <summary>
        /// 选中值发生变化时回调
        /// </summary>
        public void OnSelectedChanged()
        {
            // Only selecting a category whose Index and Count are both zero sets IsSelected1.
            // Deselecting never clears it here, so once set it stays true.
            if (IsSelected)
            {
                if (Index == 0 && Count == 0)
                {
                    IsSelected1 = true;
                }
            }
        }

        /// <summary>
        /// 右键菜单项
        /// </summary>
        public List<ObjectIndexMenuItemViewModel> MenuItems { get; set; }

        /// <summary>
        /// 右键菜单是否可见
        /// </summary>
        public bool MenuVisiable { get; set; }
    }
}

/*
 * Holds a titled list of per-object status rows and updates rows in place, matching them by slave
 * number, index and subindex. Both constructors create the collection, so Objects is never null
 * after construction. Download and upload code fills and updates it, and status dialogs display
 * it.
 */
using System;
using System.Collections.ObjectModel;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 对象状态ViewModel
    /// </summary>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class ObjectStatusViewModel
    {
        /// <summary>
        /// 初始化 <see cref="ObjectStatusViewModel" /> 类的新实例
        /// </summary>
        public ObjectStatusViewModel(string title)
        {
            Objects = new ObservableCollection<ObjectItemStatusViewModel>();
            Title = title;
        }

        /// <summary>
        /// 初始化 <see cref="ObjectStatusViewModel" /> 类的新实例
        /// </summary>
        public ObjectStatusViewModel()
        {
            Objects = new ObservableCollection<ObjectItemStatusViewModel>();
        }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 对象状态集合
        /// </summary>
        public ObservableCollection<ObjectItemStatusViewModel> Objects { get; set; }

        /// <summary>
        /// 根据从站编号、索引、子索引更新相应对象的状态
        /// </summary>
        public void UpdateStatus(int number, ushort index, byte subIndex, string status)
        {
            foreach (var item in Objects)
            {
                // Every row that matches is updated, so duplicate rows all receive the same
                // status. With no match the call does nothing.
                if (item.Number == number && item.Item.Index == index && item.Item.SubIndex == subIndex)
                {
                    item.Status = status;
                }
            }
        }
    }
}

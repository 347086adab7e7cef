using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 从站对象状态ViewModel
    /// </summary>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class ObjectItemStatusViewModel
    {
        /// <summary>
        /// 初始化 <see cref="ObjectItemStatusViewModel" /> 类的新实例
        /// </summary>
        public ObjectItemStatusViewModel()
        {
        }

        /// <summary>
        /// 初始化 <see cref="ObjectItemStatusViewModel" /> 类的新实例
        /// </summary>
        public ObjectItemStatusViewModel(string slaveName, int number, SlaveObject item, string status)
            : this(slaveName, number, item, status, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// 初始化 <see cref="ObjectItemStatusViewModel" /> 类的新实例
        /// </summary>
        public ObjectItemStatusViewModel(string slaveName, int number, SlaveObject item, string status, string editValue, string value)
        {
            SlaveName = slaveName;
            Number = number;
            // UpdateStatus and OnCanDownloadComOdChanged read Item.Index directly, so an instance
            // added to a status collection needs a non-null Item.
            Item = item;
            Status = status;
            // The four-argument constructor passes string.Empty, so the edit and current values
            // are empty strings rather than null.
            EditValueString = editValue;
            ValueString = value;
        }

        /// <summary>
        /// 从站名称
        /// </summary>
        public string SlaveName { get; set; }
        /// <summary>
        /// 从站编号
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// 从站对象实例
        /// </summary>
        public SlaveObject Item { get; set; }
        /// <summary>
        /// 编辑的值
        /// </summary>
        public string EditValueString { get; set; }
        /// <summary>
        /// 当前值
        /// </summary>
        public string ValueString { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
    }
}

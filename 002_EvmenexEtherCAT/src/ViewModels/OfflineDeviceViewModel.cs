using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 离线从站ViewModel
    /// </summary>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class OfflineDeviceViewModel : SlaveViewModel
    {
        /// <summary>
        /// 初始化 <see cref="OfflineDeviceViewModel" /> 类的新实例
        /// </summary>
        public OfflineDeviceViewModel()
        {
        }

        /// <summary>
        /// 初始化 <see cref="OfflineDeviceViewModel" /> 类的新实例
        /// </summary>
        public OfflineDeviceViewModel(int number, string name, uint pID, SlaveVersion version, SlaveGroup group, bool unknown = false)
            : base(number, name, pID, version, unknown)
        {
            // Group is the only field set here; everything else goes to the base constructor. The
            // parameterless constructor leaves Group at its default.
            Group = group;
        }

        /// <summary>
        /// 设备类别
        /// </summary>
        public SlaveGroup Group { get; set; }
    }
}

/*
 * Holds a firmware package's choices and the index of the chosen one for a selection dialog. The
 * PropertyChanged.Fody attribute adds change notification to the settable index, which starts at 0
 * and so points at no item when the list is empty.
 */
using PropertyChanged;
using System.Collections.Generic;
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 选择固件包中的一个固件
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SelectFirmwareViewModel
    {
        public SelectFirmwareViewModel(List<UserOption> firmwares)
        {
            Firmwares = firmwares;
        }

        /// <summary>
        /// 可选的固件
        /// </summary>
        public List<UserOption> Firmwares { get; }

        /// <summary>
        /// 选中固件在 Firmwares 中的下标，默认第一个
        /// </summary>
        public int SelectedFirmwareIndex { get; set; }
    }
}

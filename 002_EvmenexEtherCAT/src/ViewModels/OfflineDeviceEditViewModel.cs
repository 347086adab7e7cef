/*
 * Drives a dialog that adds offline slave devices to the navigation of the parent
 * OfflineObjectDictionaryViewModel. InitializeSlaveDevice fills SlavesVM with the known devices
 * plus a trailing "未知设备" entry. Filter limits the list to the series chosen by SeriesIndex.
 * Choosing a SelectedSlave reloads Versions and preselects the last one. AddSlave then creates
 * Step devices with the selected name, PID and Version. When IsAdd is true it appends them at the
 * end; otherwise it inserts them after InsertNumber.
 */
using Evmenex.EtherCAT.Models;
using Microsoft.Win32;
using Fluent;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Evmenex.EtherCAT.ViewModels
{
    public class OfflineDeviceEditViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// parent is required because AddSlave writes every new device into its navigation. Step
        /// starts at 1, so by default one device is created per AddSlave call.
        /// </summary>
        public OfflineDeviceEditViewModel(OfflineObjectDictionaryViewModel parent)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));

            this.parent = parent;
            // The position of each series matters. Filter treats index 0 as all devices and index
            // 5 as unknown devices, and compares every other index with Operation.GetSeriesType of
            // the PID.
            DeviceSeries = new List<string>()
            {
                "全部设备",
                "开环步进驱动器",
                "闭环步进驱动器",
                "高压伺服驱动器",
                "低压伺服驱动器",
                "未知设备",
            };
            SlavesVM = new ObservableCollection<OfflineDeviceViewModel>();
            Versions = new ObservableCollection<SlaveVersion>();
            Step = 1;
        }

        private readonly OfflineObjectDictionaryViewModel parent;

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        #region DeviceSeries

        private List<string> _DeviceSeries;
        /// <summary>
        /// 设备系列
        /// </summary>
        public List<string> DeviceSeries
        {
            get { return _DeviceSeries; }
            set
            {
                if (!object.Equals(DeviceSeries, value))
                {
                    _DeviceSeries = value;
                    OnPropertyChanged(nameof(DeviceSeries));
                }
            }
        }

        #endregion

        #region SeriesIndex

        private int _SeriesIndex;
        /// <summary>
        /// 设备系列索引值
        /// </summary>
        public int SeriesIndex
        {
            get { return _SeriesIndex; }
            set
            {
                if (_SeriesIndex != value)
                {
                    _SeriesIndex = value;
                    OnPropertyChanged(nameof(SeriesIndex));
                }
            }
        }

        #endregion

        #region SlavesVM

        private ObservableCollection<OfflineDeviceViewModel> _SlavesVM;
        /// <summary>
        /// 设备ViewModel集合
        /// </summary>
        public ObservableCollection<OfflineDeviceViewModel> SlavesVM
        {
            get { return _SlavesVM; }
            set
            {
                if (!object.Equals(SlavesVM, value))
                {
                    _SlavesVM = value;
                    OnPropertyChanged(nameof(SlavesVM));
                }
            }
        }

        #endregion

        #region SelectedSlave

        private OfflineDeviceViewModel _SelectedSlave;
        /// <summary>
        /// 选中的设备
        /// </summary>
        public OfflineDeviceViewModel SelectedSlave
        {
            get { return _SelectedSlave; }
            set
            {
                // OnSlaveChanged runs before the PropertyChanged event fires, so listeners
                // reacting to the new selection already see the refreshed Versions and Version.
                if (!object.Equals(_SelectedSlave, value))
                {
                    _SelectedSlave = value;
                    OnSlaveChanged();
                    OnPropertyChanged(nameof(SelectedSlave));
                }
            }
        }

        #endregion

        #region Versions

        private ObservableCollection<SlaveVersion> _Versions;
        /// <summary>
        /// 设备版本
        /// </summary>
        public ObservableCollection<SlaveVersion> Versions
        {
            get { return _Versions; }
            set
            {
                if (!object.Equals(Versions, value))
                {
                    _Versions = value;
                    OnPropertyChanged(nameof(Versions));
                }
            }
        }

        #endregion

        #region Version

        private SlaveVersion _Version;
        /// <summary>
        /// 选择的版本
        /// </summary>
        public SlaveVersion Version
        {
            get { return _Version; }
            set
            {
                if (_Version != value)
                {
                    _Version = value;
                    OnPropertyChanged(nameof(Version));
                }
            }
        }

        #endregion

        #region Step

        private int _Step;
        /// <summary>
        /// 步距，即一次处理几台设备.
        /// </summary>
        public int Step
        {
            get { return _Step; }
            set
            {
                if (_Step != value)
                {
                    _Step = value;
                    OnPropertyChanged(nameof(Step));
                }
            }
        }

        #endregion

        #region IsAdd

        private bool _IsAdd;
        /// <summary>
        /// 是否是添加设备，否则为插入设备
        /// </summary>
        public bool IsAdd
        {
            get { return _IsAdd; }
            set
            {
                if (_IsAdd != value)
                {
                    _IsAdd = value;
                    OnPropertyChanged(nameof(IsAdd));
                }
            }
        }

        #endregion

        #region InsertNumber

        private int _InsertNumber;
        /// <summary>
        /// 插入设备的序列号
        /// </summary>
        public int InsertNumber
        {
            get { return _InsertNumber; }
            set
            {
                if (_InsertNumber != value)
                {
                    _InsertNumber = value;
                    OnPropertyChanged(nameof(InsertNumber));
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Clearing first keeps repeated calls from duplicating entries. The unknown-device entry
        /// always comes last, with InvalidPID, version 0.0.0 and its own "未知设备" group.
        /// </summary>
        public void InitializeSlaveDevice()
        {
            SlavesVM.Clear();
            var infos = SlaveInformationManager.Default.GetDuplicateInfos();
            foreach (var info in infos)
            {
                SlavesVM.Add(new OfflineDeviceViewModel(-1, info.Name, info.ProductCode, info.Version, info.Group, false));
            }
            SlavesVM.Add(new OfflineDeviceViewModel(-1, "未知设备", Operation.InvalidPID, new SlaveVersion(0, 0, 0), new SlaveGroup("未知设备", "未知设备"), false));
        }

        /// <summary>
        /// 添加从站
        /// </summary>
        public void AddSlave()
        {
            // Without a selected device, AddSlave does nothing.
            if (SelectedSlave == null)
                return;

            if (IsAdd)
            {
                // In append mode the new device's number is parent.SlaveNavigation.Count + 1, and
                // it is evaluated again on each pass of the loop.
                for (var i = 0; i < Step; i++)
                {
                    _ = new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel(SelectedSlave.Name, 0, 0, parent.SlaveNavigation.Count + 1));
                    parent.AddNavigationNode(SelectedSlave.Name, SelectedSlave.PID, parent.SlaveNavigation.Count + 1, Version);
                }
            }
            else
            {
                // Every pass inserts at the same position InsertNumber + 1. With InsertNumber 2
                // and Step 3, all three devices are inserted at position 3.
                for (var i = 0; i < Step; i++)
                    parent.InsertNavigationNode(SelectedSlave.Name, SelectedSlave.PID, InsertNumber + 1, Version);
            }
        }

        /// <summary>
        /// 用以满足筛选设备系列
        /// </summary>
        /// <param name="vm"></param>
        /// <returns></returns>
        public bool Filter(SlaveViewModel vm)
        {
            // Index 0 accepts every device. Devices with InvalidPID match only index 5. Any other
            // device matches when the series type of its PID equals SeriesIndex, so with index 2
            // only PIDs of series type 2 remain.
            if (SeriesIndex == 0)
                return true;

            if (vm.PID == Operation.InvalidPID)
                return SeriesIndex == 5;

            return Operation.GetSeriesType(vm.PID) == SeriesIndex;
        }

        public void OnSlaveChanged()
        {
            if (SelectedSlave == null)
                return;

            // An unknown device offers only its own version, while known devices list every
            // version the manager reports for their PID. The last entry becomes Version; if the
            // list is empty, Version keeps its earlier value.
            Versions.Clear();
            if (SelectedSlave.PID == Operation.InvalidPID)
            {
                Versions.Add(SelectedSlave.Version);
            }
            else
            {
                var versions = SlaveInformationManager.Default.GetVersions(SelectedSlave.PID);
                Operation.Append(Versions, versions);
            }
            if (Versions.Count > 0)
                Version = Versions[Versions.Count - 1];
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}

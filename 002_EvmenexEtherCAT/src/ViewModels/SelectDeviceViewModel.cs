/*
 * Backs a device-picking list: the constructor wraps each slave that is not Unknown in an
 * unselected SelectableItemViewModel, and IsSelectAll pushes its new value onto every item.
 * Selecting items one by one does not update IsSelectAll. OKCommand is not built here and must be
 * assigned by the owner.
 */
using PropertyChanged;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Evmenex.EtherCAT.ViewModels
{
    [AddINotifyPropertyChangedInterface]
    public class SelectDeviceViewModel
    {
        public SelectDeviceViewModel(IEnumerable<SlaveViewModel> slaves)
        {
            Devices = new ObservableCollection<SelectableItemViewModel<SlaveViewModel>>();
            foreach (var slVM in slaves)
            {
                if (!slVM.Unknown)
                {
                    Devices.Add(new SelectableItemViewModel<SlaveViewModel>(slVM, false));
                }
            }
        }

        public ObservableCollection<SelectableItemViewModel<SlaveViewModel>> Devices
        {
            get { return _devices; }
            set { if (Equals(_devices, value)) { return; } _devices = value; }
        }
        private ObservableCollection<SelectableItemViewModel<SlaveViewModel>> _devices;

        // 20210626 添加全选
        public bool IsSelectAll
        {
            get { return _isSelectAll; }
            set { if (Equals(_isSelectAll, value)) { return; } _isSelectAll = value; OnSelectAllChanged(); }
        }
        private bool _isSelectAll;

        /// <summary>
        /// Overwrites every item's selection, including items the user changed one by one.
        /// </summary>
        private void OnSelectAllChanged()
        {
            foreach (var item in Devices)
            {
                item.IsSelected = IsSelectAll;
            }
        }

        public DelegateCommand OKCommand
        {
            get { return _okCommand; }
            set { if (Equals(_okCommand, value)) { return; } _okCommand = value; }
        }
        private DelegateCommand _okCommand;
    }
}

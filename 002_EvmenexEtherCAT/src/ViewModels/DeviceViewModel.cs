/*
 * Holds the selectable state of one network adapter entry and the slave rows found on it, for data
 * binding. The constructor needs a parent and starts with a fixed label and an empty slave list.
 * InitializeSlaveDevice then fills that list, wrapping each slave as unselected. Changing
 * IsSelected pushes the new value down to every wrapped slave before announcing the change, and
 * each setter raises PropertyChanged only when the value really changes.
 */
using System;
using System.Collections.Generic;

using Evmenex.EtherCAT.Models;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Evmenex.EtherCAT.ViewModels
{
    public class DeviceViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Identity storage variables
        /// </summary>
        private string name;

        private Boolean isSelected;

        private ObservableCollection<SelectableItemViewModel<SlaveViewModel>> slaves;

        // 父节点
        private readonly NetworkingObjectsViewModel parent;

        /// <summary>
        /// Default constructor
        /// </summary>
        public DeviceViewModel(NetworkingObjectsViewModel parent)
        {
            // A parent is required, and passing null fails before any property is set.
            if (parent == null) { throw new ArgumentNullException("parent"); }

            this.Network = "网卡";
            this.Slaves = new ObservableCollection<SelectableItemViewModel<SlaveViewModel>>();
            this.parent = parent;
        }

        // 名称
        public String Network
        {
            get { return this.name; }
            set
            {
                // Ordinal comparison is case-sensitive, so "Eth" to "eth" counts as a change; null
                // to null does not.
                if (String.Equals(this.name, value, StringComparison.Ordinal)) { return; }
                this.name = value;
                this.OnPropertyChanged(nameof(Network));
            }
        }

        public Boolean IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected == value) { return; }
                // The field is stored before OnIsSelected runs so each slave copies the new value,
                // and the slaves are updated before listeners hear about this property.
                this.isSelected = value;
                this.OnIsSelected();
                this.OnPropertyChanged(nameof(IsSelected));
            }
        }

        public ObservableCollection<SelectableItemViewModel<SlaveViewModel>> Slaves
        {
            get { return this.slaves; }
            set
            {
                // A collection compares by reference here, so assigning the same instance is
                // ignored while a new list with the same items still raises the event.
                if (Object.Equals(this.Slaves, value)) { return; }
                this.slaves = value;
                this.OnPropertyChanged(nameof(Slaves));
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////
        // 一些公开的方法
        //////////////////////////////////////////////////////////////////////////////////////////////////////////

        // 当 IsSelected 通知 List 中的所有项
        public void OnIsSelected()
        {
            foreach (var slave in this.Slaves)
            {
                slave.IsSelected = this.IsSelected;
            }
        }

        public void InitializeSlaveDevice(IEnumerable<SlaveViewModel> slaves)
        {
            // Clearing first means a repeated call replaces the previous slaves rather than
            // appending to them.
            this.Slaves.Clear();

            foreach (var slave in slaves)
            {
                this.Slaves.Add(new SelectableItemViewModel<SlaveViewModel>(slave, false));
            }
        }

        public void UpdateSlave(Int32 number, UInt32 pid, SlaveVersion version)
        {

        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////
        // 实现INotifyPropertyChanged接口
        //////////////////////////////////////////////////////////////////////////////////////////////////////////
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list even if a subscriber detaches in between.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

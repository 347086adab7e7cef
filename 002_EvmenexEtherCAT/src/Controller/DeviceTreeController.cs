/*
 * Turns a list of EtherCAT slave devices into the tree nodes of a DeviceTreeViewModel and reports
 * the tree's selection as an event. Initialize rebuilds the nodes and keeps the list, which
 * GetDevice then searches by slave number. The constructor subscribes to the view model's
 * PropertyChanged, and each change of its CurrentDevice is raised again as SelectedAxisChanged.
 * Before the first Initialize the list is empty, so GetDevice returns null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Controller
{
    /// <summary>
    /// 设备树控制器：由设备列表生成设备树，并通知选中的驱动器或轴
    /// </summary>
    public class DeviceTreeController
    {
        private readonly DeviceTreeViewModel viewModel;
        private List<EtherCATDevice> devices = new List<EtherCATDevice>();

        public DeviceTreeController(DeviceTreeViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            this.viewModel = viewModel;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        /// <summary>
        /// 选中的驱动器或轴改变
        /// </summary>
        public event EventHandler<DeviceNodeViewModel> SelectedAxisChanged;

        /// <summary>
        /// 生成设备树：每个设备一个节点，多轴设备的每个轴一个子节点
        /// </summary>
        /// <param name="network">网络名称</param>
        /// <param name="devices">从站设备集合</param>
        public void Initialize(string network, List<EtherCATDevice> devices)
        {
            this.devices = devices;
            // The selection is cleared before the nodes are rebuilt. If the view model reports
            // this change, listeners of SelectedAxisChanged get null while the old nodes still
            // exist.
            viewModel.CurrentDevice = null;
            viewModel.NetworkName = network;
            viewModel.DeviceNode.Clear();
            foreach (var device in devices)
            {
                // The device's own node always uses axis index 0 and DeviceType.Driver, whatever
                // its axis count.
                var node = new TreeNode<DeviceNodeViewModel>(new DeviceNodeViewModel(device.Number, 0, device.ToString(), DeviceType.Driver));
                int axisCount = device.Info.AxisCount;
                // Only devices with two or more axes get axis children. With AxisCount 2, the node
                // gets children 轴1 and 轴2 with axis indexes 0 and 1. A one-axis device stays a
                // single Driver node.
                if (axisCount > 1)
                {
                    for (ushort i = 0; i < axisCount; i++)
                    {
                        node.Children.Add(new TreeNode<DeviceNodeViewModel>(new DeviceNodeViewModel(device.Number, i, $"轴{i + 1}", DeviceType.Axis)));
                    }
                }
                viewModel.DeviceNode.Add(node);
            }
        }

        /// <summary>
        /// 按从站号获取设备，没有则返回 null
        /// </summary>
        public EtherCATDevice GetDevice(int number)
        {
            // This searches the list given to the last Initialize, which is held by reference and
            // not copied.
            return devices.Find(d => d.Number == number);
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentDevice")
            {
                SelectedAxisChanged?.Invoke(this, viewModel.CurrentDevice);
            }
        }
    }
}

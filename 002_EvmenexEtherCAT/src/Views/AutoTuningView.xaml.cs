/*
 * Hosts the auto-tuning page over a MultiDeviceAutoTuningViewModel and turns a click in the device
 * tree into that view model's current device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// AutoTuningView.xaml 的交互逻辑
    /// </summary>
    public partial class AutoTuningView : UserControl
    {
        private readonly MultiDeviceAutoTuningViewModel viewModel;

        public AutoTuningView(MultiDeviceAutoTuningViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();
            this.viewModel = viewModel;
            this.DataContext = viewModel;
        }

        private void DeviceTreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The as-cast gives null for a cleared selection or for an item that is not a tree
            // node. Such changes leave CurrentDevice as it was.
            var node = e.NewValue as TreeNode<DeviceNodeViewModel>;
            if (node != null)
            {
                viewModel.DeviceTree.CurrentDevice = node.Item;
            }
        }
    }
}

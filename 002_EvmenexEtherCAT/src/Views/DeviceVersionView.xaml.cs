namespace Evmenex.EtherCAT.Views
{
    using System.Collections.Generic;
    using System.Windows;
    using ViewModels;
    /// <summary>
    /// Interaction logic for DeviceVersionView.xaml
    /// </summary>
    public partial class DeviceVersionView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceVersionView"/> class.
        /// </summary>
        public DeviceVersionView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 设置设备列表
        /// </summary>
        /// <param name="devices">设备列表</param>
        public void SetDeviceList(IEnumerable<DeviceVersionViewModel> devices)
        {
            // ItemsSource takes the sequence as it is, so an observable collection keeps the list
            // in step with later changes.
            this.deviceList.ItemsSource = devices;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws InvalidOperationException unless the window was opened
            // with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }
    }
}

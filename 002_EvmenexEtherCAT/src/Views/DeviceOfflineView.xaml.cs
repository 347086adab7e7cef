namespace Evmenex.EtherCAT.Views
{
    using System.Collections.Generic;
    using System.Windows;
    using ViewModels;

    /// <summary>
    /// Interaction logic for DeviceOfflineView.xaml
    /// </summary>
    public partial class DeviceOfflineView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceOfflineView"/> class.
        /// </summary>
        public DeviceOfflineView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 设置掉线的从站列表
        /// </summary>
        /// <param name="devices">从站列表</param>
        public void SetDeviceList(IEnumerable<SlaveViewModel> devices)
        {
            this.deviceList.ItemsSource = devices;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}

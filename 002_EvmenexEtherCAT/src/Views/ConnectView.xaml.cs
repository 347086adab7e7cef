/*
 * The home page over a ConnectViewModel; it refreshes the network adapter list whenever the
 * control is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// ConnectView.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectView : UserControl
    {
        private readonly ConnectViewModel viewModel;

        public ConnectView(ConnectViewModel viewModel, DocumentController documentController)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();
            this.viewModel = viewModel;
            this.DataContext = viewModel;
        }

        /// <summary>
        /// 主页显示时刷新网卡列表
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded again each time the control re-enters a visual tree, such as when
            // switching back to the page, so the list is fetched again on every return.
            viewModel.RefreshNetwork();
        }
    }
}

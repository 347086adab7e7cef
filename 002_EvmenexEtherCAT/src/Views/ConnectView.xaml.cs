using System;
using System.Windows.Controls;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// ConnectView.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectView : UserControl
    {
        public ConnectView(ConnectViewModel viewModel, DocumentController documentController)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}

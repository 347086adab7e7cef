using System;
using System.Windows;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// CompareNetworkView.xaml 的交互逻辑
    /// </summary>
    public partial class CompareNetworkView : Window
    {
        public CompareNetworkView(CompareNetworkViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}

/*
 * A dialog whose DataContext is the SelectFirmwareViewModel that carries a package's firmware list
 * and selected index; OK closes it with DialogResult true.
 */
using System;
using System.Windows;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// CpfFirmwareView.xaml 的交互逻辑
    /// </summary>
    public partial class CpfFirmwareView : Window
    {
        public CpfFirmwareView(SelectFirmwareViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();
            this.DataContext = viewModel;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}

/*
 * A dialog over a CompareNetworkViewModel whose Import button closes it with DialogResult true,
 * which ShowDialog returns to the caller.
 */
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

        /// <summary>
        /// 导入：只在版本不同时允许
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog. On a window opened with
            // Show, WPF throws InvalidOperationException instead.
            this.DialogResult = true;
        }
    }
}

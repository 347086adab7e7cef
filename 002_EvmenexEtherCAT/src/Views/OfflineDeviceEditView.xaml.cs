/*
 * A WPF window lists slaves through a filtered collection view, with each item's visibility
 * decided by the view model's Filter method. Changing the combo box selection refreshes the view
 * so the filter runs again, and the add button delegates to AddSlave.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// OfflineDeviceEditView.xaml 的交互逻辑
    /// </summary>
    public partial class OfflineDeviceEditView : Window
    {
        private readonly OfflineDeviceEditViewModel viewModel;

        public OfflineDeviceEditView()
        {
            InitializeComponent();
        }

        public OfflineDeviceEditView(OfflineDeviceEditViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();

            this.viewModel = viewModel;
            this.DataContext = viewModel;
        }

        #region Event handling

        private void Button0_Click(object sender, RoutedEventArgs e)
        {
            viewModel.AddSlave();
        }

        /// <summary>
        /// Items that are not SlaveViewModel keep the default Accepted value.
        /// </summary>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            SlaveViewModel model = e.Item as SlaveViewModel;
            if (model != null)
            {
                e.Accepted = viewModel.Filter(model);
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the event firing before the list or its items source exists, which
            // can happen while the XAML is still loading.
            if (slaveList == null || slaveList.ItemsSource == null)
                return;

            CollectionViewSource.GetDefaultView(slaveList.ItemsSource).Refresh();
        }       

        #endregion
    }
}

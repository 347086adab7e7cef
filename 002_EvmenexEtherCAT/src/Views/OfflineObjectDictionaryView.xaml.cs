/*
 * A WPF window creates and owns its own offline view model and switches the embedded edit control
 * to offline columns once loaded. Its buttons open the device selection dialog in add mode, load
 * data or save it.
 */
using System.Windows;

using Evmenex.EtherCAT.ViewModels;
using Evmenex.EtherCAT.Models;
using System.Windows.Controls;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// Interaction logic for OfflineObjectDictionaryView.xaml
    /// </summary>
    public partial class OfflineObjectDictionaryView : Window
    {
        OfflineObjectDictionaryViewModel viewModel = null;

        public OfflineObjectDictionaryView()
        {
            InitializeComponent();
            InitializeViewModel();

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The embedded control exists only after loading, so the column switch waits for
            // Loaded.
            objectEditControl.UpdateColumns(false);
        }

        private void InitializeViewModel()
        {
            viewModel = new OfflineObjectDictionaryViewModel();

            // Set data context
            this.DataContext = viewModel;
        }

        private void Button0_Click(object sender, RoutedEventArgs e)
        {
            // IsAdd is set before the dialog opens so the shared device-edit view model works in
            // add mode.
            viewModel.DeviceEditVM.IsAdd = true;
            Operation.SelectDeviceDialog(viewModel.DeviceEditVM);
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            viewModel.Load();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            viewModel.Save();
        }
    }
}

/*
 * A WPF window starts a download through its view model. When the download reports success, it
 * asks the user whether to save the downloaded parameters.
 */
using System;
using System.Windows;

using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// ObjectDownloadView.xaml 的交互逻辑
    /// </summary>
    public partial class ObjectDownloadView : Window
    {
        private readonly ObjectDownloadViewModel viewModel;

        public ObjectDownloadView()
        {
            InitializeComponent();
        }

        public ObjectDownloadView(ObjectDownloadViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();

            this.viewModel = viewModel;
            this.DataContext = viewModel;
        }

        #region Event handling

        /// <summary>
        /// Save runs only when DownloadAsync returns true and the user answers Yes; a false result
        /// skips the question.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.DownloadAsync())
            {
                if (MessageBox.Show(this, "是否保存已下发参数？", "提示",
                    MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                    viewModel.Save();                
            }
        }
       
        #endregion
    }
}

/*
 * A WPF control receives an online view model from its caller and uses it as its DataContext. Its
 * OnLoaded handler switches the embedded edit control to online columns, which show the setpoint
 * column.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// OnlineObjectDictionaryView.xaml 的交互逻辑
    /// </summary>
    public partial class OnlineObjectDictionaryView : UserControl
    {
        private readonly OnlineObjectDictionaryViewModel viewModel;

        public OnlineObjectDictionaryView()
        {
            InitializeComponent();
        }

        public OnlineObjectDictionaryView(OnlineObjectDictionaryViewModel vm)
        {
            if (vm == null)
                throw new ArgumentNullException("vm");

            InitializeComponent();
            viewModel = vm;
            this.DataContext = viewModel;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            objectEditControl.UpdateColumns(true);
        }
    }
}

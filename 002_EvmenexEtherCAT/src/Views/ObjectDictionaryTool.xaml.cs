/*
 * A WPF window delegates its three buttons to the view model's Write, Read and Save. It sets the
 * view model's IsShow to true on Loaded and to false on Closed, so the view model can tell when
 * the window is open.
 */
using System;
using System.Windows;

using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// Interaction logic for ObjectDictionaryTool.xaml
    /// </summary>
    public partial class ObjectDictionaryTool : Window
    {
        private readonly ObjectDictionaryToolViewModel viewModel;

        /// <summary>
        /// This constructor leaves viewModel null and registers no Loaded or Closed handlers.
        /// </summary>
        public ObjectDictionaryTool()
        {
            InitializeComponent();
        }

        public ObjectDictionaryTool(ObjectDictionaryToolViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();

            // The handlers are attached before viewModel is assigned; they run only after the
            // constructor has finished.
            this.Loaded += OnLoaded;
            this.Closed += OnClosed;

            this.viewModel = viewModel;
            this.DataContext = viewModel;
        }

        #region Event handling

        private void Button0_Click(object sender, RoutedEventArgs e)
        {
            viewModel.Write();
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            viewModel.Read();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            viewModel.Save();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            viewModel.IsShow = true;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            viewModel.IsShow = false;
        }

        #endregion
    }
}

/*
 * User control for the motion simulator, bound to a MotionSimulatorViewModel. Selecting a node in
 * the device tree passes its DeviceNodeViewModel to the view model as the current device. The PV
 * mode combo box switches between one press-and-hold button and a pair of direction buttons, and
 * releasing the held button issues the stop command. A change of the back-to-zero method number
 * reloads the diagram image named after that number.
 */
namespace Evmenex.EtherCAT.Views
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using ViewModels;

    /// <summary>
    /// Interaction logic for MotionSimulatorView.xaml
    /// </summary>
    public partial class MotionSimulatorView : UserControl
    {
        /// <summary>
        /// Null when the parameterless constructor was used; the tree handler checks for that, but
        /// the other handlers do not.
        /// </summary>
        private MotionSimulatorViewModel viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="MotionSimulatorView"/> class.
        /// </summary>
        public MotionSimulatorView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MotionSimulatorView"/> class.
        /// </summary>
        /// <param name="viewModel">视图模型</param>
        public MotionSimulatorView(MotionSimulatorViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            this.InitializeComponent();
            // Inactive selection reuses the normal highlight colours, so the selected device stays
            // marked when the tree loses focus.
            this.deviceTree.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = SystemColors.HighlightBrush;
            this.deviceTree.Resources[SystemColors.InactiveSelectionHighlightTextBrushKey] = SystemColors.HighlightTextBrush;
            this.viewModel = viewModel;
            this.DataContext = viewModel;
            // The layout is applied directly here because the selection handler ignores changes
            // made before the control is loaded.
            this.pvmode.SelectedIndex = 0;
            this.UpdatePVMode();
            // Registered as a weak handler only for BackToZeroMethodNumber. No diagram is loaded
            // here, so the image first appears after the number's first change.
            PropertyChangedEventManager.AddHandler(viewModel.HMVM, this.OnBackToZeroImageChanged, "BackToZeroMethodNumber");
        }

        private void DeviceTreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.viewModel == null)
            {
                return;
            }

            // Only TreeNode<DeviceNodeViewModel> items are passed on; a null or other kind of item
            // leaves the current device as it was.
            var node = e.NewValue as TreeNode<DeviceNodeViewModel>;
            if (node != null)
            {
                this.viewModel.DeviceTreeVM.CurrentDevice = node.Item;
            }
        }

        private void PV_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsLoaded)
            {
                return;
            }

            this.UpdatePVMode();
        }

        /// <summary>
        /// Index 0 shows only pvcm, and any other index shows pvcw and pvccw instead. Hidden
        /// controls keep their space in the layout, so the panel does not shift when modes switch.
        /// </summary>
        private void UpdatePVMode()
        {
            if (this.pvmode.SelectedIndex == 0)
            {
                this.pvcm.Visibility = Visibility.Visible;
                this.pvcw.Visibility = Visibility.Hidden;
                this.pvccw.Visibility = Visibility.Hidden;
            }
            else
            {
                this.pvcm.Visibility = Visibility.Hidden;
                this.pvcw.Visibility = Visibility.Visible;
                this.pvccw.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The stop command runs on button release only if it can execute at that moment; otherwise
        /// the release is ignored.
        /// </summary>
        private void PVCM_Release(object sender, MouseButtonEventArgs e)
        {
            if (this.viewModel.PVVM.StopCWCommand.CanExecute(null))
            {
                this.viewModel.PVVM.StopCWCommand.Execute(null);
            }
        }

        private void OnBackToZeroImageChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                // A method number of 17, for example, gives the resource path Images/btz/17.png
                // inside the application package.
                image.UriSource = new Uri(string.Format("pack://application:,,,/Images/btz/{0}.png", this.viewModel.HMVM.BackToZeroMethodNumber));
                image.EndInit();
                this.backToZeroDiagram.Source = image;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.IO.IOException)
            {
                // When the diagram can't be loaded (no image for this method number), Source is
                // not assigned and the previous diagram stays. The method number is logged as the
                // message.
                Trace.WriteLine(this.viewModel.HMVM.BackToZeroMethodNumber, "文件未找到");
            }
        }
    }
}

/*
 * A WPF window lists object status entries from its view model. One command closes the window, and
 * another writes the list to a CSV file the user chooses.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;

using Microsoft.Win32;

using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// ObjectStatusView.xaml 的交互逻辑
    /// </summary>
    public partial class ObjectStatusView : Window
    {
        private readonly ObjectStatusViewModel viewModel;

        public ObjectStatusView()
        {
            InitializeComponent();
        }

        public ObjectStatusView(ObjectStatusViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();
            this.viewModel = viewModel;
            this.DataContext = viewModel;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Each row holds slave name, number, index as four hex digits, sub-index as two hex digits
        /// and status; index 0x6040 sub-index 0 gives "6040,00". Fields are written without
        /// quoting. Cancelling the dialog makes ShowDialog return false, so nothing is written. The
        /// file is overwritten because append is false.
        /// </summary>
        private void SaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "输入对象状态文件名称";
            dlg.Filter = "CSV文件|*.csv";

            if (dlg.ShowDialog().Value)
            {
                using (var writer = new StreamWriter(dlg.FileName, false, Encoding.Default))
                {
                    foreach (var item in viewModel.Objects)
                    {
                        writer.Write(item.SlaveName); writer.Write(",");
                        writer.Write(item.Number); writer.Write(",");
                        writer.Write(item.Item.Index.ToString("X4")); writer.Write(",");
                        writer.Write(item.Item.SubIndex.ToString("X2")); writer.Write(",");
                        writer.Write(item.Status); writer.WriteLine();
                    }
                }
            }
        }
    }
}

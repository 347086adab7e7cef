/*
 * A WPF editor for object dictionary entries pairs a tree of index ranges with a data grid of
 * entries, and both feed one shared filter. Tree selection and the search button write the filter
 * fields filterIndex/filterCount and filterSubIndex/filterSubCount, and
 * CollectionViewSource_Filter reads them for each row. Grid edits open as soon as the selection
 * moves, are refused on read-only rows, and text input is limited to decimal or 0x-prefixed hex.
 * Hex and digit keys jump to the next row whose index starts with that character, with
 * previousIndex and previousKey holding the search position between presses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Text.RegularExpressions;

using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// Interaction logic for ObjectDictionaryEditView.xaml
    /// </summary>
    public partial class ObjectDictionaryEditView : UserControl
    {
        /// <summary>
        /// Taken from the inherited DataContext in OnLoaded, so it stays null until the control has
        /// loaded.
        /// </summary>
        private ObjectDictionaryEditViewModel viewModel = null;

        /// <summary>
        /// filterIndex and filterCount give the first index and the number of indices accepted;
        /// filterCount 0 turns index filtering off, so every row is shown.
        /// </summary>
        private int filterIndex = 0;
        private int filterCount = 0;
        /// <summary>
        /// A sub-index range, used only while filterCount is not 0; filterSubCount 0 accepts every
        /// sub-index.
        /// </summary>
        private int filterSubIndex = 0;
        private int filterSubCount = 0;

        /// <summary>
        /// Row position of the last key-search hit; -1 lets the next search match row 0.
        /// </summary>
        private int previousIndex = 0;
        private Key previousKey = Key.None;

        public ObjectDictionaryEditView()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        public TreeView ObjectNavigation
        {
            get { return this.slaveNavigation; }
        }

        /// <summary>
        /// Columns are picked by position, so this depends on the column order declared in the
        /// XAML. Online mode shows columns 0 and 6, hides column 1 and titles column 5 "设定值";
        /// offline mode does the reverse and titles it "当前值". Only the tree's item template changes
        /// between the modes.
        /// </summary>
        public void UpdateColumns(bool online)
        {
           if(online)
            {
                dataGrid.Columns[0].Visibility = Visibility.Visible;
                dataGrid.Columns[1].Visibility = Visibility.Collapsed;
                dataGrid.Columns[5].Header = "设定值";
                dataGrid.Columns[6].Visibility = Visibility.Visible;
                slaveRoot.HeaderTemplate = this.FindResource("offlinetopheader") as DataTemplate;
                slaveRoot.ItemTemplate = this.FindResource("onlineheader") as DataTemplate;
            }
            else
            {
                dataGrid.Columns[0].Visibility = Visibility.Collapsed;
                dataGrid.Columns[1].Visibility = Visibility.Visible;
                dataGrid.Columns[5].Header = "当前值";
                dataGrid.Columns[6].Visibility = Visibility.Collapsed;
                slaveRoot.HeaderTemplate = this.FindResource("offlinetopheader") as DataTemplate;
                slaveRoot.ItemTemplate = this.FindResource("offlineheader") as DataTemplate;
            }
        }

        #region Event processing
       
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            viewModel = this.DataContext as ObjectDictionaryEditViewModel;
        }

        /// <summary>
        /// A row whose ObjectItemViewModel is read-only cancels the edit that
        /// DataGrid_SelectedCellsChanged starts, so system objects cannot be changed.
        /// </summary>
        private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // 禁编辑系统对象编辑
            ObjectItemViewModel model = e.Row.DataContext as ObjectItemViewModel;
            if (model != null)
                e.Cancel = model.IsReadOnly;
        }

        /// <summary>
        /// Moving the selection starts an edit right away, so one click puts a cell into edit mode.
        /// </summary>
        private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            dataGrid.BeginEdit();
        }

        /// <summary>
        /// Returns early when the view model is not set yet, because selection can change before
        /// OnLoaded.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (viewModel == null)
                return;

            // 取消数据编辑
            dataGrid.CancelEdit();

            TreeNode<ObjectIndexViewModel> model = e.NewValue as TreeNode<ObjectIndexViewModel>;
            if (model != null)
            {
                filterIndex = model.Item.Index;
                filterCount = model.Item.Count;

                // The current sub-index range is passed along, then cleared below, so a sub-index
                // filter from the search button applies only to this one update.
                viewModel.UpdateSlaveObjects(model.Item.Number, filterIndex, filterCount, filterSubIndex, filterSubCount);
            }

            filterSubIndex = 0;
            filterSubCount = 0;
        }

        /// <summary>
        /// For example, filterIndex 0x1600 and filterCount 4 accept indices 0x1600 through 0x1603.
        /// Items that are not ObjectItemViewModel keep the default Accepted value.
        /// </summary>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            ObjectItemViewModel model = e.Item as ObjectItemViewModel;
            if (model != null)
            {
                if (filterCount == 0)
                {
                    e.Accepted = true;
                }
                else
                {
                    if (filterSubCount == 0)
                    {
                        e.Accepted = (model.Item.Index >= filterIndex) && (model.Item.Index <= filterIndex + filterCount - 1);
                    }
                    else
                    {
                        e.Accepted = ((model.Item.Index >= filterIndex) && (model.Item.Index <= filterIndex + filterCount - 1) && (model.Item.SubIndex >= filterSubIndex) && (model.Item.SubIndex <= filterSubIndex + filterSubCount - 1));
                    }
                }
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Builds the text as it would read after the typed characters replace the selection,
            // so the whole result is checked and not just the new keystroke.
            string content = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text);

            // Partial entries such as a lone sign or "0x" are let through so the user can keep
            // typing; the patterns below would reject them.
            if (content == "-" || content == "+" || content == "0x" || content == "0X" || content == "0")
            {
                e.Handled = false;
                return;
            }

            string pattern;
            // With a 0x prefix only hex digits may follow, so "0x1G" is blocked; without it only
            // an optional sign and decimal digits pass, so "12a" is blocked.
            if (content.StartsWith("0x") || content.StartsWith("0X"))
                pattern = @"\A(0x|0X)?[\da-fA-F]+\z";
            else
                pattern = @"\A[-+]?\d+\z";
            
            Match m = Regex.Match(content, pattern);
            e.Handled = !m.Success;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down commit the row before the grid moves, so a value being typed is kept.
            if ((e.Key == Key.Up) || e.Key == Key.Down)
                dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }

        /// <summary>
        /// Both fields empty clears the index filter. An Index that is not hex leaves the filter
        /// unchanged. A SubIndex that is not hex filters on the whole index. For example, Index
        /// "0x6040" and SubIndex "1" accept only entry 0x6040:01.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // 当索引和子索引都为空时,显示所有关联对象
            if (string.IsNullOrEmpty(viewModel.Index) && string.IsNullOrEmpty(viewModel.SubIndex))
            {
                filterCount = 0;
                CollectionViewSource.GetDefaultView(dataGrid.ItemsSource).Refresh();
                return;
            }

            Regex regex = new Regex(@"^(0X|0x)?[0-9A-Fa-f]+$");
            if (!regex.IsMatch(viewModel.Index))
                return;

            if (!regex.IsMatch(viewModel.SubIndex))
            {
                filterIndex = ParseHex(viewModel.Index);
                filterCount = 1;
                filterSubIndex = 0;
                filterSubCount = 0;
            }
            else
            {
                filterIndex = ParseHex(viewModel.Index);
                filterCount = 1;
                filterSubIndex = ParseHex(viewModel.SubIndex);
                filterSubCount = 1;
            }

            CollectionViewSource.GetDefaultView(dataGrid.ItemsSource).Refresh();
        }

        /// <summary>
        /// int.Parse with HexNumber does not accept a prefix, so "0x" or "0X" is stripped first;
        /// "0x1A00" gives 6656.
        /// </summary>
        private static int ParseHex(string text)
        {
            if (text.StartsWith("0x") || text.StartsWith("0X"))
                text = text.Substring(2);
            return int.Parse(text, System.Globalization.NumberStyles.HexNumber);
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            if (checkbox != null)
            {
                TreeNode<ObjectIndexViewModel> model = checkbox.DataContext as TreeNode<ObjectIndexViewModel>;
                if (model != null)
                    viewModel.SelectObjectItem(model);
                // Resets the key search so the next key press starts again from row 0.
                previousIndex = -1;
            }

        }

        /// <summary>
        /// Selects and focuses the item on right-click, so a context action applies to the clicked
        /// node, and this also raises TreeView_SelectedItemChanged.
        /// </summary>
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            if (item != null)
            {
                item.IsSelected = true;
                item.Focus();
            }
        }

        /// <summary>
        /// Indices are written as unpadded uppercase hex, so index 0x1A00 becomes "1A00" and
        /// matches key 1. Pressing the same key again moves to the next match after previousIndex.
        /// Once the last match has been passed, further presses find nothing until another key is
        /// pressed or a checkbox is clicked.
        /// </summary>
        private void DataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D1 && e.Key <= Key.D9) || (e.Key >= Key.A && e.Key <= Key.F))
            {
                if (e.Key != previousKey)
                {
                    // -1, so a fresh search can find row 0.
                    previousIndex = -1;
                    previousKey = e.Key;
                }

                for (int i = 0; i < viewModel.ObjectItems.Count; i++)
                {
                    var str = viewModel.ObjectItems[i].Item.Index.ToString("X");
                    var tmp = KeyToString(e.Key);
                    if (str.StartsWith(tmp) && i > previousIndex)
                    {
                        previousIndex = i;
                        dataGrid.ScrollIntoView(viewModel.ObjectItems[i]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns "" for any other key; an empty prefix would match every index.
        /// </summary>
        private string KeyToString(Key key)
        {
            switch (key)
            {
                case Key.D0: return "0";
                case Key.D1: return "1";
                case Key.D2: return "2";
                case Key.D3: return "3";
                case Key.D4: return "4";
                case Key.D5: return "5";
                case Key.D6: return "6";
                case Key.D7: return "7";
                case Key.D8: return "8";
                case Key.D9: return "9";
                case Key.A: return "A";
                case Key.B: return "B";
                case Key.C: return "C";
                case Key.D: return "D";
                case Key.E: return "E";
                case Key.F: return "F";
                default: return "";
            }
        }

        #endregion
    }
}

/*
 * Collects a 32-bit FOE password typed as hexadecimal and returns it through Password with
 * DialogResult true. The text box gets focus when the window loads, typing stops at eight
 * characters, and input that cannot be parsed shows a warning and keeps the dialog open.
 */
namespace Evmenex.EtherCAT.Views
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FOEPasswordView.xaml
    /// </summary>
    public partial class FOEPasswordView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FOEPasswordView"/> class.
        /// </summary>
        public FOEPasswordView()
        {
            this.InitializeComponent();
            // Focus is set in Loaded rather than in the constructor because the text box can only
            // take focus once the window is shown.
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
        }

        /// <summary>
        /// Gets or sets 密码
        /// </summary>
        public uint Password { get; set; }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            passwordTB.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With an empty box the click does nothing: no warning is shown and the dialog
                // stays open.
                if (string.IsNullOrEmpty(this.passwordTB.Text))
                {
                    return;
                }

                // Parsed as base 16, so "1A2B" gives 6699 and "FFFFFFFF" gives 4294967295, the
                // largest value.
                this.Password = Convert.ToUInt32(this.passwordTB.Text, 16);
                this.DialogResult = true;
                this.Close();
            }
            catch (ArgumentException)
            {
                Operation.ShowWarning("Node Master Studio", "无法识别输入的密码");
            }
            catch (FormatException)
            {
                Operation.ShowWarning("Node Master Studio", "无法识别输入的密码");
            }
            catch (OverflowException)
            {
                Operation.ShowWarning("Node Master Studio", "无法识别输入的密码");
            }
        }

        private void passwordTB_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed characters are refused once eight are present, and eight hex digits are the
            // most a uint can hold.
            if (this.passwordTB.Text.Length >= 8)
            {
                e.Handled = true;
            }
        }
    }
}

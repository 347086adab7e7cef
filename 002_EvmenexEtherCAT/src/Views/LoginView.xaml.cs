/*
 * Login dialog that checks the typed user name and password through AppUser.Default. On load it
 * enables only the button that fits the current state: Login with the password field visible, or
 * Logout with the password field hidden. A failed login shows a message box and keeps the window
 * open, while a successful login or a logout closes it. Pressing Enter in the password box runs
 * the same login path as the button.
 */
namespace Evmenex.EtherCAT.Views
{
    using System.Windows;

    using Evmenex.EtherCAT.Models;

    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginView"/> class.
        /// </summary>
        public LoginView()
        {
            this.InitializeComponent();
        }

        private void OnLoginClick(object sender, RoutedEventArgs e)
        {
            // Only a false return from Login keeps the window open; a successful login closes it
            // straight away.
            if (!AppUser.Default.Login(this.userNameCtl.Text, this.passwordCtl.Password))
            {
                MessageBox.Show(
                    "登录失败！密码错误。",
                    "NodeMasterStudio",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return;
            }

            this.Close();
        }

        private void OnLogoutClick(object sender, RoutedEventArgs e)
        {
            // The logout clears the user through AppUser.Default before the window closes.
            AppUser.Default.Exit();
            this.Close();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            this.passwordCtl.Focus();
            if (AppUser.Default.IsLogin())
            {
                this.loginCtl.IsEnabled = false;
                this.logoutCtl.IsEnabled = true;
                this.passwordCtl.Visibility = Visibility.Hidden;
                this.passwordLable.Visibility = Visibility.Hidden;
            }
            else
            {
                this.loginCtl.IsEnabled = true;
                this.logoutCtl.IsEnabled = false;
                this.passwordCtl.Visibility = Visibility.Visible;
                this.passwordLable.Visibility = Visibility.Visible;
            }
        }

        private void OnPasswordKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Null event arguments are passed because OnLoginClick uses neither the sender nor
                // the arguments.
                this.OnLoginClick(this, null);
            }
        }
    }
}

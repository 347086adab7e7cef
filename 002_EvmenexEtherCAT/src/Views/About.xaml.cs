/*
 * Shows the About window with its own assembly's AssemblyName, including name and version, as its
 * DataContext.
 */
using System.Windows;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// About.xaml 的交互逻辑
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            this.DataContext = typeof(About).Assembly.GetName();
        }
    }
}

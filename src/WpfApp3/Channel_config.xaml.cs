using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for Channel_config.xaml
    /// </summary>
    public partial class Channel_config : UserControl
    {
        public Channel_config()
        {
            InitializeComponent();
        }
    }
}

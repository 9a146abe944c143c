using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Lists the rules of one preset (1-8) of a zone controller, and adds new ones
    /// </summary>
    public partial class nxc1rPresetEditor : UserControl
    {
        public int _preset;
        public RemoteUnit _c;

        public nxc1rPresetEditor(int presetId, RemoteUnit controller)
        {
            InitializeComponent();
            _preset = presetId;
            _c = controller;
        }

        public void init_preset()
        {
        }

        private void AddRule(object sender, RoutedEventArgs e)
        {
        }
    }
}

/*
 * Provides a filter selector for one channel of a remote unit. A user's selection is turned into a
 * command and put on the main window's command queue. updateSelector changes the selection from
 * code without sending anything, by clearing fireEvent while it works.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for ncx4filterControl.xaml
    /// </summary>
    public partial class ncx4filterControl : UserControl
    {
        public int _Channel;
        public RemoteUnit _r;
        public bool fireEvent = true;
        private MainWindow _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
        public ncx4filterControl(RemoteUnit r, int Channel, bool input, int value)
        {
            InitializeComponent();
            _r = r;
            _Channel = Channel;
            // The initial value is set before the handler is attached, so building the control
            // sends no command.
            filterSelect.SelectedIndex = value;
            filterSelect.SelectionChanged += SendCommand;
        }
        public void updateSelector(int val)
        {
            fireEvent = false;
            foreach (ComboBoxItem item in filterSelect.Items)
            {
                // Tags are matched as two-digit strings, so a value of 5 selects the item tagged
                // "05".
                if (item.Tag.ToString() == val.ToString("D2"))
                {
                    item.IsSelected = true;
                }
            }
            fireEvent = true;

        }
        private void SendCommand(object sender, RoutedEventArgs e)
        {
            if (fireEvent)
            {
                // For example, channel 2 with the tag "05" builds "SIF205".
                string cmd = "SIF" + _Channel.ToString() + ((ComboBoxItem)filterSelect.SelectedItem).Tag.ToString();

                _m.cmdQ.add2Q(_r, cmd, 0x08, 0, null);
            }
        }
    }
}

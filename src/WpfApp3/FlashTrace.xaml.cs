/*
 * A window whose restart button rewinds the main window's pic command sequence to index 0 and
 * sends that first command again. The main window is found once, in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for FlashTrace.xaml
    /// </summary>
    public partial class FlashTrace : Window
    {
        MainWindow _m;
        public FlashTrace()
        {
            InitializeComponent();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            }));
        }

        private void restart(object sender, RoutedEventArgs e)
        {
            _m.pic.commandIndex = 0;
            _m.pic.sendCommand(_m.pic.commandSequence[_m.pic.commandIndex]);
        }
    }
}

/*
 * Filter on/off widget that keeps its state in the public _state field. A click flips the field,
 * and channel_def_control sets it from device values.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfApp3;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for txtFilterBoxWidget.xaml
    /// </summary>
    public partial class txtFilterBoxWidget : UserControl
    {

        private RemoteUnit _r;

        private MainWindow _m;
        private channel_def_control _parent;
        public Boolean _state;

        public txtFilterBoxWidget(RemoteUnit r, channel_def_control parent)
        {
            InitializeComponent();
            _parent = parent;
            _r = r;
            // The first open MainWindow, or null if none is open.
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

        }

        public void set_prop_val(byte[] _data, string disp_fmt)
        {
            if (disp_fmt == "HEX8")
            {
                uint _val = _data[0];
            }
        }

        private void clickme(object sender, RoutedEventArgs e)
        {
                // Only the local flag changes here. No value is stored on the unit or sent.
                _state = !_state;
        }
    }

}

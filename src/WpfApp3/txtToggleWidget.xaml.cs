using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3 {
    /// <summary>
    /// Interaction logic for txtToggleWidget.xaml
    /// </summary>
    public partial class txtToggleWidget : UserControl {
        private RemoteUnit _r;
        private MainWindow _m;

        public txtToggleWidget(RemoteUnit r) {
            InitializeComponent();
            _r = r;
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

        }

        public void set_prop_val(byte[] _data, string disp_fmt) {
            //
            // This function is called by the RemoteUnit handlers - it updates the attached MainWindow Objects
            // in order to push the RemoteUnit data back into the content box.
            //

            if (_data[0] == 0) {
                ts.state = false;
            } else {
                ts.state = true;
            }
        }
    }
}

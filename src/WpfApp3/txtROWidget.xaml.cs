using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3 {
    /// <summary>
    /// Interaction logic for txtROWidget.xaml
    /// </summary>
    public partial class txtROWidget : UserControl {
        private RemoteUnit _r;
        private MainWindow _m;
        
        public txtROWidget(RemoteUnit r) {
            InitializeComponent();
            _r = r;
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
        }

        public void set_prop_val(byte[] _data, string disp_fmt) {
            //
            // This function is called by the RemoteUnit handlers - it updates the attached MainWindow Objects
            // in order to push the RemoteUnit data back into the content box.
            //

            switch (disp_fmt) {
                case "U8":
                    uint valu8 = _data[0];
                    txt.Text = valu8.ToString();
                    break;

                case "U16":
                    ushort valu16 = (ushort)_m.DU.danteGet16bitInt(0, _data);
                    txt.Text = valu16.ToString();
                    break;

                case "U32":
                    uint valu32 = (uint)_m.DU.danteGet32bitInt(0, _data);
                    txt.Text = valu32.ToString();
                    break;

                case "HEX32":
                    uint asc32x = (uint)_m.DU.danteGet32bitInt(0, _data);
                    txt.Text = "0x" + asc32x.ToString("X08");
                    break;

                case "ASCII":
                    string ascii = _m.DU.danteGetString(0, _data);
                    txt.Text = ascii;
                    break;

                default:
                    break;
            }
        }
    }
}

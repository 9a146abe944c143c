/*
 * Shows one RemoteUnit property in a combo box, either by selecting the matching item or by
 * writing decoded text, and uses the main window's DU helpers to decode multi-byte values.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3 {
    public partial class txtComboWidget : UserControl {
        private RemoteUnit _r;
        private MainWindow _m;

        public txtComboWidget(RemoteUnit r) {
            InitializeComponent();
            _r = r;
            // Finds the open MainWindow, whose DU decoders the U16, HEX32 and ASCII cases need.
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
        }

        public void set_prop_val(byte[] _data, string disp_fmt) {
            //
            // This function is called by the RemoteUnit handlers - it updates the attached MainWindow Objects
            // in order to push the RemoteUnit data back into the content box.
            //

            switch (disp_fmt) {
                case "U8":
                    int val = _data[0];
                    string val_string = val.ToString();
                    int idx = 0;

                    // find value in combo.items.
                    foreach (RuleEditor_2.r_ComboBoxItem item in txt.Items) {
                        // Items are matched by the string form of their Value, so a byte of 5
                        // selects the first item whose Value prints as "5". With no match, the
                        // selection stays as it was.
                        if (item.Value.ToString() == val_string) {
                            txt.SelectedIndex = idx;
                            break;
                        }
                        idx++;
                    }
                    break;

                case "U16":
                    ushort valu = (ushort)_m.DU.danteGet16bitInt(0, _data);
                    txt.Text = valu.ToString();
                    break;

                case "HEX32":
                    uint asc32x = (uint)_m.DU.danteGet32bitInt(0, _data);
                    // Prints eight upper-case hex digits, so 255 shows as 0x000000FF.
                    txt.Text = "0x" + asc32x.ToString("X08");
                    break;

                case "ASCII":
                    string ascii = _m.DU.danteGetString(0, _data);
                    txt.Text = ascii;
                    break;

                // An unknown format leaves the box unchanged.
                default:
                    break;
            }
        }

    }
}

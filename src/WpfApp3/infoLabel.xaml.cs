/*
 * A label/value row control. The constructor sets the element name, caption, value and tag, and
 * looks up the main window. set_prop_val can later replace the value with formatted raw bytes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfApp1;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for infoLabel.xaml
    /// </summary>
    public partial class infoLabel : UserControl
    {
        public object dat;
        public string dispFmt;
        public propertydefs _prop_def;
        MainWindow _m;        

        public infoLabel(string name, string label, object data, string tag)
        {           
            InitializeComponent();
            Name = name;
            rLabel.Content = label;
            rData.Content = data;
            rData.Tag = tag;
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();


        }

        /// <summary>
        /// Only "HEX32" changes the display, and any other format leaves it as it was. The 32-bit
        /// integer read from offset 0 by the main window's DU helper is shown as eight uppercase
        /// hex digits. For example, 255 gives "0x000000FF".
        /// </summary>
        public void set_prop_val(byte[] _data, string disp_fmt)
        {
            // convert data based on display format string
            if(disp_fmt == "HEX32")
            {
                uint _t = (uint) _m.DU.danteGet32bitInt(0,_data);
                this.rData.Content = "0x"+_t.ToString("X08");
            }
        }
    }
}

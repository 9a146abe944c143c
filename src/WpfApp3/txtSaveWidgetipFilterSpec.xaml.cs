/*
 * Shows one filter's type, q, center frequency and gain from the remote unit's filter table in
 * four textboxes, and packs them back into one 32-bit value. The constructor fills the boxes from
 * entry 0, set_prop_val refills them from the entry chosen by the first received byte, and get_val
 * and x_save_val_v1 pack whatever text the boxes hold at that moment.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for txtSaveWidgetipFilterSpec.xaml
    /// </summary>
    public partial class txtSaveWidgetipFilterSpec : UserControl
    {
        private RemoteUnit _r;

        public txtSaveWidgetipFilterSpec(RemoteUnit r)
        {
            InitializeComponent();

            _r = r;

            //initial states (defaults)
            this.txt_1.Text = this._r._filter_params[0]._type.ToString();
            this.txt_2.Text = this._r._filter_params[0]._q.ToString();
            this.txt_3.Text = this._r._filter_params[0]._center_freq.ToString();
            this.txt_4.Text = this._r._filter_params[0]._gain.ToString();

        }
        public void set_prop_val(byte[] val, string disp_fmt)
        {
            //set combobox and textboxes
            this._filter_name.SelectedIndex = this._r._filter_params[val[0]]._type - 1;  //type of 0 doesn't exist...so it is a value of 1 bigger than the position

            this.txt_1.Text = this._r._filter_params[val[0]]._type.ToString();
            this.txt_2.Text = this._r._filter_params[val[0]]._q.ToString();
            this.txt_3.Text = this._r._filter_params[val[0]]._center_freq.ToString();
            this.txt_4.Text = this._r._filter_params[val[0]]._gain.ToString();
        }
        public void x_save_val_v1(string v1_name)
        {
            uint tmp_v = 0;
            // Each box must parse as a byte (0-255) or Convert.ToByte throws; txt_1 becomes the
            // top byte, so 1, 2, 3, 4 packs to 0x01020304 = 16909060.
            tmp_v = (uint)((Convert.ToByte(txt_1.Text) << 24) | (Convert.ToByte(txt_2.Text) << 16) | (Convert.ToByte(txt_3.Text) << 8) | (Convert.ToByte(txt_4.Text) << 0));

            // The packed number is sent in decimal inside a SetVar command on the main window's
            // command queue.
            Application.Current.Windows.OfType<MainWindow>().FirstOrDefault().cmdQ.add2Q(this._r, "SetVar(" + v1_name + "=" + tmp_v.ToString() + ")", 1, 0, null);
        }

        public uint get_val()
        {
            uint tmp_v = 0;
            tmp_v = (uint)((Convert.ToByte(txt_1.Text) << 24) | (Convert.ToByte(txt_2.Text) << 16) | (Convert.ToByte(txt_3.Text) << 8) | (Convert.ToByte(txt_4.Text) << 0));

            return tmp_v;
        }
    }
}

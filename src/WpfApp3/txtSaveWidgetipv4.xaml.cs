/*
 * User control that edits an IPv4 value as four octet text boxes. It fills the boxes from incoming
 * bytes and packs them back into one UInt32, either returning it or queuing a SetVar command for
 * the bound RemoteUnit on the main window's command queue.
 */
using GalnoTor;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace WpfApp3
{
    public partial class txtSaveWidgetipv4 : UserControl
    {
        RemoteUnit _r;
        public txtSaveWidgetipv4(RemoteUnit r)
        {
            this.InitializeComponent();
            _r = r;
        }
        /// <summary>
        /// Expects val to hold at least four bytes, with element 0 going to the first box.
        /// </summary>
        public void set_prop_val(byte[] val, string disp_fmt)
        {
            txt_1.Text = val[0].ToString();
            txt_2.Text = val[1].ToString();
            txt_3.Text = val[2].ToString();
            txt_4.Text = val[3].ToString();
        }
        public void x_save_val_v1(string v1_name)
        {
            UInt32 tmp = 0;
            // The first box is the most significant byte, so 192,168,1,10 packs to 0xC0A8010A,
            // which is 3232235786.
            tmp |= (UInt32)(Convert.ToByte(txt_1.Text)<<24);
            tmp |= (UInt32)(Convert.ToByte(txt_2.Text)<<16);
            tmp |= (UInt32)(Convert.ToByte(txt_3.Text)<<8);
            tmp |= (UInt32)(Convert.ToByte(txt_4.Text));
            MainWindow _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _m.cmdQ.add2Q(_r, "SetVar(" + v1_name + "=" + tmp.ToString() + ")", 1, 0);
        }
        public UInt32 get_val()
        {
            UInt32 tmp = 0;
            tmp |= (UInt32)(Convert.ToByte(txt_1.Text)<<24);
            tmp |= (UInt32)(Convert.ToByte(txt_2.Text)<<16);
            tmp |= (UInt32)(Convert.ToByte(txt_3.Text)<<8);
            tmp |= (UInt32)(Convert.ToByte(txt_4.Text));
            return tmp;
        }
    }
}

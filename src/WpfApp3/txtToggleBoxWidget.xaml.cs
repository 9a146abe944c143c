/*
 * On/off widget shared by the phantom, compressor/limiter, polarity and output attenuation
 * controls. A click flips the switch, records 1 or 0 in the unit array that matches the parent's
 * type, at the parent's channel, and sends that value with the parent's command code.
 */
using GalnoTor;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfApp1;
using WpfApp3;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for txtToggleBoxWidget.xaml
    /// </summary>
    public partial class txtToggleBoxWidget : UserControl
    {

        private RemoteUnit _r;

        private MainWindow _m;
        private channel_def_control _parent;
        /// <summary>
        /// The last state set by a click, 1 or 0. It is 0 until the first click, and both send
        /// methods read it.
        /// </summary>
        int new_state; 
        public Boolean _state;

        public txtToggleBoxWidget(RemoteUnit r, channel_def_control parent)
        {
            InitializeComponent();
            _parent = parent;
            _r = r;
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            // Sets the switch's two ends and its spacer to 15 by 15.
            this.ts.leftGuy.Height = 15;
            this.ts.leftGuy.Width = 15;
            this.ts.rightGuy.Width = 15;
            this.ts.rightGuy.Height = 15;
            this.ts.spacer.Width = 15;
            this.ts.spacer.Height = 15;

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


            // The switch is flipped first so that new_state and the sent value show the state
            // after the click.
            this.ts.state = !this.ts.state;



            if (ts.state == true)
            {
                this.new_state = 1;
            }
            else
            {
                this.new_state = 0;
            }

            // A type not listed here stores nothing, but set_v2_value below still sends.
            switch (_parent._widget_type)
            {
                case "Phantom":
                    _r._p[_parent._prop_chan] = this.new_state;
                    break;
                case "Comp_Lim":
                    _r._limiter[_parent._prop_chan] = this.new_state;
                    break;
                case "Polarity":
                    _r._inverter[_parent._prop_chan] = this.new_state;
                    break;
                case "OutAtten":
                    _r._oa[_parent._prop_chan] = this.new_state;
                    break;
            }
            set_v2_value();

        }




        /// <summary>
        /// The same six-byte generic property write as the gain widget uses, under command 261,
        /// with new_state in byte 5.
        /// </summary>
        public void set_v2_property()
        {
            int final_sz = 6;

            byte[] payload = new byte[final_sz];

            rn_v2_packet_builder p2 = new rn_v2_packet_builder();

            p2.build_header();
            _r._m.DU.danteSet16bitInt(0, payload, _parent._prop_id); // PropId
            _r._m.DU.danteSet16bitInt(2, payload, (UInt16)final_sz);              // byte count remaining
            payload[4] = (Byte)_parent._prop_chan;
            payload[5] = (Byte)new_state;


            p2.add_cmd_frame(261, payload);
            {
                byte[] _final_buffer = new byte[p2._ptr];
                Array.Copy(p2._raw_cmd, 0, _final_buffer, 0, p2._ptr);
                mdnsListener _r2 = new mdnsListener(_r.ip, 18700, false, "");
                _r2.sendBytes(_final_buffer, _r.ip, 18700);
                _r2.Dispose();
                Console.WriteLine("Hey");
            }

        }

            /// <summary>
            /// The payload is the channel, then 0 or 1. For example, turning channel 3 on sends 3,
            /// 1.
            /// </summary>
            public void set_v2_value()
        {
            int final_sz = 2;

            byte[] payload = new byte[final_sz];

            rn_v2_packet_builder p2 = new rn_v2_packet_builder();

            p2.build_header();

            payload[0] = (Byte)_parent._prop_chan;
            payload[1] = (Byte)new_state;


            p2.add_cmd_frame(_parent._prop_ctl_set_cmd, payload);
            {
                byte[] _final_buffer = new byte[p2._ptr];
                Array.Copy(p2._raw_cmd, 0, _final_buffer, 0, p2._ptr);
                mdnsListener _r2 = new mdnsListener(_r.ip, 18700, false, "");
                _r2.sendBytes(_final_buffer, _r.ip, 18700);
                _r2.Dispose();
                Console.WriteLine("Hey");
            }

        }
    }

}

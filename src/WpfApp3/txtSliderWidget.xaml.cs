/*
 * Slider widget for channel levels and mix sends. When the user releases the thumb, it writes the
 * slider value into the unit's level or mix array and sends it in a command frame, picking the
 * path from the parent's type string. Values from the device set the slider without causing a
 * send.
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
    /// Interaction logic for txtSliderWidget.xaml
    /// </summary>
    public partial class txtSliderWidget : UserControl
    {

        private RemoteUnit _r;
        private MainWindow _m;
        private channel_def_control _parent;

        ushort _v2_cmd_code;

        public txtSliderWidget(RemoteUnit r, channel_def_control parent)
        {
            InitializeComponent();
            _r = r;
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
           this._parent = parent;
        }

        public void set_prop_val(byte[] _data, string disp_fmt)
        {
            // Only the first byte is used, and an empty array throws.
            uint _val = _data[0];
            this.s1.Value = _val;
        }

        /// <summary>
        /// DragCompleted fires once when the thumb is released, so a drag sends one packet rather
        /// than one for each movement.
        /// </summary>
        private void SendLevel(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (this._parent._widget_type == "MX_Input"){ 
                _v2_cmd_code = 0x308;
                set_v2_value_mx();
            }
            if (this._parent._widget_type == "Level")
            {

                _v2_cmd_code = 0x300;
                set_v2_value_lvl();
            }

        }

        public void set_v2_value_mx()
        {
            int final_sz = 3;

            byte[] payload = new byte[final_sz];

            rn_v2_packet_builder p2 = new rn_v2_packet_builder();

            p2.build_header();
            // The payload is mix instance, channel, value. For example, instance 2, channel 5 at
            // value 100.7 is sent as 2, 5, 100.
            payload[0] = (Byte)this._parent._prop_instance;
            payload[1] = (Byte)this._parent._prop_chan;
            payload[2] = (Byte)(int)this.s1.Value;
            // The mix array gets the byte after truncation, so it matches exactly what is sent.
            this._r._mix[this._parent._prop_instance,this._parent._prop_chan] = payload[2];

            p2.add_cmd_frame(0x308, payload);
            {
                byte[] _final_buffer = new byte[p2._ptr];
                Array.Copy(p2._raw_cmd, 0, _final_buffer, 0, p2._ptr);
                mdnsListener _r2 = new mdnsListener(_r.ip, 18700, false, "");
                _r2.sendBytes(_final_buffer, _r.ip, 18700);
                _r2.Dispose();
                Console.WriteLine("Hey");
            }
        }


        public void set_v2_value_lvl()
        {
            int final_sz = 2;

            byte[] payload = new byte[final_sz];

            rn_v2_packet_builder p2 = new rn_v2_packet_builder();

            p2.build_header();
            
            // Here the int is stored before the byte cast. A value above 255 stays whole in _l,
            // while only its low 8 bits are sent, such as 44 for 300.
            this._r._l[this._parent._prop_chan] = (int)this.s1.Value;
            payload[0] = (Byte)this._parent._prop_chan;
            payload[1] = (Byte)this._r._l[this._parent._prop_chan];


            p2.add_cmd_frame(0x300, payload);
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

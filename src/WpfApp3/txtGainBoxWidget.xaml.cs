/*
 * Gain widget. A popup list picks an index into a 19-step table, the label shows that step's dB
 * text, and the index is stored on the unit per channel and sent in a short command packet. Device
 * values go through channel_def_control, which reads the same table, so the table's order decides
 * which index each step is sent as.
 */
using GalnoTor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfApp1;
using WpfApp3;

namespace WpfApp3
{
    /// <summary>
    /// One gain step: the index sent on the wire and the label shown for it.
    /// </summary>
    public class gain_table
    {
        public int _index;
        public string _val;
        public gain_table(int index, string val) { 
            _index = index;
            _val = val;
        }
    }

    /// <summary>
    /// Interaction logic for txtGainBoxWidget.xaml
    /// </summary>
    public partial class txtGainBoxWidget : UserControl
    {

        private RemoteUnit _r;

        private MainWindow _m;


        private channel_def_control _parent;
        public List<gain_table> _gt = new List<gain_table>();


        public Boolean _state;

        private gain_selector _g; 

        public txtGainBoxWidget(RemoteUnit r, channel_def_control parent)
        {
            InitializeComponent();
            _parent = parent;
            _r = r;
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            // The popup is placed relative to this widget and starts closed. open_list opens and
            // closes it.
            _g = new gain_selector(this) { PlacementTarget = this, AllowsTransparency = false, IsOpen=false};
            build_gain_table();


        }

        /// <summary>
        /// Nineteen steps, index 0 to 18, with labels about 3.3 dB apart from 0 dB to +60.0 dB.
        /// Each index equals its list position, which select_cb and channel_def_control rely on.
        /// </summary>
        public void build_gain_table(){
            _gt.Add(new gain_table(0, "0 dB"));
            _gt.Add(new gain_table(1, "+3.3 dB"));
            _gt.Add(new gain_table(2, "+6.6 dB"));
            _gt.Add(new gain_table(3, "+10.0 dB"));
            _gt.Add(new gain_table(4, "+13.3 dB"));
            _gt.Add(new gain_table(5, "+16.6 dB"));
            _gt.Add(new gain_table(6, "+20.0 dB"));
            _gt.Add(new gain_table(7, "+23.3 dB"));
            _gt.Add(new gain_table(8, "+26.6 dB"));
            _gt.Add(new gain_table(9, "+30.0 dB"));
            _gt.Add(new gain_table(10, "+33.3 dB"));
            _gt.Add(new gain_table(11, "+36.6 dB"));
            _gt.Add(new gain_table(12, "+40.0 dB"));
            _gt.Add(new gain_table(13, "+43.3 dB"));
            _gt.Add(new gain_table(14, "+46.6 dB"));
            _gt.Add(new gain_table(15, "+50.0 dB"));
            _gt.Add(new gain_table(16, "+53.3 dB"));
            _gt.Add(new gain_table(17, "+56.6 dB"));
            _gt.Add(new gain_table(18, "+60.0 dB"));
        }

        public void set_prop_val(byte[] _data, string disp_fmt)
        {
            if (disp_fmt == "HEX8")
            {
                uint _val = _data[0];
            
            }
        }
        public void select_cb(string val)
        {
            // Example: "4" sets the label to "+13.3 dB", stores 4 in _r._g for this channel, and
            // sends the channel and 4. A value outside 0 to 18 throws before anything is stored.
            int _v = Convert.ToInt32(val);
            this.gain_select.Content = _gt[_v]._val;
            _r._g[_parent._prop_chan] = _v;
            set_v2_value();
        }

        private void open_list(object sender, RoutedEventArgs e)
        {
     
                if (_g.IsOpen) 
                { 
                    _g.IsOpen = false;
                } 
                else
                 { 
                    _g.IsOpen = true; 
                }
            
        }

        /// <summary>
        /// Sends the gain as a generic property write under command 261. Bytes 0-1 hold the
        /// property id, bytes 2-3 the payload length 6, byte 4 the channel and byte 5 the gain
        /// index.
        /// </summary>
        public void set_v2_property()
        {
            int final_sz = 6;

            byte[] payload = new byte[final_sz];

            rn_v2_packet_builder p2 = new rn_v2_packet_builder();

            p2.build_header();
            _r._m.DU.danteSet16bitInt(0, payload, _parent._prop_id); // PropId
            _r._m.DU.danteSet16bitInt(2, payload, (UInt16)final_sz);              // byte count remaining
            // The byte casts keep only the low 8 bits, so channel 256 would be sent as 0.
            payload[4] = (Byte)_parent._prop_chan;
            payload[5] = (Byte)_r._g[_parent._prop_chan];


            p2.add_cmd_frame(261, payload);
            {
                // Only the first _ptr bytes of the builder's buffer hold the packet, so only those
                // are copied and sent.
                byte[] _final_buffer = new byte[p2._ptr];
                Array.Copy(p2._raw_cmd, 0, _final_buffer, 0, p2._ptr);
                // Each send creates a new mdnsListener for the unit's address on port 18700 and
                // disposes it right after.
                mdnsListener _r2 = new mdnsListener(_r.ip, 18700, false, "");
                _r2.sendBytes(_final_buffer, _r.ip, 18700);
                _r2.Dispose();
                Console.WriteLine("Hey");
            }
          }

        /// <summary>
        /// The path select_cb uses: a two-byte payload of channel and gain index, sent under the
        /// command code held by the parent control.
        /// </summary>
        public void set_v2_value()
        {
            int final_sz = 2;

            byte[] payload = new byte[final_sz];

            rn_v2_packet_builder p2 = new rn_v2_packet_builder();

            p2.build_header();

            payload[0] = (Byte)_parent._prop_chan;
            payload[1] = (Byte)_r._g[_parent._prop_chan];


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

/*
 * Describes one device property: its model, id and instance, the widget type that renders it, and
 * the variable name and text formats used to exchange it. Values are decoded into the 128-byte
 * _data buffer by load_data_v1 or load_data_v2, and set_prop_val pushes that buffer to the widget
 * named by render_control. Writes go through set_value, which picks by _ver between byte commands
 * for button units, v1 SetVar text commands and a v2 UDP packet. The constructor sets neither len,
 * _ver nor _widget, so callers must set them before loading or sending.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WpfApp1;

namespace WpfApp3
{
    public class propertydefs
    {
        /// <summary>
        /// set_value sends nothing unless this is 0, 1 or 2.
        /// </summary>
        public int _ver;
        /// <summary>
        /// Fixed at 128 bytes, so len must not exceed 128.
        /// </summary>
        public byte[] _data = new byte[128];
        /// <summary>
        /// Number of bytes copied in load_data_v2 and sent by the v2 methods.
        /// </summary>
        public int len;
        public string model;
        public UInt16 prop_id;
        public UInt16 instance;
        public string render_control;
        public string label;
        public string att_panel;
        public string text_fmt_get;
        public string text_fmt_set;
        public string txt_fmt_v1_rx;
        public string v1_var_name;
        /// <summary>
        /// Must be an instance of the type named by render_control; the "as" casts below give null
        /// for any other type.
        /// </summary>
        public Object _widget;
        /// <summary>
        /// Leaves text_fmt_get null; only the set format and the v1 receive format are kept.
        /// </summary>
        public propertydefs(string _model, UInt16 _prop_id, UInt16 _instance, string _v1_var_name, string _render_control, string _label, string _att_panel, string _txt_fmt_set, string _txt_fmt_v1_rx)
        {
            model = _model;
            prop_id = _prop_id;
            render_control = _render_control;
            label = _label;
            att_panel = _att_panel;
            text_fmt_set = _txt_fmt_set;
            v1_var_name = _v1_var_name;
            txt_fmt_v1_rx = _txt_fmt_v1_rx;
            instance = _instance;
        }

        public void load_data_v2(byte[] _src, int _src_index)
        {
            // The buffer is cleared first so bytes from a longer earlier value do not remain past
            // len.
            Array.Clear(_data, 0, 128);
            Array.Copy(_src, _src_index, _data, 0, len);
            set_prop_val();
        }

        /// <summary>
        /// Decodes by txt_fmt_v1_rx; any other format leaves _data and the widget unchanged. For
        /// ASCII, GetBytes gives one byte per character, so _val.Length bytes are copied.
        /// </summary>
        public void load_data_v1(string _val)
        {
            if (txt_fmt_v1_rx == "ASCII")
            {
                Array.Clear(_data, 0, 128);
                Array.Copy(System.Text.Encoding.ASCII.GetBytes(_val), 0, _data, 0, _val.Length);
                set_prop_val();
            }
            if (txt_fmt_v1_rx == "HEX8")
            {
                Array.Clear(_data, 0, 128);
                MainWindow _m = (from window in Application.Current.Windows.OfType<MainWindow>() select window).FirstOrDefault();
                // HEX8, HEX16 and IPV4 all go through the same ConvertAsciiToHex call with no
                // padding.
                _m.pic.ConvertAsciiToHex(_val, _data);
                set_prop_val();
            }
            if (txt_fmt_v1_rx == "HEX16")
            {
                Array.Clear(_data, 0, 128);
                MainWindow _m = (from window in Application.Current.Windows.OfType<MainWindow>() select window).FirstOrDefault();
                _m.pic.ConvertAsciiToHex(_val, _data);
                set_prop_val();
            }
            if (txt_fmt_v1_rx == "HEX32")
            {
                Array.Clear(_data, 0, 128);
                MainWindow _m = (from window in Application.Current.Windows.OfType<MainWindow>() select window).FirstOrDefault();
                string hex = "00000000";
                int vlen = _val.Length;
                // Left-pads to eight hex digits before converting, so "1A2B" becomes "00001A2B".
                hex = hex.Substring(0, (hex.Length - vlen)) + _val;
                _m.pic.ConvertAsciiToHex(hex, _data);
                set_prop_val();
            }
            if (txt_fmt_v1_rx == "IPV4")
            {
                Array.Clear(_data, 0, 128);
                MainWindow _m = (from window in Application.Current.Windows.OfType<MainWindow>() select window).FirstOrDefault();
                _m.pic.ConvertAsciiToHex(_val, _data);
                set_prop_val();
            }



        }

        public void set_prop_val(byte[] _b)
        {
        }

        /// <summary>
        /// Pushes _data to the widget using text_fmt_set. Combo widgets always get "U8" instead.
        /// </summary>
        public void set_prop_val()
        {
            if (render_control == "txtSaveWidget") (_widget as txtSaveWidget).set_prop_val(_data, text_fmt_set);
            if (render_control == "txtSaveWidgetipv4") (_widget as txtSaveWidgetipv4).set_prop_val(_data, text_fmt_set);
            if (render_control == "txtSaveWidgetipFilterSpec") (_widget as txtSaveWidgetipFilterSpec).set_prop_val(_data, text_fmt_set);
            if (render_control == "txtToggleWidget") (_widget as txtToggleWidget).set_prop_val(_data, text_fmt_set);
            if (render_control == "txtROWidget") (_widget as txtROWidget).set_prop_val(_data, text_fmt_set);
            if (render_control == "txtROWidget") (_widget as txtROWidget).set_prop_val(_data, text_fmt_set);
            if (render_control == "txtComboWidget") (_widget as txtComboWidget).set_prop_val(_data, "U8");
        }

        public void get_prop_val()
        {
            if (render_control == "txtSaveWidget") return;
            if (render_control == "txtSaveWidgetipv4") return;
            if (render_control == "infoLabelToggle") return;
        }


        /// <summary>
        /// D-BTN44 units are queried with byte requests; every other model gets a text request such
        /// as "GetVar(ledDIM)".
        /// </summary>
        public void report_v1_value(RemoteUnit _r)
        {
            if (_r.model == "D-BTN44")
            {
                report_btn44_value(_r);
                return;
            }
            _r._m.cmdQ.add2Q(_r, "GetVar(" + this.v1_var_name + ")", 8, 80, null);

        }
        public void report_v2_value(RemoteUnit _r)
        {
        }

        /// <summary>
        /// Builds SetVar text from the widget. The save widget sends its text as typed. The ipv4
        /// widget sends its value as a decimal int and is queued with 1 and 0 instead of 8 and 80.
        /// The toggle flips its state first and then sends the new state as 1 or 0.
        /// </summary>
        public void set_v1_value(RemoteUnit _r)
        {
            if (render_control =="txtSaveWidget") _r._m.cmdQ.add2Q(_r, "SetVar(" + this.v1_var_name + "=" + (_widget as txtSaveWidget).txt.Text + ")", 8, 80, null);
            if (render_control =="txtSaveWidgetipv4")
            {
                int ip = (int)(_widget as txtSaveWidgetipv4).get_val();
                MainWindow _m = (from window in Application.Current.Windows.OfType<MainWindow>() select window).FirstOrDefault();
                _m.cmdQ.add2Q(_r, "SetVar(" + this.v1_var_name + "=" + ip.ToString() + ")", 1, 0, null);
        }
            if (render_control == "txtToggleWidget")
            {
                (_widget as txtToggleWidget).ts.state = !((_widget as txtToggleWidget).ts.state);
                if ((_widget as txtToggleWidget).ts.state) _r._m.cmdQ.add2Q(_r, "SetVar(" + this.v1_var_name + "=1)", 8, 80, null);
                else _r._m.cmdQ.add2Q(_r, "SetVar(" + this.v1_var_name + "=0)", 8, 80, null);
            }
        }

        public void set_v2_value(RemoteUnit _r) 
        {
            // Payload is a 16-bit prop_id, a 16-bit len and then len data bytes, so len 4 gives an
            // 8-byte payload.
            byte[] _cmd = new byte[4 + len];
            rn_v2_packet_builder _c = new rn_v2_packet_builder();

            _c.build_header();
            _r._m.DU.danteSet16bitInt(0, _cmd, prop_id);
            _r._m.DU.danteSet16bitInt(2, _cmd, (UInt16)len);
            Array.Copy(_data, 0, _cmd, 4, len);
            // Framed with id 261 (257 + 4); the packet is then cut to _ptr bytes and sent to the
            // unit on port 18700 through a listener that is disposed right after.
            _c.add_cmd_frame(257 + 4, _cmd);
            byte[] _raw_cmd = new byte[_c._ptr];
            Array.Copy(_c._raw_cmd, 0, _raw_cmd, 0, _c._ptr);
            GalnoTor.mdnsListener _mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            _mdns.sendBytes(_raw_cmd, _r.ip, 18700);
            _mdns.Dispose();
            Console.WriteLine("Hey");
        }
        
        /// <summary>
        /// Unlike set_v2_value, sends only the data bytes, framed with prop_id itself as the frame
        /// id.
        /// </summary>
        public void send_command_v2(RemoteUnit _r)
        {
            byte[] _cmd = new byte[len];
            rn_v2_packet_builder _c = new WpfApp1.rn_v2_packet_builder();

            _c.build_header();
            Array.Copy(_data, 0, _cmd, 0, len);
            _c.add_cmd_frame(prop_id, _cmd);
            byte[] _raw_cmd = new byte[_c._ptr];
            Array.Copy(_c._raw_cmd, 0, _raw_cmd, 0, _c._ptr);
            GalnoTor.mdnsListener _mdns = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            _mdns.sendBytes(_raw_cmd, _r.ip, 18700);
            _mdns.Dispose();
            Console.WriteLine("Hey");
        }

        public void set_value(RemoteUnit _r)
        {
            if (_ver == 0) { set_btn_44_value_kludge(_r); return; }
            if (_ver == 1) { set_v1_value(_r); return; }
            if (_ver == 2) { set_v2_value(_r); return; }
        }


        /// <summary>
        /// Fills byte 3 of the request from the variable name; btName and lockCode use the same
        /// value, and names not listed queue nothing.
        /// </summary>
        public void report_btn44_value(RemoteUnit _r)
        {
            byte[] _b = { 0x51, 0x44, 0x53, 0x00, 0x00 };
            if (this.v1_var_name == "ledDIM") { _b[3] = 1; _r._m.cmdQ.add2Q(_r, _b, 8, 80, null); return; }
            if (this.v1_var_name == "ledTO") { _b[3] = 2; _r._m.cmdQ.add2Q(_r, _b, 8, 80, null); return; }
            if (this.v1_var_name == "pairTO") { _b[3] = 3; _r._m.cmdQ.add2Q(_r, _b, 8, 80, null); return; }
            if (this.v1_var_name == "btName") { _b[3] = 0xfe; _r._m.cmdQ.add2Q(_r, _b, 8, 80, null); return; }
            if (this.v1_var_name == "lockCode") { _b[3] = 0xfe; _r._m.cmdQ.add2Q(_r, _b, 8, 80, null); return; }

        }

        /// <summary>
        /// Toggles flip their state first, and the new state picks byte 2: 7 or 8 for linkback, 9
        /// or 10 for pairMode.
        /// </summary>
        public void set_btn_44_value_kludge(RemoteUnit _r)
        {
            if (render_control == "txtToggleWidget")
            {
                byte[] _b = { 0x44, 0x53, 0x00, 0x00 };
                (_widget as txtToggleWidget).ts.state = !((_widget as txtToggleWidget).ts.state);
                if ((_widget as txtToggleWidget).ts.state)
                {
                    if (this.v1_var_name == "linkback") { _b[0] = 0x43; _b[1] = 0x42; _b[2] = 07; _r._m.cmdQ.add2Q(_r, _b, 8, 80, null); return; }
                    if (this.v1_var_name == "pairMode") { _b[0] = 0x43; _b[1] = 0x42; _b[2] = 09; _r._m.cmdQ.add2Q(_r, _b, 8, 80, null); return; }
                }
                else
                {

                    if (this.v1_var_name == "linkback") { _b[0] = 0x43; _b[1] = 0x42; _b[2] = 08; _r._m.cmdQ.add2Q(_r, _b, 8, 80, null); }
                    if (this.v1_var_name == "pairMode") { _b[0] = 0x43; _b[1] = 0x42; _b[2] = 10; _r._m.cmdQ.add2Q(_r, _b, 8, 80, null); }

                }
            }

            if (render_control == "txtSaveWidget")
            {
                byte[] _b = { 0x44, 0x53, 0x00, 0x00 };

                if (v1_var_name == "ledTO")
                {
                    _b[0] = 0x44; _b[1] = 0x53; _b[2] = 02;
                    // TryParse accepts only 0 to 255, so empty, non-numeric or larger text returns
                    // without sending; "30" puts 30 in byte 3.
                    if (!Byte.TryParse((_widget as txtSaveWidget).txt.Text, out _b[3])) return;
                    _r._m.cmdQ.add2Q(_r, _b, 8, 80, null); return;
                }
                if (v1_var_name == "ledDIM")
                {
                    _b[0] = 0x44; _b[1] = 0x53; _b[2] = 01;
                    if (!Byte.TryParse((_widget as txtSaveWidget).txt.Text, out _b[3])) return;
                    _r._m.cmdQ.add2Q(_r, _b, 8, 80, null); return;
                }
                if (v1_var_name == "pairTO")
                {
                    _b[0] = 0x44; _b[1] = 0x53; _b[2] = 03;
                    if (!Byte.TryParse((_widget as txtSaveWidget).txt.Text, out _b[3])) return;
                    _r._m.cmdQ.add2Q(_r, _b, 8, 80, null); return;
                }
                if (v1_var_name == "btName")
                {
                    // NUL characters are removed and the name is sent as text inside BTNAME{...}.
                    string _nm = "BTNAME{" + (_widget as txtSaveWidget).txt.Text.Replace("\0", "") + "}";
                    _r._m.cmdQ.add2Q(_r, _nm, 8, 80, null);
                    return;
                }
                if (v1_var_name == "pinCode")
                {
                    // The first up to four ASCII bytes of the text go into bytes 3 to 6, and
                    // shorter pins leave the rest zero; for example "12" fills bytes 3 and 4. This
                    // is queued with 70 rather than 80.
                    byte[] _b2 = new byte[7];
                    string _pin = (_widget as txtSaveWidget).txt.Text.Replace("\0", "");
                    _b2[0] = 0x43; _b2[1] = 0x42; _b2[2] = 11;
                    byte[] _tmpx = System.Text.Encoding.ASCII.GetBytes((_widget as txtSaveWidget).txt.Text);
                    int _cp = (_tmpx.Length < 4) ? _tmpx.Length : 4;
                    Buffer.BlockCopy(_tmpx, 0, _b2, 3, _cp);
                    _r._m.cmdQ.add2Q(_r, _b2, 8, 70, null);
                    return;
                }

            }

        }
    }
}

/*
 * Lets the user configure the zones of one remote unit. The constructor fills a device list with
 * units flagged as RN or Dante and subscribes to the unit's message, rn_v2 and config-name events.
 * It then queries zone state with rn_v2 packets sent directly to the unit's IP on port 18700.
 * Replies arrive on other threads and are marshalled to the UI with Dispatcher.BeginInvoke before
 * they update toggles and name boxes. Text commands such as DEVADD and DEVZONE go through the main
 * window's command queue, while zone selection, enable and name changes are sent as rn_v2 frames.
 */
using System;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;


namespace WpfApp3
{
    public partial class nvc2ConfigSettings : UserControl
    {

        /// <summary>
        /// Found among the open application windows; provides the unit list, flag checks,
        /// GetUnitByName and the command queue. A MainWindow must be open before this control is
        /// built.
        /// </summary>
        MainWindow _m;
        /// <summary>
        /// Unit being configured; its events feed this control and its ip is the target of every
        /// rn_v2 packet.
        /// </summary>
        RemoteUnit _r;


        public nvc2ConfigSettings(RemoteUnit r)
        {
            InitializeComponent();
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            _r = r;

            // Sorted by hostName so the list appears alphabetically; Text and Value both hold the
            // hostname, which save_device later resolves back to a unit with GetUnitByName.
            foreach (var u in _m.units.OrderBy(d => d.Value.hostName))
            {
                if (_m.DU.checkUnitFlag(u.Value, (ulong)MainWindow.device_flags.isRNDevice) || _m.DU.checkUnitFlag(u.Value, (ulong)MainWindow.device_flags.isDante))
                {
                    RuleEditor_2.r_ComboBoxItem i = new RuleEditor_2.r_ComboBoxItem();
                    i.Text = u.Value.hostName;
                    i.Value = u.Value.hostName;
                    dev_0.Items.Add(i);
                }
            }

            // unload detaches only msgReceived and v2Handler.
            _r.msgReceived += msgReceived;
            _r.rnV2Received += v2Handler;
            _r.configNamesUpdated += update_config_names;
            getDeviceState_v2();

            // Starting patterns are 0x03, 0x01 and 0x02, read-only; updateZoneTable restores the
            // same patterns.
            lvl_0_0_cs.enableButtons(0x03);
            lvl_0_0_cs.setBtnPattern(0x03);
            lvl_0_0_cs.read_only = true;

            lvl_0_1_cs.enableButtons(0x03);
            lvl_0_1_cs.setBtnPattern(0x01);
            lvl_0_1_cs.read_only = true;

            lvl_0_2_cs.enableButtons(0x03);
            lvl_0_2_cs.setBtnPattern(0x02);
            lvl_0_2_cs.read_only = true;

        }


        /// <summary>
        /// Sends three single-command packets (0x0503, 0x0501, 0x0507), each with a two-byte zero
        /// payload, over one listener that is disposed afterwards. The buffer is sized from the
        /// first packet and reused for the others.
        /// </summary>
        private void getDeviceState_v2()
        {

            var builder_rn_v2 = new WpfApp1.rn_v2_packet_builder();
            builder_rn_v2.build_header();
            byte[] v1 = new byte[2];
            builder_rn_v2.add_cmd_frame(0x0503, v1);

            byte[] buffer = new byte[builder_rn_v2._ptr];
            Array.Copy(builder_rn_v2._raw_cmd, 0, buffer, 0, builder_rn_v2._ptr);
            GalnoTor.mdnsListener raw_listener = new GalnoTor.mdnsListener(this._r.ip, 18700, false, "");
            raw_listener.sendBytes(buffer, this._r.ip, 18700);

            // build_header starts a new packet so each send carries only its own command.
            builder_rn_v2.build_header();

            builder_rn_v2.add_cmd_frame(0x0501, v1);
            Array.Copy(builder_rn_v2._raw_cmd, 0, buffer, 0, builder_rn_v2._ptr);
            raw_listener.sendBytes(buffer, this._r.ip, 18700);


            builder_rn_v2.build_header();
            builder_rn_v2.add_cmd_frame(0x0507, v1);
            Array.Copy(builder_rn_v2._raw_cmd, 0, buffer, 0, builder_rn_v2._ptr);
            raw_listener.sendBytes(buffer, this._r.ip, 18700);

            raw_listener.Dispose();

        }

        /// <summary>
        /// Copies the first four entries of _config_names into Z1–Z4 on the UI thread, so the list
        /// must hold at least four names.
        /// </summary>
        private void update_config_names(object s, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Z1_Name.Text = this._r._config_names[0];
                Z2_Name.Text = this._r._config_names[1];
                Z3_Name.Text = this._r._config_names[2];
                Z4_Name.Text = this._r._config_names[3];
            }));
        }




        /// <summary>
        /// Older query: the bytes 'D', 'S', 255 are queued for the unit with the arguments 1 and
        /// 470.
        /// </summary>
        private void getDeviceState()
        {
            byte[] b = new byte[] { (byte)'D', (byte)'S', (byte)255 };
            _m.cmdQ.add2Q(_r, b, 1, 470);
        }

        /// <summary>
        /// The clicked button's Tag is the editor slot. Each DEVZONE string is tag, zone digit and
        /// a four-digit hex pattern, for example tag "2" with pattern 0x0003 on zone 0 gives
        /// "200003".
        /// </summary>
        private void save_device(object sender, RoutedEventArgs e)
        {
            string zone_0, zone_1, zone_2, zone_3;

            string hostname = (dev_0.SelectedItem == null) ? "" : ((RuleEditor_2.r_ComboBoxItem)dev_0.SelectedItem).Value.ToString();
            string dev_state;
            string tagValue = (sender as System.Windows.Controls.Button).Tag.ToString();
            zone_0 = tagValue + "0" + this.lvl_0_0_cs.getBtnPattern().ToString("X4");
            zone_1 = tagValue + "1" + this.lvl_0_1_cs.getBtnPattern().ToString("X4");
            zone_2 = tagValue + "2" + this.lvl_0_2_cs.getBtnPattern().ToString("X4");
            zone_3 = tagValue + "3" + this.lvl_0_3_cs.getBtnPattern().ToString("X4");

            RemoteUnit d = _m.GetUnitByName(hostname);
            if (d != null)
            {
                // Format is {tag}{hostname}{mac without colons}; with no selection or an unknown
                // host the last two fields are "{ }".
                dev_state = "{" + tagValue + "}" + "{" + d.hostName + "}" + "{" + d.mac.Replace(":", "") + "}";
            }
            else
            {
                dev_state = "{" + tagValue + "}" + "{ }" + "{ }";
            }

            Console.WriteLine(dev_state);


            // Order is DEVADD first, then zones 0 to 3, with 40 ms pauses between enqueues on the
            // calling thread.
            _m.cmdQ.add2Q(_r, "DEVADD" + dev_state, 1, 70) ;
            Thread.Sleep(40);
            _m.cmdQ.add2Q(_r, "DEVZONE" + zone_0, 1, 70);
            Thread.Sleep(40);
            _m.cmdQ.add2Q(_r, "DEVZONE" + zone_1, 1, 70);
            Thread.Sleep(40);
            _m.cmdQ.add2Q(_r, "DEVZONE" + zone_2, 1, 70);
            Thread.Sleep(40);
            _m.cmdQ.add2Q(_r, "DEVZONE" + zone_3, 1, 70);
            Thread.Sleep(40);
        }


        /// <summary>
        /// Runs on the UI thread. For amp zones, the first message byte is the active zone, so all
        /// four toggles are cleared and only that one is set.
        /// </summary>
        private void v2Handler(object s, rn_v2_EventArgs e)
        {

            this.Dispatcher.BeginInvoke((Action)(() =>
           {
               switch (e.V2_Command)
               {
                   case (ushort)WpfApp1.rn_v2_cmd_type.cmd_get_device_amp_zones:
                       ushort zone_ = e.Message[0];
                       reset_zone_toggles();
                       set_zone_toggle(zone_);
                       break;
                   case (ushort)WpfApp1.rn_v2_cmd_type.cmd_get_all_zone_enable:
                       // Records are 6 bytes after a 4-byte part, so a V2_Length of 28 gives 4
                       // records. Byte 5 of each record is the enable flag, and indices above 3
                       // are ignored by set_zone_en_toggle.
                       int state_cnt = (e.V2_Length - 4) / 6;
                       for (int i = 0; i < state_cnt; i++)
                       {
                           ushort v = e.Message[i * 6 + 5];
                           set_zone_en_toggle((ushort)i, v);

                       }
                       break;
               }


           }));
        }



        /// <summary>
        /// Decodes the payload as UTF-8 on the event thread; only replies containing "ACKDEVZONE"
        /// reach updateZoneTable.
        /// </summary>
        private void msgReceived(object s, EventArgs e)
        {
            string status = System.Text.Encoding.UTF8.GetString(((GalnoTor.MessageEventArgs)e).Message);
            this.Dispatcher.BeginInvoke((Action)(() =>
           {
               if (status.Contains("ACKDEVZONE"))
               {
                   updateZoneTable(status);
               }

           }));
        }

        /// <summary>
        /// z_id 0–3 maps to Z1–Z4; any other id is ignored.
        /// </summary>
        public void updateZoneNames(ushort z_id, string a)
        {

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                switch (z_id)
                {
                    case 0:
                        Z1_Name.Text = a;
                        break;
                    case 1:
                        Z2_Name.Text = a;
                        break;
                    case 2:
                        Z3_Name.Text = a;
                        break;
                    case 3:
                        Z4_Name.Text = a;
                        break;
                }
            }));
        }
        /// <summary>
        /// Expects "ACKDEVZONE", one editor character and a colon, then "{host}{...}". For
        /// "ACKDEVZONE1:{abc}{0000}", editor_id is "1", reply_data is "{abc}{0000}", split[0] is
        /// "{abc" and the host is "abc". A reply shorter than 12 characters throws.
        /// </summary>
        private void updateZoneTable(string reply)
        {
            int i;
            bool j;
            RemoteUnit d = new RemoteUnit();
            string[] split;
            string reply_data, editor_id;
            reply_data = reply.Substring(12);
            editor_id = reply.Substring(10, 1);//editor number after "ACKDEVZONE"


            split = reply_data.Split('}');

            d = _m.GetUnitByName(split[0].Substring(1));
            var dev_is_RN9KAMP = _m.DU.checkUnitFlag(d, (ulong)MainWindow.device_flags.isRN9KAMP);

            if (d != null)
            {
                if (d.model == "RU-NMP44")
                {
                    i = 1;

                }
                else
                {
                    i = 1;

                    if (d.outChansAvailable == null)
                        j = true;
                    else
                        j = false;
                }
            }
            else
            {
                i = 1;

            }




            // Restores the three level controls to the constructor's starting patterns.
            lvl_0_0_cs.enableButtons(0x03);
            lvl_0_0_cs.setBtnPattern(0x03);
            lvl_0_1_cs.enableButtons(0x03);
            lvl_0_1_cs.setBtnPattern(0x01);
            lvl_0_2_cs.enableButtons(0x03);
            lvl_0_2_cs.setBtnPattern(0x02);



        }




        /// <summary>
        /// Only a value of exactly 1 turns a toggle on; zones outside 0–3 are ignored.
        /// </summary>
        private void set_zone_en_toggle(ushort zone, ushort val)
        {
            switch (zone)
            {
                case 0:
                    zone_en_0.state = (val == 1) ? true : false;
                    break;
                case 1:
                    zone_en_1.state = (val == 1) ? true : false;
                    break;
                case 2:
                    zone_en_2.state = (val == 1) ? true : false;
                    break;
                case 3:
                    zone_en_3.state = (val == 1) ? true : false;
                    break;
            }
        }
        /// <summary>
        /// Only ever sets a toggle on, so callers clear all four first to leave a single active
        /// zone.
        /// </summary>
        private void set_zone_toggle(ushort zone)
        {
            switch (zone)
            {
                case 0:
                    Z1_Toggle.state = true;
                    break;
                case 1:
                    Z2_Toggle.state = true;
                    break;
                case 2:
                    Z3_Toggle.state = true;
                    break;
                case 3:
                    Z4_Toggle.state = true;
                    break;
            }
        }
        private void reset_zone_toggles()
        {
            Z1_Toggle.state = false;
            Z2_Toggle.state = false;
            Z3_Toggle.state = false;
            Z4_Toggle.state = false;
        }



        /// <summary>
        /// Detaching stops the unit's events from calling into a control that is no longer shown.
        /// </summary>
        private void unload(object sender, RoutedEventArgs e)
        {
            _r.msgReceived -= msgReceived;
            _r.rnV2Received -= v2Handler;



        }
        /// <summary>
        /// Clears the zone toggles, queues the older "DS" query, then calls init_preset, whose body
        /// is empty.
        /// </summary>
        private void load(object sender, RoutedEventArgs e)
        {
            reset_zone_toggles();
            getDeviceState();
            init_preset();
        }


        /// <summary>
        /// Builds a fixed 264-byte "SetRule" packet that is zeroed first, so unused space stays
        /// zero. Offsets: 7-byte prefix, rule count 4 as two low-then-high bytes (to 9), config
        /// index (10), 16 composition bytes (26), rc count (28), then 32-byte name slots and
        /// two-byte commands, ending at 192.
        /// </summary>
        private void clk_bt_save_rule(object sender, RoutedEventArgs e)
        {

            int ptr = 0;

            UTF8Encoding encoding = new UTF8Encoding();

            byte[] buffer;
            byte[] prefix = Encoding.ASCII.GetBytes("SetRule");

            buffer = new byte[264];
            Array.Clear(buffer, 0, buffer.Length);


            Buffer.BlockCopy(prefix, 0, buffer, ptr, prefix.Length);
            ptr += prefix.Length;
            buffer[ptr++] = 0x04;//total rules
            buffer[ptr++] = 0x00;//low byte to total rules
            buffer[ptr++] = 4; // confg index
            for (int i = 0; i < 16; i++)
            {
                buffer[ptr++] = 0xEF; //composition
            }
            buffer[ptr++] = 0x00;
            buffer[ptr++] = 0x02;//rc count

            byte[] d = Encoding.ASCII.GetBytes("RU-NMP44-9a5cae");
            byte[] d1 = Encoding.ASCII.GetBytes("DD-BTN44-99c392");
            byte[] zoneH = Encoding.ASCII.GetBytes("Bluetooth L"); ;
            byte[] zoneH_1 = Encoding.ASCII.GetBytes("Bluetooth R");
            byte[] cmdH = { 0x00, 0x01 }; ;
            byte[] cmdH_1 = { 0x00, 0x02 };
            Buffer.BlockCopy(d, 0, buffer, ptr, d.Length);
            // Each ASCII name takes a 32-byte slot regardless of its length.
            ptr += 16 * 2;
            Buffer.BlockCopy(d1, 0, buffer, ptr, d1.Length);
            ptr += 16 * 2;

            Buffer.BlockCopy(cmdH, 0, buffer, ptr, cmdH.Length);
            ptr += 2;
            Buffer.BlockCopy(zoneH, 0, buffer, ptr, zoneH.Length);
            ptr += 16 * 2;
            Buffer.BlockCopy(d1, 0, buffer, ptr, d1.Length);
            ptr += 16 * 2;

            Buffer.BlockCopy(cmdH_1, 0, buffer, ptr, cmdH_1.Length);
            ptr += 2;
            Buffer.BlockCopy(zoneH_1, 0, buffer, ptr, zoneH_1.Length);
            ptr += 16 * 2;
            _m.cmdQ.add2Q(_r, buffer, 8, 70);

        }


        public void init_preset()
        {

        }

        /// <summary>
        /// The combo's Tag is the editor slot. A new selection builds a synthetic ACKDEVZONE reply
        /// with zero patterns, so it follows the same parsing path as a device reply. A null
        /// selection does nothing.
        /// </summary>
        private void do_form_update(object sender, SelectionChangedEventArgs e)
        {
            string a;
            string tagValue = (sender as System.Windows.Controls.ComboBox).Tag.ToString();

            var csi = (sender as System.Windows.Controls.ComboBox).SelectedItem;




            var v = (RuleEditor_2.r_ComboBoxItem)csi;

            if (v != null)
            {
                a = "ACKDEVZONE" + tagValue.ToString() + ":{" + v.Value + "}{0000}{0000}{0000}{0000}";
                updateZoneTable(a);
            }
        }


        /// <summary>
        /// One packet with four 0x0502 frames. Each 18-byte payload holds 0, the zone id 0–3, then
        /// up to 16 ASCII name bytes, zero-padded; "Lobby" fills bytes 2–6, and longer names are
        /// cut to 16.
        /// </summary>
        private void save_zone_names(object sender, RoutedEventArgs e)
        {
            WpfApp1.rn_v2_packet_builder builder_rn_v2 = new WpfApp1.rn_v2_packet_builder();
            builder_rn_v2.build_header();
            //ZONENAME:[z id, ][name chars]
            /// z_id = 0 for 1, z_id = 1 for 2, ect
            byte[] v = new byte[18];
            byte[] v1 = new byte[18];
            byte[] v2 = new byte[18];
            byte[] v3 = new byte[18];
            v[0] = 0;
            v[1] = 0;

            Array.Copy(Encoding.ASCII.GetBytes(Z1_Name.Text), 0, v, 2, (Z1_Name.Text.Length < 16) ? Z1_Name.Text.Length : 16);
            builder_rn_v2.add_cmd_frame(0x0502, v);

            v1[0] = 0;
            v1[1] = 1;

            Array.Copy(Encoding.ASCII.GetBytes(Z2_Name.Text), 0, v1, 2, (Z2_Name.Text.Length < 16) ? Z2_Name.Text.Length : 16);
            builder_rn_v2.add_cmd_frame(0x0502, v1);

            v2[0] = 0;
            v2[1] = 2;

            Array.Copy(Encoding.ASCII.GetBytes(Z3_Name.Text), 0, v2, 2, (Z3_Name.Text.Length < 16) ? Z3_Name.Text.Length : 16);
            builder_rn_v2.add_cmd_frame(0x0502, v2);

            v3[0] = 0;
            v3[1] = 3;

            Array.Copy(Encoding.ASCII.GetBytes(Z4_Name.Text), 0, v3, 2, (Z4_Name.Text.Length < 16) ? Z4_Name.Text.Length : 16);
            builder_rn_v2.add_cmd_frame(0x0502, v3);

            // Fixed 128-byte buffer; bytes past the built packet stay zero.
            byte[] buffer = new byte[2 * 64];
            Array.Copy(builder_rn_v2._raw_cmd, 0, buffer, 0, builder_rn_v2._ptr);


            GalnoTor.mdnsListener raw_listener = new GalnoTor.mdnsListener(this._r.ip, 18700, false, "");
            raw_listener.sendBytes(buffer, this._r.ip, 18700);
            raw_listener.Dispose();
        }



        /// <summary>
        /// Makes the clicked toggle the only active zone. Its Tag must parse as a byte zone index,
        /// which is sent in a 0x0500 frame with 0 and then a 0x0501 frame with 1, both in one
        /// packet.
        /// </summary>
        private void doZoneChange(object sender, RoutedEventArgs e)
        {
            var ts = sender as ToggleSwitch;
            reset_zone_toggles();
            ts.state = true;






            var builder_rn_v2 = new WpfApp1.rn_v2_packet_builder();
            builder_rn_v2.build_header();
            byte[] v = new byte[2] { Convert.ToByte(ts.Tag.ToString()), 0 };
            builder_rn_v2.add_cmd_frame(0x0500, v);
            v[1] = 1;
            builder_rn_v2.add_cmd_frame(0x0501, v);


            byte[] buffer = new byte[builder_rn_v2._ptr];
            Array.Copy(builder_rn_v2._raw_cmd, 0, buffer, 0, builder_rn_v2._ptr);
            GalnoTor.mdnsListener raw_listener = new GalnoTor.mdnsListener(this._r.ip, 18700, false, "");
            raw_listener.sendBytes(buffer, this._r.ip, 18700);
            raw_listener.Dispose();


        }

        /// <summary>
        /// Flips the toggle first, then sends 0x0506 with the zone index from the Tag and the new
        /// state as 1 or 0.
        /// </summary>
        private void doZoneEnChange(object sender, RoutedEventArgs e)
        {
            var ts = sender as ToggleSwitch;
            if (ts.state)
            {
                ts.state = false;
            }
            else
            {
                ts.state = true;
            }


            var builder_rn_v2 = new WpfApp1.rn_v2_packet_builder();
            builder_rn_v2.build_header();
            byte[] v = new byte[2] { Convert.ToByte(ts.Tag.ToString()), (byte)(ts.state ? 1 : 0) };

            builder_rn_v2.add_cmd_frame(0x0506, v);




            byte[] buffer = new byte[builder_rn_v2._ptr];
            Array.Copy(builder_rn_v2._raw_cmd, 0, buffer, 0, builder_rn_v2._ptr);
            GalnoTor.mdnsListener raw_listener = new GalnoTor.mdnsListener(this._r.ip, 18700, false, "");
            raw_listener.sendBytes(buffer, this._r.ip, 18700);
            raw_listener.Dispose();


        }










    }


}

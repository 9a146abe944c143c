/*
 * Drives a settings panel that assigns other network units to eight numbered slots of one remote
 * unit, with four 32-bit channel-button patterns per slot, and marks one of four zone toggles as
 * active. The panel talks to the unit in two ways. It builds binary frames with
 * rn_v2_packet_builder and sends them to port 18700 through a short-lived mdnsListener, and it
 * queues text commands through the main window's cmdQ. Replies come back through the unit's
 * rnV2Received, msgReceived and configNamesUpdated events, and each handler passes its work to the
 * UI dispatcher before it touches the dev_N drop-downs, the lvl_N_M_cs selectors or the zone name
 * and toggle controls. Both reply paths end in an updateZoneTable overload. Changing a drop-down
 * feeds a built text reply through the same string parser, so the screen is reset the same way.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using WpfApp1;
using WpfApp3;
using static WpfApp3.RuleEditor_2;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for ControlSettings.xaml
    /// </summary>
    public partial class ControlSettings : UserControl
    {
        /// <summary>
        /// The main window, found once in the constructor. Its units table, DU helpers, pic
        /// converter and cmdQ queue are used by nearly every method, so the panel expects a
        /// MainWindow to be open when it is built.
        /// </summary>
        MainWindow _m;
        /// <summary>
        /// The remote unit this panel configures. Its ip receives every binary packet, its events
        /// feed the reply handlers, and its model string decides whether b1 is visible on the
        /// selectors.
        /// </summary>
        RemoteUnit _r;

        /// <summary>
        /// Subscribes msgReceived first, then fills all eight slot drop-downs with the same item
        /// list, then subscribes the v2 and name events, and then asks the unit for its state.
        /// </summary>
        public ControlSettings(RemoteUnit r)
        {
            InitializeComponent();

            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _r = r;

            // The handler casts its event args to GalnoTor.MessageEventArgs to reach the raw
            // message bytes.
            _r.msgReceived += new EventHandler(msgReceived);

            // One placeholder item with an empty Value goes first in every drop-down. Index 0
            // therefore always means no unit, which both updateZoneTable overloads rely on when
            // they set SelectedIndex to 0.
            RuleEditor_2.r_ComboBoxItem idle_rule = new RuleEditor_2.r_ComboBoxItem();
            idle_rule.Text = "--Not Selected--";
            idle_rule.Value = "";

            // Every slot starts on the placeholder until a reply or a user choice changes it.
            this.dev_0.Items.Add(idle_rule);
            this.dev_0.SelectedIndex = 0;
            this.dev_1.Items.Add(idle_rule);
            this.dev_1.SelectedIndex = 0;
            this.dev_2.Items.Add(idle_rule);
            this.dev_2.SelectedIndex = 0;
            this.dev_3.Items.Add(idle_rule);
            this.dev_3.SelectedIndex = 0;
            this.dev_4.Items.Add(idle_rule);
            this.dev_4.SelectedIndex = 0;
            this.dev_5.Items.Add(idle_rule);
            this.dev_5.SelectedIndex = 0;
            this.dev_6.Items.Add(idle_rule);
            this.dev_6.SelectedIndex = 0;
            this.dev_7.Items.Add(idle_rule);
            this.dev_7.SelectedIndex = 0;

            // Candidates are ordered by host name, not by the user-supplied name that is shown.
            // Only units with the isRNDevice or isDante flag are listed.
            foreach (KeyValuePair<string, RemoteUnit> unit in _m.units.OrderBy(d => d.Value.hostName))
            {
                if (_m.DU.checkUnitFlag(unit.Value, (ulong)MainWindow.device_flags.isRNDevice) || _m.DU.checkUnitFlag(unit.Value, (ulong)MainWindow.device_flags.isDante))
                {
                    // Each item shows userSuppliedName but carries hostName as its Value. The save
                    // methods look units up by the shown text, while do_form_update passes the
                    // host name on. The same item object goes into all eight lists, so the lists
                    // always hold the same entries in the same order.
                    RuleEditor_2.r_ComboBoxItem unit_item = new RuleEditor_2.r_ComboBoxItem();
                    unit_item.Text = unit.Value.userSuppliedName;
                    unit_item.Value = unit.Value.hostName;
                    this.dev_0.Items.Add(unit_item);
                    this.dev_1.Items.Add(unit_item);
                    this.dev_2.Items.Add(unit_item);
                    this.dev_3.Items.Add(unit_item);
                    this.dev_4.Items.Add(unit_item);
                    this.dev_5.Items.Add(unit_item);
                    this.dev_6.Items.Add(unit_item);
                    this.dev_7.Items.Add(unit_item);
                }
            }


            // These handlers are attached before getDeviceState_v2 runs, so replies to its
            // requests find both the handlers and the filled drop-downs in place.
            _r.rnV2Received += v2Handler;
            _r.configNamesUpdated += update_config_names;

            // The state request is sent last, after every event handler is attached.
            getDeviceState_v2();
        }

        /// <summary>
        /// Sends three separate binary requests: 0x503, then 0x501, then 0x508. Each is a header
        /// plus one frame with a two-byte zero payload. Nothing is read here; answers arrive later
        /// through rnV2Received, and frames with command 0x8508 go to the binary updateZoneTable.
        /// </summary>
        private void getDeviceState_v2()
        {
            // A fresh builder is made for each call. build_header starts a packet, add_cmd_frame
            // appends a frame, and _ptr is used as the packet length when the bytes in _raw_cmd
            // are copied out.
            rn_v2_packet_builder rn_v2 = new rn_v2_packet_builder();
            rn_v2.build_header();
            byte[] msg = new byte[2];
            msg[0] = 0;
            msg[1] = 0;
            rn_v2.add_cmd_frame(0x503, msg);

            // The send buffer is sized from the first packet's _ptr and is reused for the second
            // and third packets, which are copied over it.
            byte[] buffer = new byte[rn_v2._ptr];
            Array.Copy(rn_v2._raw_cmd, 0, buffer, 0, rn_v2._ptr);


            // One listener bound to the unit's address and port 18700 carries all three sends and
            // is disposed once at the end.
            GalnoTor.mdnsListener raw_listener = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            raw_listener.sendBytes(buffer, _r.ip, 18700);



            rn_v2.build_header();
            msg[0] = 0;
            msg[1] = 0;
            rn_v2.add_cmd_frame(0x501, msg);

            Array.Copy(rn_v2._raw_cmd, 0, buffer, 0, rn_v2._ptr);

            raw_listener.sendBytes(buffer, _r.ip, 18700);



            rn_v2.build_header();
            rn_v2.add_cmd_frame(0x508, msg);

            Array.Copy(rn_v2._raw_cmd, 0, buffer, 0, rn_v2._ptr);

            raw_listener.sendBytes(buffer, _r.ip, 18700);

            raw_listener.Dispose();
        } 

        /// <summary>
        /// Queues three raw bytes for the unit through cmdQ instead of sending them directly; load
        /// calls it. Text that comes back through msgReceived and contains ACKDEVZONE is parsed by
        /// the string updateZoneTable.
        /// </summary>
        private void getDeviceState()
        {
            byte[] _b = new byte[3];
            _b[0] = 68;
            _b[1] = 83;
            _b[2] = 255;
            _m.cmdQ.add2Q(_r, _b, 1, 470, null);
        }

        /// <summary>
        /// Binary save for one slot. The clicked button's Tag is the slot digit "0" to "7". The
        /// method reads that slot's drop-down text and its four selectors and sends them as one
        /// 0x509 frame.
        /// </summary>
        private void save_device_v2(object sender, RoutedEventArgs e)
        {
            uint[] btn_state = new uint[4];

            string unit_name = "";
            String button = (sender as Button).Tag.ToString();

            btn_state[0] = lvl_0_0_cs.getBtnPattern();
            btn_state[1] = lvl_1_0_cs.getBtnPattern();
            btn_state[2] = lvl_2_0_cs.getBtnPattern();
            btn_state[3] = lvl_3_0_cs.getBtnPattern();
            

            switch (button)
            {
                case "0":
                    unit_name = dev_0.Text;

                    // Zone M of slot N is read from lvl_N_M_cs, and btn_state keeps zone order, so
                    // btn_state[0] ends up at payload offset 41 and btn_state[3] at offset 53.
                    btn_state[0] = lvl_0_0_cs.getBtnPattern();
                    btn_state[1] = lvl_0_1_cs.getBtnPattern();
                    btn_state[2] = lvl_0_2_cs.getBtnPattern();
                    btn_state[3] = lvl_0_3_cs.getBtnPattern();
                    break;

                case "1":
                    unit_name = dev_1.Text;

                    btn_state[0] = lvl_1_0_cs.getBtnPattern();
                    btn_state[1] = lvl_1_1_cs.getBtnPattern();
                    btn_state[2] = lvl_1_2_cs.getBtnPattern();
                    btn_state[3] = lvl_1_3_cs.getBtnPattern();
                    break;

                case "2":
                    unit_name = dev_2.Text;

                    btn_state[0] = lvl_2_0_cs.getBtnPattern();
                    btn_state[1] = lvl_2_1_cs.getBtnPattern();
                    btn_state[2] = lvl_2_2_cs.getBtnPattern();
                    btn_state[3] = lvl_2_3_cs.getBtnPattern();
                    break;

                case "3":
                    unit_name = dev_3.Text;

                    btn_state[0] = lvl_3_0_cs.getBtnPattern();
                    btn_state[1] = lvl_3_1_cs.getBtnPattern();
                    btn_state[2] = lvl_3_2_cs.getBtnPattern();
                    btn_state[3] = lvl_3_3_cs.getBtnPattern();
                    break;

                case "4":
                    unit_name = dev_4.Text;

                    btn_state[0] = lvl_4_0_cs.getBtnPattern();
                    btn_state[1] = lvl_4_1_cs.getBtnPattern();
                    btn_state[2] = lvl_4_2_cs.getBtnPattern();
                    btn_state[3] = lvl_4_3_cs.getBtnPattern();
                    break;

                case "5":
                    unit_name = dev_5.Text;

                    btn_state[0] = lvl_5_0_cs.getBtnPattern();
                    btn_state[1] = lvl_5_1_cs.getBtnPattern();
                    btn_state[2] = lvl_5_2_cs.getBtnPattern();
                    btn_state[3] = lvl_5_3_cs.getBtnPattern();
                    break;

                case "6":
                    unit_name = dev_6.Text;

                    btn_state[0] = lvl_6_0_cs.getBtnPattern();
                    btn_state[1] = lvl_6_1_cs.getBtnPattern();
                    btn_state[2] = lvl_6_2_cs.getBtnPattern();
                    btn_state[3] = lvl_6_3_cs.getBtnPattern();
                    break;

                case "7":
                    unit_name = dev_7.Text;

                    btn_state[0] = lvl_7_0_cs.getBtnPattern();
                    btn_state[1] = lvl_7_1_cs.getBtnPattern();
                    btn_state[2] = lvl_7_2_cs.getBtnPattern();
                    btn_state[3] = lvl_7_3_cs.getBtnPattern();
                    break;
            }

            // The lookup uses the user-supplied name, because that is the text the drop-downs
            // display.
            RemoteUnit _u = _m.GetUnitByAssignedName(unit_name);
            // "--Not Selected--" clears the slot: blank host name and MAC, as save_device sends them
            if (_u == null && unit_name != "--Not Selected--") return;

            rn_v2_packet_builder rn_v2 = new rn_v2_packet_builder();
            rn_v2.build_header();

            // The payload is 57 bytes: byte 0 is the slot number, the host name starts at offset 1
            // (32 bytes, up to 33), a 6-byte MAC sits at 33, and the four patterns follow at 41,
            // 45, 49 and 53, four bytes each. 53 + 4 = 57 is the exact end. For example, Tag "3"
            // gives payload[0] = 3.
            byte[] payload = new byte[57];
            payload[0] = (byte)Convert.ToInt16(button);


            _m.DU.danteSetString(1, payload, Encoding.ASCII.GetBytes(_u == null ? "" : _u.hostName));

            // Colons are stripped so that only hex digits reach ConvertAsciiToHex, which fills the
            // six-byte mac array. The MAC is then written in at offset 33 with the same
            // danteSetString call used for the host name.
            String tmp_mac = _u == null ? "" : _u.mac.Replace(":", "");
            byte[] mac = new byte[6];
            _m.pic.ConvertAsciiToHex(tmp_mac, mac);
            _m.DU.danteSetString(33, payload, mac);

            _m.DU.danteSet32bitInt(41, payload, btn_state[0]);
            _m.DU.danteSet32bitInt(45, payload, btn_state[1]);
            _m.DU.danteSet32bitInt(49, payload, btn_state[2]);
            _m.DU.danteSet32bitInt(53, payload, btn_state[3]);


            rn_v2.add_cmd_frame(0x509, payload);

            // The packet is copied into a buffer of exactly _ptr bytes and sent once to port
            // 18700; the listener is disposed right after.
            byte[] buffer = new byte[rn_v2._ptr];
            Array.Copy(rn_v2._raw_cmd, 0, buffer, 0, rn_v2._ptr);

            GalnoTor.mdnsListener raw_listener = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            raw_listener.sendBytes(buffer, _r.ip, 18700);
            raw_listener.Dispose();
        }


        /// <summary>
        /// Text-protocol save for one slot. It queues a DEVADD command that names the unit,
        /// followed by four DEVZONE commands, one per zone, all through cmdQ.
        /// </summary>
        private void save_device(object sender, RoutedEventArgs e)
        {
            string cmd_to_send_DevState;
            string cmd_to_send_DevZone_0;
            string cmd_to_send_DevZone_1;
            string cmd_to_send_DevZone_2;
            string cmd_to_send_DevZone_3;

            string unit_name = "";
            String button = (sender as Button).Tag.ToString();



            cmd_to_send_DevZone_0 = button + "0" + lvl_0_0_cs.getBtnPattern().ToString("X4");
            cmd_to_send_DevZone_1 = button + "1" + lvl_0_1_cs.getBtnPattern().ToString("X4");
            cmd_to_send_DevZone_2 = button + "2" + lvl_0_2_cs.getBtnPattern().ToString("X4");
            cmd_to_send_DevZone_3 = button + "3" + lvl_0_3_cs.getBtnPattern().ToString("X4");

            // Each DEVZONE body is the slot digit, the zone digit, then the pattern as at least
            // four upper-case hex digits. For example, slot "2", zone 1 and pattern 26 give
            // "21001A". A pattern above 0xFFFF prints more than four digits, because X4 sets only
            // a minimum width.
            switch (button)
            {
                case "0":
                    unit_name = dev_0.Text;
                    cmd_to_send_DevZone_0 = button + "0" + lvl_0_0_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_1 = button + "1" + lvl_0_1_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_2 = button + "2" + lvl_0_2_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_3 = button + "3" + lvl_0_3_cs.getBtnPattern().ToString("X4");
                    break;

                case "1":
                    unit_name = dev_1.Text;
                    cmd_to_send_DevZone_0 = button + "0" + lvl_1_0_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_1 = button + "1" + lvl_1_1_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_2 = button + "2" + lvl_1_2_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_3 = button + "3" + lvl_1_3_cs.getBtnPattern().ToString("X4");
                    break;

                case "2":
                    unit_name = dev_2.Text;
                    cmd_to_send_DevZone_0 = button + "0" + lvl_2_0_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_1 = button + "1" + lvl_2_1_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_2 = button + "2" + lvl_2_2_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_3 = button + "3" + lvl_2_3_cs.getBtnPattern().ToString("X4");
                    break;

                case "3":
                    unit_name = dev_3.Text;
                    cmd_to_send_DevZone_0 = button + "0" + lvl_3_0_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_1 = button + "1" + lvl_3_1_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_2 = button + "2" + lvl_3_2_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_3 = button + "3" + lvl_3_3_cs.getBtnPattern().ToString("X4");
                    break;
                    
                case "4":
                    unit_name = dev_4.Text;
                    cmd_to_send_DevZone_0 = button + "0" + lvl_4_0_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_1 = button + "1" + lvl_4_1_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_2 = button + "2" + lvl_4_2_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_3 = button + "3" + lvl_4_3_cs.getBtnPattern().ToString("X4");
                    break;

                case "5":
                    unit_name = dev_5.Text;
                    cmd_to_send_DevZone_0 = button + "0" + lvl_5_0_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_1 = button + "1" + lvl_5_1_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_2 = button + "2" + lvl_5_2_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_3 = button + "3" + lvl_5_3_cs.getBtnPattern().ToString("X4");
                    break;

                case "6":
                    unit_name = dev_6.Text;
                    cmd_to_send_DevZone_0 = button + "0" + lvl_6_0_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_1 = button + "1" + lvl_6_1_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_2 = button + "2" + lvl_6_2_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_3 = button + "3" + lvl_6_3_cs.getBtnPattern().ToString("X4");
                    break;

                case "7":
                    unit_name = dev_7.Text;
                    cmd_to_send_DevZone_0 = button + "0" + lvl_7_0_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_1 = button + "1" + lvl_7_1_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_2 = button + "2" + lvl_7_2_cs.getBtnPattern().ToString("X4");
                    cmd_to_send_DevZone_3 = button + "3" + lvl_7_3_cs.getBtnPattern().ToString("X4");
                    break;
            }


            RemoteUnit _u = _m.GetUnitByAssignedName(unit_name);
            if (_u == null)
            {
                _u = _m.GetUnitByAssignedName(unit_name);
            }

            // With a unit, DEVADD carries the slot, the host name and the colon-free MAC, each in
            // braces. With no unit, the host and MAC fields are single spaces: slot 2 gives "{2}{
            // }{ }".
            if (_u != null)
            {
                cmd_to_send_DevState = "{" + button + "}{" + _u.hostName + "}{" + _u.mac.Replace(":", "") + "}";
            }
            else
            {
                cmd_to_send_DevState = "{" + button + "}{ }{ }";
            }

            // The DEVADD body is also written to the console so it can be traced.
            Console.WriteLine(cmd_to_send_DevState);
            // DEVADD is queued first, then zones 0 to 3 in order. Each enqueue is followed by a 40
            // ms pause on the calling thread. In a click handler this holds the UI for about 200
            // ms in total.
            _m.cmdQ.add2Q(_r, "DEVADD" + cmd_to_send_DevState, 1, 70, null);
            System.Threading.Thread.Sleep(40);


            _m.cmdQ.add2Q(_r, "DEVZONE" + cmd_to_send_DevZone_0, 1, 70, null);
            System.Threading.Thread.Sleep(40);

            _m.cmdQ.add2Q(_r, "DEVZONE" + cmd_to_send_DevZone_1, 1, 70, null);
            System.Threading.Thread.Sleep(40);

            _m.cmdQ.add2Q(_r, "DEVZONE" + cmd_to_send_DevZone_2, 1, 70, null);
            System.Threading.Thread.Sleep(40);

            _m.cmdQ.add2Q(_r, "DEVZONE" + cmd_to_send_DevZone_3, 1, 70, null);
            System.Threading.Thread.Sleep(40);

        }

        /// <summary>
        /// Hands the work to the control's dispatcher, because WPF controls may only be touched
        /// from the thread that owns them. The event args stay captured until the queued action
        /// runs.
        /// </summary>
        private void v2Handler(object s, rn_v2_EventArgs e)
        {
            Dispatcher.BeginInvoke(
            new Action(() =>
            {
                switch (e.V2_Command)
                {
                    // The first message byte is the active zone index. All four toggles are
                    // cleared first, so a value of 0 to 3 leaves exactly one toggle on and any
                    // other value leaves none on.
                    case (ushort)rn_v2_cmd_type.cmd_get_device_amp_zones:
                        Byte zone = e.Message[0];
                        reset_zone_toggles();
                        set_zone_toggle(zone);
                        break;

                    // Frames with command 0x8508 carry slot records, which the binary parser
                    // spreads over the slot controls.
                    case 0x8508:
                        updateZoneTable(e.Message);
                        break;
                }

            }));
        }


        /// <summary>
        /// Copies the unit's first four config names into Z1_Name to Z4_Name on the dispatcher.
        /// _config_names must hold at least four entries when the action runs.
        /// </summary>
        private void update_config_names(object s, EventArgs e)
        {
            Dispatcher.BeginInvoke(
            new Action(() =>
            {
                Z1_Name.Text = _r._config_names[0];
                Z2_Name.Text = _r._config_names[1];
                Z3_Name.Text = _r._config_names[2];
                Z4_Name.Text = _r._config_names[3];
            })); 
        }


        /// <summary>
        /// Decodes the raw message as UTF-8 text before queuing the UI work, and ignores messages
        /// without ACKDEVZONE. The string parser reads fixed positions, so the text has to begin
        /// with ACKDEVZONE, with the slot digit at index 10.
        /// </summary>
        private void msgReceived(object s, EventArgs e)
        {
            String status = Encoding.UTF8.GetString((e as GalnoTor.MessageEventArgs).Message);

            Dispatcher.BeginInvoke(
            new Action(() =>
            {
                if (status.Contains("ACKDEVZONE"))
                {
                    updateZoneTable(status);
                }
            })); ;

        }

        /// <summary>
        /// Public way to set one zone name. z_id 0 to 3 picks Z1_Name to Z4_Name, and other values
        /// do nothing. The write is queued on the dispatcher, so the caller's thread does not
        /// matter.
        /// </summary>
        public void updateZoneNames(UInt16 z_id, String a)
        {
            Dispatcher.BeginInvoke(
            new Action(() =>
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
        /// Parses up to four 51-byte slot records: two leading bytes that ptr steps over, a
        /// one-byte slot id, a 32-byte host name, then four 32-bit patterns. Records start at 0,
        /// 51, 102 and 153. The loop stops early once ptr reaches the data length, but it checks
        /// this only at the start of a record. An empty array returns at once.
        /// </summary>
        private void updateZoneTable(byte[] d)
        {
            if (d.Length == 0) return;

            RemoteUnit x;
            Boolean _is_pc_output = false;
            uint total_rows = 0;
            UInt16 ptr = 0;
            UInt16 _id = 0;


            string _name;
            uint[] _btn_state = new uint[4];


            for (int i = 0; i < 4; i++)
            {
                if (ptr >= d.Length) break;

                _m.DU.danteGet16bitInt(ptr, d);
                ptr += 2;
                // The slot id is a single byte, so any value other than 0 or 1 goes to the default
                // branch.
                _id = d[ptr];
                ptr++;

                // The 32-byte name field is matched by host name through GetUnitByName, while the
                // save methods look units up by user-supplied name.
                _name = _m.DU.danteGetString(ptr, d);
                ptr += 32;

                // an empty or unknown unit leaves its slot at --not selected-- and the rest of the table is still read
                x = _m.GetUnitByName(_name);

                // The flag is reset for every record, so a unit with the isRN9KAMP flag in one
                // slot does not make b1 visible on later slots.
                _is_pc_output = false;
                if (_m.DU.checkUnitFlag(x, (ulong)MainWindow.device_flags.isRN9KAMP) )
                    _is_pc_output = true;

                // An unmatched host gives 0 rows, so enableButtons(0) is applied to that slot's
                // selectors. Otherwise each selector receives the unit's outChansAvailable.
                total_rows = (x == null) ? 0 : (uint)x.outChansAvailable;

                // The patterns are read in zone order 0 to 3, four bytes each, which moves ptr 16
                // bytes past the name field.
                _btn_state[0] = (uint)_m.DU.danteGet32bitInt(ptr, d);
                ptr += 4;
                _btn_state[1] = (uint)_m.DU.danteGet32bitInt(ptr, d);
                ptr += 4;
                _btn_state[2] = (uint)_m.DU.danteGet32bitInt(ptr, d);
                ptr += 4;
                _btn_state[3] = (uint)_m.DU.danteGet32bitInt(ptr, d);
                ptr += 4;


                // Slots 0 and 1 have their own named controls. The id is compared as a decimal
                // string, so byte 0 becomes "0".
                switch (_id.ToString())
                {
                    case "0":
                        if (String.IsNullOrEmpty(_name))
                        {
                            dev_0.SelectedIndex = 0; // if no unit match it to --not selected--
                        }
                        else
                        {
                            if (x != null)
                            {
                                dev_0.Text = x.userSuppliedName;
                            }
                            else
                            {
                                dev_0.SelectedIndex = 0; // if no unit match it to --not selected--
                            }
                        }


                        // b1 is shown only when the slot's unit has the isRN9KAMP flag and this
                        // panel's unit has the model string tested here. Otherwise it is set to
                        // Hidden, which keeps its space in the layout.
                        lvl_0_0_cs.setBtnPattern(_btn_state[0]);
                        lvl_0_0_cs.enableButtons(total_rows);
                        if (_is_pc_output && _r.model == "D-NMC1R")
                            lvl_0_0_cs.b1.Visibility = Visibility.Visible;
                        else
                            lvl_0_0_cs.b1.Visibility = Visibility.Hidden;


                        lvl_0_1_cs.enableButtons(total_rows);
                        lvl_0_1_cs.setBtnPattern(_btn_state[1]);
                        if (_is_pc_output && _r.model == "D-NMC1R")
                            lvl_0_1_cs.b1.Visibility = Visibility.Visible;
                        else
                            lvl_0_1_cs.b1.Visibility = Visibility.Hidden;

                        lvl_0_2_cs.setBtnPattern(_btn_state[2]);
                        lvl_0_2_cs.enableButtons(total_rows);
                        if (_is_pc_output && _r.model == "D-NMC1R")
                            lvl_0_2_cs.b1.Visibility = Visibility.Visible;
                        else
                            lvl_0_2_cs.b1.Visibility = Visibility.Hidden;

                        lvl_0_3_cs.setBtnPattern(_btn_state[3]);
                        lvl_0_3_cs.enableButtons(total_rows);
                        if (_is_pc_output && _r.model == "D-NMC1R")
                            lvl_0_3_cs.b1.Visibility = Visibility.Visible;
                        else
                            lvl_0_3_cs.b1.Visibility = Visibility.Hidden;

                        break;

                    case "1":
                        if (String.IsNullOrEmpty(_name))
                        {
                            dev_1.SelectedIndex = 0;
                        }
                        else
                        {
                            if (x != null)
                            {
                                dev_1.Text = x.userSuppliedName;
                            }
                            else
                            {
                                dev_1.SelectedIndex = 0;
                            }
                        }

                        lvl_1_0_cs.setBtnPattern(_btn_state[0]);
                        lvl_1_0_cs.enableButtons(total_rows);
                        if (_is_pc_output && _r.model == "D-NMC1R")
                            lvl_1_0_cs.b1.Visibility = Visibility.Visible;
                        else
                            lvl_1_0_cs.b1.Visibility = Visibility.Hidden;

                        lvl_1_1_cs.enableButtons(total_rows);
                        lvl_1_1_cs.setBtnPattern(_btn_state[1]);
                        if (_is_pc_output && _r.model == "D-NMC1R")
                            lvl_1_1_cs.b1.Visibility = Visibility.Visible;
                        else
                            lvl_1_1_cs.b1.Visibility = Visibility.Hidden;

                        lvl_1_2_cs.setBtnPattern(_btn_state[2]);
                        lvl_1_2_cs.enableButtons(total_rows);
                        if (_is_pc_output && _r.model == "D-NMC1R")
                            lvl_1_2_cs.b1.Visibility = Visibility.Visible;
                        else
                            lvl_1_2_cs.b1.Visibility = Visibility.Hidden;

                        lvl_1_3_cs.setBtnPattern(_btn_state[3]);
                        lvl_1_3_cs.enableButtons(total_rows);
                        if (_is_pc_output && _r.model == "D-NMC1R")
                            lvl_1_3_cs.b1.Visibility = Visibility.Visible;
                        else
                            lvl_1_3_cs.b1.Visibility = Visibility.Hidden;

                        break;

                    default:
                        // slots 2 to 7 are shown the same way on their own widgets
                        ComboBox dev = (ComboBox)FindName("dev_" + _id);
                        // An id with no dev_ control, such as 8 or above, makes FindName return
                        // null, and the record is left unused while the loop goes on to the next
                        // one.
                        if (dev == null) break;
                        if (x == null) dev.SelectedIndex = 0; else dev.Text = x.userSuppliedName;
                        // b walks zones 0 to 3, and each selector name is built like the named
                        // ones: slot 5, zone 2 gives "lvl_5_2_cs".
                        for (int b = 0; b < 4; b++)
                        {
                            ChannelSelector cs = (ChannelSelector)FindName("lvl_" + _id + "_" + b + "_cs");
                            cs.setBtnPattern(_btn_state[b]);
                            cs.enableButtons(total_rows);
                            cs.b1.Visibility = (_is_pc_output && _r.model == "D-NMC1R") ? Visibility.Visible : Visibility.Hidden;
                        }
                        break;
                }

             }

        }

        /// <summary>
        /// Parses one text reply of the form "ACKDEVZONE", slot digit, ":", then
        /// "{host}{p0}{p1}{p2}{p3}". It comes either from the unit or from do_form_update. For
        /// example, "ACKDEVZONE3:{hostA}{000F}{0000}{0000}{0000}" gives z = "3" and _d2[0] =
        /// "{hostA", and "000F" parses as hex 15.
        /// </summary>
        private void updateZoneTable(String a)
        {
            RemoteUnit x = new RemoteUnit();

            uint total_rows = 0;
            Boolean _is_pc_output = false;

            // Index 10 is the character after the ten letters of ACKDEVZONE, and Substring(12)
            // also skips the colon at index 11. Splitting on '}' leaves each field with its
            // leading '{', which Substring(1) strips, and adds an empty trailing entry.
            String _d1 = a.Substring(12);
            String z = a.Substring(10, 1);
            String[] _d2 = _d1.Split('}');
            x = _m.GetUnitByName(_d2[0].Substring(1));

            if (_m.DU.checkUnitFlag(x, (ulong)MainWindow.device_flags.isRN9KAMP))
            {
                _is_pc_output = true;
            }

            // A unit with the model named here gets a fixed 63 rows instead of its
            // outChansAvailable. When no unit matches, total_rows stays 0.
            if (x != null)
            {
                if (x.model == "RU-NMP44")
                {
                    total_rows = 63;
                }
                else
                {
                    total_rows = (uint)x.outChansAvailable;
                }
            }

            switch (z)
            {
                case "0":
                    // A host that is blank after Trim, such as "{ }", selects the placeholder. So
                    // does a named host that matches no known unit.
                    if (!String.IsNullOrEmpty(_d2[0].Substring(1).Trim()))
                    {
                        if (x != null)
                        {
                            dev_0.Text = x.userSuppliedName;
                        }
                        else
                        {
                            dev_0.SelectedIndex = 0; // if no unit match it to --not selected--
                        }
                    }
                    else
                    {
                        dev_0.SelectedIndex = 0;
                    }
                    
                    // The hex text is put into the lvl_N_M text box and parsed back from there, so
                    // the box shows exactly what was applied. Convert.ToUInt32 with base 16 throws
                    // on text that is not valid hex.
                    lvl_0_0.Text = _d2[1].Substring(1);
                    lvl_0_0_cs.setBtnPattern(Convert.ToUInt32(lvl_0_0.Text, 16));
                    lvl_0_0_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_0_0_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_0_0_cs.b1.Visibility = Visibility.Hidden;


                    lvl_0_1.Text = _d2[2].Substring(1);
                    lvl_0_1_cs.enableButtons(total_rows);
                    lvl_0_1_cs.setBtnPattern(Convert.ToUInt32(lvl_0_1.Text, 16));
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_0_1_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_0_1_cs.b1.Visibility = Visibility.Hidden;

                    lvl_0_2.Text = _d2[3].Substring(1);
                    lvl_0_2_cs.setBtnPattern(Convert.ToUInt32(lvl_0_2.Text, 16));
                    lvl_0_2_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_0_2_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_0_2_cs.b1.Visibility = Visibility.Hidden;

                    lvl_0_3.Text = _d2[4].Substring(1);
                    lvl_0_3_cs.setBtnPattern(Convert.ToUInt32(lvl_0_3.Text, 16));
                    lvl_0_3_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_0_3_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_0_3_cs.b1.Visibility = Visibility.Hidden;

                    break;

                case "1":
                    if (!String.IsNullOrEmpty(_d2[0].Substring(1).Trim()))
                    {
                        if (x != null)
                        {
                            dev_1.Text = x.userSuppliedName;
                        }
                        else
                        {
                            dev_1.SelectedIndex = 0; // if no unit match it to --not selected--
                        }
                    }
                    else
                    {
                        dev_1.SelectedIndex = 0;
                    }

                    lvl_1_0.Text = _d2[1].Substring(1);
                    lvl_1_0_cs.setBtnPattern(Convert.ToUInt32(lvl_1_0.Text, 16));
                    lvl_1_0_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_1_0_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_1_0_cs.b1.Visibility = Visibility.Hidden;


                    lvl_1_1.Text = _d2[2].Substring(1);
                    lvl_1_1_cs.setBtnPattern(Convert.ToUInt32(lvl_1_1.Text, 16));
                    lvl_1_1_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_1_1_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_1_1_cs.b1.Visibility = Visibility.Hidden;

                    lvl_1_2.Text = _d2[3].Substring(1);
                    lvl_1_2_cs.setBtnPattern(Convert.ToUInt32(lvl_1_2.Text, 16));
                    lvl_1_2_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_1_2_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_1_2_cs.b1.Visibility = Visibility.Hidden;

                    lvl_1_3.Text = _d2[4].Substring(1);
                    lvl_1_3_cs.setBtnPattern(Convert.ToUInt32(lvl_1_3.Text, 16));
                    lvl_1_3_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_1_3_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_1_3_cs.b1.Visibility = Visibility.Hidden;

                    break;

                // Slots 2 to 7 repeat the slot 0 steps on their own dev_N and lvl_N_M controls. A
                // z outside "0" to "7" changes nothing.
                case "2":
                    if (!String.IsNullOrEmpty(_d2[0].Substring(1).Trim()))
                    {
                        if (x != null)
                        {
                            dev_2.Text = x.userSuppliedName;
                        }
                        else
                        {
                            dev_2.SelectedIndex = 0; // if no unit match it to --not selected--
                        }
                    }
                    else
                    {
                        dev_2.SelectedIndex = 0;
                    }

                    lvl_2_0.Text = _d2[1].Substring(1);
                    lvl_2_0_cs.setBtnPattern(Convert.ToUInt32(lvl_2_0.Text, 16));
                    lvl_2_0_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_2_0_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_2_0_cs.b1.Visibility = Visibility.Hidden;


                    lvl_2_1.Text = _d2[2].Substring(1);
                    lvl_2_1_cs.setBtnPattern(Convert.ToUInt32(lvl_2_1.Text, 16));
                    lvl_2_1_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_2_1_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_2_1_cs.b1.Visibility = Visibility.Hidden;

                    lvl_2_2.Text = _d2[3].Substring(1);
                    lvl_2_2_cs.setBtnPattern(Convert.ToUInt32(lvl_2_2.Text, 16));
                    lvl_2_2_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_2_2_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_2_2_cs.b1.Visibility = Visibility.Hidden;

                    lvl_2_3.Text = _d2[4].Substring(1);
                    lvl_2_3_cs.setBtnPattern(Convert.ToUInt32(lvl_2_3.Text, 16));
                    lvl_2_3_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_2_3_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_2_3_cs.b1.Visibility = Visibility.Hidden;

                    break;

                case "3":
                    if (!String.IsNullOrEmpty(_d2[0].Substring(1).Trim()))
                    {
                        if (x != null)
                        {
                            dev_3.Text = x.userSuppliedName;
                        }
                        else
                        {
                            dev_3.SelectedIndex = 0; // if no unit match it to --not selected--
                        }

                    }
                    else
                    {
                        dev_3.SelectedIndex = 0;
                    }



                    lvl_3_0.Text = _d2[1].Substring(1);
                    lvl_3_0_cs.setBtnPattern(Convert.ToUInt32(lvl_3_0.Text, 16));
                    lvl_3_0_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_3_0_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_3_0_cs.b1.Visibility = Visibility.Hidden;


                    lvl_3_1.Text = _d2[2].Substring(1);
                    lvl_3_1_cs.setBtnPattern(Convert.ToUInt32(lvl_3_1.Text, 16));
                    lvl_3_1_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_3_1_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_3_1_cs.b1.Visibility = Visibility.Hidden;

                    lvl_3_2.Text = _d2[3].Substring(1);
                    lvl_3_2_cs.setBtnPattern(Convert.ToUInt32(lvl_3_2.Text, 16));
                    lvl_3_2_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_3_2_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_3_2_cs.b1.Visibility = Visibility.Hidden;

                    lvl_3_3.Text = _d2[4].Substring(1);
                    lvl_3_3_cs.setBtnPattern(Convert.ToUInt32(lvl_3_3.Text, 16));
                    lvl_3_3_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_3_3_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_3_3_cs.b1.Visibility = Visibility.Hidden;

                    break;

                case "4":
                    if (!String.IsNullOrEmpty(_d2[0].Substring(1).Trim()))
                    {
                        if (x != null)
                        {
                            dev_4.Text = x.userSuppliedName;
                        }
                        else
                        {
                            dev_4.SelectedIndex = 0; // if no unit match it to --not selected--
                        }

                    }
                    else
                    {
                        dev_4.SelectedIndex = 0;
                    }

                    lvl_4_0.Text = _d2[1].Substring(1);
                    lvl_4_0_cs.setBtnPattern(Convert.ToUInt32(lvl_4_0.Text, 16));
                    lvl_4_0_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_4_0_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_4_0_cs.b1.Visibility = Visibility.Hidden;


                    lvl_4_1.Text = _d2[2].Substring(1);
                    lvl_4_1_cs.setBtnPattern(Convert.ToUInt32(lvl_4_1.Text, 16));
                    lvl_4_1_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_4_1_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_4_1_cs.b1.Visibility = Visibility.Hidden;

                    lvl_4_2.Text = _d2[3].Substring(1);
                    lvl_4_2_cs.setBtnPattern(Convert.ToUInt32(lvl_4_2.Text, 16));
                    lvl_4_2_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_4_2_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_4_2_cs.b1.Visibility = Visibility.Hidden;

                    lvl_4_3.Text = _d2[4].Substring(1);
                    lvl_4_3_cs.setBtnPattern(Convert.ToUInt32(lvl_4_3.Text, 16));
                    lvl_4_3_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_4_3_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_4_3_cs.b1.Visibility = Visibility.Hidden;

                    break;

                case "5":
                    if (!String.IsNullOrEmpty(_d2[0].Substring(1).Trim()))
                    {
                        if (x != null)
                        {
                            dev_5.Text = x.userSuppliedName;
                        }
                        else
                        {
                            dev_5.SelectedIndex = 0; // if no unit match it to --not selected--
                        }

                    }
                    else
                    {
                        dev_5.SelectedIndex = 0;
                    }

                    lvl_5_0.Text = _d2[1].Substring(1);
                    lvl_5_0_cs.setBtnPattern(Convert.ToUInt32(lvl_5_0.Text, 16));
                    lvl_5_0_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_5_0_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_5_0_cs.b1.Visibility = Visibility.Hidden;

                    lvl_5_1.Text = _d2[2].Substring(1);
                    lvl_5_1_cs.setBtnPattern(Convert.ToUInt32(lvl_5_1.Text, 16));
                    lvl_5_1_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_5_1_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_5_1_cs.b1.Visibility = Visibility.Hidden;

                    lvl_5_2.Text = _d2[3].Substring(1);
                    lvl_5_2_cs.setBtnPattern(Convert.ToUInt32(lvl_5_2.Text, 16));
                    lvl_5_2_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_5_2_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_5_2_cs.b1.Visibility = Visibility.Hidden;

                    lvl_5_3.Text = _d2[4].Substring(1);
                    lvl_5_3_cs.setBtnPattern(Convert.ToUInt32(lvl_5_3.Text, 16));
                    lvl_5_3_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_5_3_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_5_3_cs.b1.Visibility = Visibility.Hidden;

                    break;

                case "6":

                    if (!String.IsNullOrEmpty(_d2[0].Substring(1).Trim()))
                    {
                        if (x != null)
                        {
                            dev_6.Text = x.userSuppliedName;
                        }
                        else
                        {
                            dev_6.SelectedIndex = 0; // if no unit match it to --not selected--
                        }

                    }
                    else
                    {
                        dev_6.SelectedIndex = 0;
                    }


                    lvl_6_0.Text = _d2[1].Substring(1);
                    lvl_6_0_cs.setBtnPattern(Convert.ToUInt32(lvl_6_0.Text, 16));
                    lvl_6_0_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_6_0_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_6_0_cs.b1.Visibility = Visibility.Hidden;


                    lvl_6_1.Text = _d2[2].Substring(1);
                    lvl_6_1_cs.setBtnPattern(Convert.ToUInt32(lvl_6_1.Text, 16));
                    lvl_6_1_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_6_1_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_6_1_cs.b1.Visibility = Visibility.Hidden;

                    lvl_6_2.Text = _d2[3].Substring(1);
                    lvl_6_2_cs.setBtnPattern(Convert.ToUInt32(lvl_6_2.Text, 16));
                    lvl_6_2_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_6_2_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_6_2_cs.b1.Visibility = Visibility.Hidden;

                    lvl_6_3.Text = _d2[4].Substring(1);
                    lvl_6_3_cs.setBtnPattern(Convert.ToUInt32(lvl_6_3.Text, 16));
                    lvl_6_3_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_6_3_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_6_3_cs.b1.Visibility = Visibility.Hidden;

                    break;

                case "7":
                    if (!String.IsNullOrEmpty(_d2[0].Substring(1).Trim()))
                    {
                        if (x != null)
                        {
                            dev_7.Text = x.userSuppliedName;
                        }
                        else
                        {
                            dev_7.SelectedIndex = 0; // if no unit match it to --not selected--
                        }

                    }
                    else
                    {
                        dev_7.SelectedIndex = 0;
                    }

                    lvl_7_0.Text = _d2[1].Substring(1);
                    lvl_7_0_cs.setBtnPattern(Convert.ToUInt32(lvl_7_0.Text, 16));
                    lvl_7_0_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_7_0_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_7_0_cs.b1.Visibility = Visibility.Hidden;


                    lvl_7_1.Text = _d2[2].Substring(1);
                    lvl_7_1_cs.setBtnPattern(Convert.ToUInt32(lvl_7_1.Text, 16));
                    lvl_7_1_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_7_1_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_7_1_cs.b1.Visibility = Visibility.Hidden;

                    lvl_7_2.Text = _d2[3].Substring(1);
                    lvl_7_2_cs.setBtnPattern(Convert.ToUInt32(lvl_7_2.Text, 16));
                    lvl_7_2_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_7_2_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_7_2_cs.b1.Visibility = Visibility.Hidden;

                    lvl_7_3.Text = _d2[4].Substring(1);
                    lvl_7_3_cs.setBtnPattern(Convert.ToUInt32(lvl_7_3.Text, 16));
                    lvl_7_3_cs.enableButtons(total_rows);
                    if (_is_pc_output && _r.model == "D-NMC1R")
                        lvl_7_3_cs.b1.Visibility = Visibility.Visible;
                    else
                        lvl_7_3_cs.b1.Visibility = Visibility.Hidden;

                    break;

            }

        }


        /// <summary>
        /// Switches zones from a toggle click. The toggle's Tag holds the zone index, and the
        /// screen is updated before the packet goes out, without waiting for the unit. One packet
        /// carries two frames, 0x500 and then 0x501, each starting with the zone byte.
        /// </summary>
        private void doZoneChange(object sender, RoutedEventArgs e)
        {
            ToggleSwitch t = sender as ToggleSwitch;

            reset_zone_toggles();
            t.state = true;

            rn_v2_packet_builder rn_v2 = new rn_v2_packet_builder();
            rn_v2.build_header();
            byte[] msg = new byte[2];
            // Convert.ToByte throws if the Tag is not a whole number from 0 to 255.
            msg[0] = Convert.ToByte(t.Tag.ToString());
            msg[1] = 0;
            rn_v2.add_cmd_frame(0x500, msg);
            // The second byte is set to 1 only after the 0x500 frame has been added.
            msg[1] = 1;
            rn_v2.add_cmd_frame(0x501, msg);

            byte[] buffer = new byte[rn_v2._ptr];
            Array.Copy(rn_v2._raw_cmd, 0, buffer, 0, rn_v2._ptr);


            GalnoTor.mdnsListener raw_listener = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            raw_listener.sendBytes(buffer, _r.ip, 18700);
            raw_listener.Dispose();

        }

        /// <summary>
        /// Maps zone 0 to 3 onto Z1_Toggle to Z4_Toggle; any other value sets none. Nothing is
        /// cleared here, so callers run reset_zone_toggles first.
        /// </summary>
        private void set_zone_toggle(UInt16 zone)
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

        /// <summary>
        /// Clears all four zone toggles; it runs before one is set, both on a zone reply and on a
        /// click.
        /// </summary>
        private void reset_zone_toggles()
        {
            Z1_Toggle.state = false;
            Z2_Toggle.state = false;
            Z3_Toggle.state = false;
            Z4_Toggle.state = false;
        }

        /// <summary>
        /// Detaches the msgReceived and v2Handler handlers when the control unloads, so a unit that
        /// outlives this panel stops calling into it.
        /// </summary>
        private void unload(object sender, RoutedEventArgs e)
        {
            _r.msgReceived -= msgReceived;
            _r.rnV2Received -= v2Handler;

        }

        /// <summary>
        /// On load the toggles start cleared until a zone reply sets one. The text-protocol state
        /// request is queued in addition to the binary ones the constructor sends.
        /// </summary>
        private void load(object sender, RoutedEventArgs e)
        {
            reset_zone_toggles();

            getDeviceState();
            init_preset();
        }

        /// <summary>
        /// Builds a SetRule command in a zero-filled 264-byte buffer and queues the whole buffer
        /// through cmdQ. The name takes 7 bytes, then come three bytes, 16 trigger bytes, a
        /// two-byte count, and a 32-byte host field at offset 28. Each action set then adds a
        /// 32-byte device field, two button bytes and a 32-byte label, ending at offset 192.
        /// </summary>
        private void clk_bt_save_rule(object sender, RoutedEventArgs e)
        {
            int x = 0;
            UTF8Encoding encoding = new UTF8Encoding();

            byte[] nameBuffer = Encoding.ASCII.GetBytes("SetRule");

            byte[] buffer = new byte[264];
            Array.Clear(buffer, 0, buffer.Length);

            Buffer.BlockCopy(nameBuffer, 0, buffer, x, nameBuffer.Length);
            x += nameBuffer.Length;

            buffer[x++] = 4; // button 4
            buffer[x++] = 0; // button 4
            buffer[x++] = 4; // button 4

            for (int i = 0; i < 16; i++)
            {
                buffer[x++] = 239; //trigger 
            }

            buffer[x++] = 0;
            buffer[x++] = 2; // 2 action sets

            byte[] rule_host = Encoding.ASCII.GetBytes("RU-NMP44-9a5cae");
            byte[] device_0 = Encoding.ASCII.GetBytes("DD-BTN44-99c392");
            byte[] device_1 = Encoding.ASCII.GetBytes("DD-BTN44-99c392");
            byte[] chan_label_0 = Encoding.ASCII.GetBytes("Bluetooth L");
            byte[] chan_label_1 = Encoding.ASCII.GetBytes("Bluetooth R");

            byte[] btn_0 = { 0, 1 };
            byte[] btn_1 = { 0, 2 };

            // Each text field moves x a full 32 bytes whatever its length, so shorter names are
            // followed by zeros from the cleared buffer.
            Buffer.BlockCopy(rule_host, 0, buffer, x, rule_host.Length);
            x += 32;
            Buffer.BlockCopy(device_0, 0, buffer, x, device_0.Length);
            x += 32;
            Buffer.BlockCopy(btn_0, 0, buffer, x, btn_0.Length);
            x += 2;
            Buffer.BlockCopy(chan_label_0, 0, buffer, x, chan_label_0.Length);
            x += 32;
            Buffer.BlockCopy(device_1, 0, buffer, x, device_1.Length);
            x += 32;
            Buffer.BlockCopy(btn_1, 0, buffer, x, btn_1.Length);
            x += 2;

            Buffer.BlockCopy(chan_label_1, 0, buffer, x, chan_label_1.Length);
            x += 32;
            _m.cmdQ.add2Q(_r, buffer, 8, 70, null);
        }

        public void init_preset()
        {
        }
            
        /// <summary>
        /// The drop-down's Tag is the slot digit. The method builds an ACKDEVZONE text with the
        /// chosen item's Value as the host and all four patterns set to 0000, then runs it through
        /// the string parser. That resets the slot's selectors to 0 and enables buttons for the new
        /// unit's channel count.
        /// </summary>
        private void do_form_update(object sender, SelectionChangedEventArgs e)
        {
            // this gets fired whenever any of the drop boxs are changed.

            string button;
            string raw_cmd;
            button = (sender as ComboBox).Tag.ToString();

          
            r_ComboBoxItem device = (r_ComboBoxItem)((sender as ComboBox).SelectedItem);
            // With no selection there is no item, and nothing is reset. Choosing the placeholder
            // on slot 4 builds "ACKDEVZONE4:{}{0000}{0000}{0000}{0000}", whose blank host sends
            // that slot back to index 0.
            if (device != null)
            {
                raw_cmd = "ACKDEVZONE" + button.ToString() + ":{" + device.Value + "}{0000}{0000}{0000}{0000}";

                updateZoneTable(raw_cmd);
            }

        }


        /// <summary>
        /// Sends all four zone names in one packet as four 0x502 frames of 18 bytes each. Byte 0 is
        /// 0, byte 1 is the zone index 0 to 3, and bytes 2 to 17 hold up to 16 ASCII name bytes
        /// with zero padding. For example, "Patio" fills bytes 2 to 6 and leaves 7 to 17 zero, and
        /// a 20-character name is cut after 16.
        /// </summary>
        private void save_zone_names(object sender, RoutedEventArgs e)
        {
            rn_v2_packet_builder rn_v2 = new rn_v2_packet_builder();
            rn_v2.build_header();
            
            byte[] _b = new byte[18];
            byte[] _c = new byte[18];
            byte[] _d = new byte[18];
            byte[] _f = new byte[18];

            _b[0] = 0;
            _b[1] = 0;
            // The copy length is the text length capped at 16. ASCII encoding gives one byte per
            // character, and characters outside ASCII become '?', so the count matches the encoded
            // bytes.
            Array.Copy(Encoding.ASCII.GetBytes(Z1_Name.Text), 0, _b, 2, Z1_Name.Text.Length < 16 ? Z1_Name.Text.Length : 16);
            rn_v2.add_cmd_frame(0x502, _b);


            _c[0] = 0;
            _c[1] = 1;
            Array.Copy(Encoding.ASCII.GetBytes(Z2_Name.Text), 0, _c, 2, Z2_Name.Text.Length < 16 ? Z2_Name.Text.Length : 16);
            rn_v2.add_cmd_frame(0x502, _c);

            _d[0] = 0;
            _d[1] = 2;
            Array.Copy(Encoding.ASCII.GetBytes(Z3_Name.Text), 0, _d, 2, Z3_Name.Text.Length < 16 ? Z3_Name.Text.Length : 16);
            rn_v2.add_cmd_frame(0x502, _d);

            _f[0] = 0;
            _f[1] = 3;
            Array.Copy(Encoding.ASCII.GetBytes(Z4_Name.Text), 0, _f, 2, Z4_Name.Text.Length < 16 ? Z4_Name.Text.Length : 16);
            rn_v2.add_cmd_frame(0x502, _f);
            byte[] buffer = new byte[128];
            Array.Copy(rn_v2._raw_cmd, 0, buffer, 0, rn_v2._ptr);


            GalnoTor.mdnsListener raw_listener = new GalnoTor.mdnsListener(_r.ip, 18700, false, "");
            raw_listener.sendBytes(buffer, _r.ip, 18700);
            raw_listener.Dispose();


        }
    }
}

/*
 * Edits one preset rule stored as a fixed byte layout in the action_edit's raw_data. It decodes
 * those bytes into combo boxes, check boxes and per-unit property widgets, and on save encodes the
 * form back and asks the action to store it. The rule type decides the layout. Types 1 and 4 hold
 * a destination unit plus a ';'-separated command string, which is split and routed by prefix to
 * mixer, Bluetooth or gain widgets. Type 2 holds Dante source and destination routing, and type 3
 * holds per-channel clear flags. do_load runs the first decode, and a target change re-encodes and
 * then re-decodes.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using r_ComboBoxItem = WpfApp3.RuleEditor_2.r_ComboBoxItem;

namespace WpfApp3
{
    /// <summary>
    /// RuleEditor.xaml  の相互作用ロジック
    /// </summary>

    public partial class RuleEditor : MetroWindow
    {

        /// <summary>
        /// Maps a command prefix to the kind of widget that handles it; get_rn_mode walks the rows
        /// in order and the first prefix match wins.
        /// </summary>
        public string[,] _rn_map = {
        {"SML","Mixer"},
        {"CB","BlueTooth"},
        {"SG","Gain" }
        };

        public UInt16 _rule_id;
        private MainWindow _m;
        private RemoteUnit _r;

        /// <summary>
        /// The rule being edited; its raw_data array is both what gets decoded on load and what
        /// every do_form_2_data method overwrites in place.
        /// </summary>
        private action_edit _ai;
        private nxc1rPresetEditor _pree;

        public List<nxc1r_pre_clr_dante> danteClr = new List<nxc1r_pre_clr_dante>();
        public List<nxc1r_pre_set_dante> danteSet = new List<nxc1r_pre_set_dante>();

        public int _pre_dante_clear;
        public int _pre_dante_set;
        /// <summary>
        /// Widget counts for the property pane, set per model by _update_rn_property_pane. They
        /// persist between calls, so a model not listed there reuses the previous counts, which are
        /// zero before the first call.
        /// </summary>
        public int _pre_rn_bt;
        public int _pre_rn_mixers;
        public int _pre_rn_levels;
        public int _pre_rn_gains;
        public int _pre_rn_phtm;
        public int _pre_rn_ctrls;

        /// <summary>
        /// The property widgets currently on the pane, in creation order. The save handler
        /// concatenates their form_2_data output in this order, and set_tab empties this list
        /// together with the pane.
        /// </summary>
        public List<Object> rn_widgets = new List<Object>();

        /// <summary>
        /// Set when the target changes on any rule other than number 99.
        /// </summary>
        public bool stale;



        public RuleEditor(action_edit ai,nxc1rPresetEditor pree)
        {
            // MainWindow is looked up first because its DU helpers and unit table are used
            // throughout the rest of the constructor.
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            InitializeComponent();

            _rule_id = ai.get_rule_id();
            _ai = ai;
            _pree = pree;
            // Bytes 0-1 of the stored rule hold the preset button pattern, which is shown before
            // any other field is decoded.
            int b = _m.DU.danteGet16bitInt(0,_ai.raw_data);
            pre_select.setBtnPattern((uint)b);
            



            // build dynamic combdo boxes
            // build combo boxes
            r_ComboBoxItem c;
            foreach (KeyValuePair<String, RemoteUnit> unit in _m.units)
            {
                // Only units flagged as Dante are listed. One item object goes into the
                // destination list and both source lists, and its Text (the user-supplied name) is
                // what is shown, matched by set_combo_box_ex and later written into the rule.
                if (_m.DU.checkUnitFlag(unit.Value, RNAudioProperties.UNITFLAG_IS_DANTE) == true)
                {
                    c = new r_ComboBoxItem();
                    c.Text = unit.Value.userSuppliedName;
                    c.Value = unit.Value.hostName;
                    this.cbdest_dev.Items.Add(c);
                    cbsrc_dev_1.Items.Add(c);
                    cbsrc_dev_2.Items.Add(c);
                }
            }
            //
            for(int id=1; id<5; id++)
            {
                // Destination channel ids run from 1 to 4, and each item object is shared by all
                // four channel boxes.
                c = new r_ComboBoxItem();
                c.Text = id.ToString();
                c.Value = id.ToString(); ;

                this.cbdest_chan_id_1.Items.Add(c);
                this.cbdest_chan_id_2.Items.Add(c);
                this.cbdest_chan_id_3.Items.Add(c);
                this.cbdest_chan_id_4.Items.Add(c);
            }

            this.rule_num.Content = _rule_id.ToString();
            // Rule types are added in the order Set (0002), Clear (0003), Config (0001), Local
            // config (0004), so SelectedIndex 0..3 does not follow the type number.
            // do_rule_process and clk_bt_save_rule depend on this order, and do_form_2_data parses
            // Value, e.g. '0002' gives 2.
            c = new r_ComboBoxItem();
            c.Text = "Set Dante Routing";
            c.Value = "0002";
            this.rule_type.Items.Add(c);
            c = new r_ComboBoxItem();
            c.Text = "Clear Dante Routing";
            c.Value = "0003";
            this.rule_type.Items.Add(c);
            c = new r_ComboBoxItem();
            c.Text = "ELRIVEL Config Commands";
            c.Value = "0001";
            this.rule_type.Items.Add(c);
            this.pre_select.enableButtons(0xff);
            c = new r_ComboBoxItem();
            c.Text = "Local ELRIVEL Config Commands";
            c.Value = "0004";
            this.rule_type.Items.Add(c);
            this.pre_select.enableButtons(0xff);


        }

        public void messageHandler(object s, EventArgs e)
        {
            // The reply marker is compared with the incoming message over 7 bytes via byteCompare.
            byte[] _find = _m.cmdQ.str2Byte("ACKGetRule");  // get rule
            // The event args must be GalnoTor.MessageEventArgs; with any other type the as-cast
            // gives null and reading Message throws.
            byte[] _event = (e as GalnoTor.MessageEventArgs).Message;
            // The message arrives through an event handler, so the check and the decode are posted
            // to the Dispatcher before any control is touched.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (_m.DU.byteCompare(_find, _event, 7) == true)
                {
                    do_rule_process(_event);
                }
            }), null);
        }


        // rule types
        // 01 - elrivel commands
        // 02 - dante routing
        // 03 - clear dante
        // 04 - local elrivel
        public void _update_rn_property_pane(StackPanel pane, RemoteUnit _t)
        {
            // If no unit was resolved from the stored name, the pane is left empty.
            if (_t == null)
            {
                return;
            }
            // update view to correct model
            if (_t.model == "D-BTN21" || _t.model == "DD-BTN44")
            {
                // The two button models get one Bluetooth widget, RU-NMP44 gets six mixers and
                // DD-RN31 gets two gains. Level counts are stored, but no widgets are built from
                // them here.
                _pre_rn_bt = 1;
                _pre_rn_levels = 2; // 2
                _pre_rn_mixers = 0;
                _pre_rn_gains = 0;
            }
            if (_t.model == "RU-NMP44")
            {
                _pre_rn_bt = 0;   // 0
                _pre_rn_levels = 6;  // 6
                _pre_rn_mixers = 6;  // 6
                _pre_rn_gains = 0;
            }
            if (_t.model == "DD-RN31")
            {
                _pre_rn_bt = 0;   // 0
                _pre_rn_levels = 2;  // 2
                _pre_rn_mixers = 0;  // 0
                _pre_rn_gains = 2;   // 2
            }



            // Widgets are built in the fixed order Bluetooth, mixers, gains. Mixers and gains
            // receive set_instance(c) with c counting from 0, and the mixer dispatcher matches on
            // _instance.
            for (int c = 0; c < _pre_rn_bt; c++)
            {
                nxc1r_pre_rn_bt pre_rn_bt = new nxc1r_pre_rn_bt(null);
                pane.Children.Add(pre_rn_bt);
                rn_widgets.Add(pre_rn_bt);
            }

            for (int c = 0; c < _pre_rn_mixers; c++)
            {
                nxc1r_pre_rn_mixer pre_rn_mix = new nxc1r_pre_rn_mixer(_ai,c);
                pre_rn_mix.set_instance(c);
                pane.Children.Add(pre_rn_mix);
                rn_widgets.Add(pre_rn_mix);
            }

            for (int c = 0; c < _pre_rn_gains; c++)
            {
                nxc1r_pre_rn_gain pre_rn_gain = new nxc1r_pre_rn_gain(_ai,c);
                pre_rn_gain.set_instance(c);  // set instance
                pane.Children.Add(pre_rn_gain);
                rn_widgets.Add(pre_rn_gain);
            }

        }

        public void do_rule_process(byte[] a)
        {
            // Maps the stored rule type to its panel and to the rule_type index holding that type.
            // For example, type 1 selects index 2 because the config item was added third.
            switch (_ai.get_rule_type())
            {
                case 1:
                    set_tab(1);
                    rule_type.SelectedIndex = 2;
                    do_rn_setup(a);
                    break;
                case 2:
                    set_tab(2);
                    rule_type.SelectedIndex = 0;
                    do_dante_route_setup(a);
                    break;
                case 3:
                    set_tab(3);
                    rule_type.SelectedIndex = 1;
                    do_dante_route_clear(a);
                    break;
                case 4:
                    set_tab(4);
                    rule_type.SelectedIndex = 3;
                    do_rn_setup(a);
                    break;
                default:
                    break;
            }

        }

        public void set_tab(int t)
        {

            // All three panels are hidden first; an unknown type leaves them all hidden.
            pre_dan_clr.Visibility = Visibility.Hidden;
            pre_dan_set.Visibility = Visibility.Hidden;
            pre_rn_cmd.Visibility = Visibility.Hidden;

            switch (t)
            {
                case 1:
                case 4:
                    // The command pane and its widget list are emptied before do_rn_setup rebuilds
                    // them, so decoding the same rule again does not stack duplicate widgets.
                    pre_rn_cmd.Children.Clear();  // clear all
                    rn_widgets.Clear();
                    pre_rn_cmd.Visibility = Visibility.Visible;
                    break;
                case 2:
                    pre_dan_set.Visibility = Visibility.Visible;
                    break;
                case 3:
                    pre_dan_clr.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }

        }

        public void do_rn_setup(byte[] a)
        {
            do_rn_enable_clear();
            RemoteUnit _t;

            // Layout for types 1 and 4: pattern at 0, destination name at 20, command count at 52
            // and command text from 54 onward.
            int _pre_pattern = _m.DU.danteGet16bitInt(0, a);
            String _pre_dest;
            String _pre_data;
            int _pre_count;

            _pre_dest = _m.DU.danteGetString(20, a);
            _pre_data = _m.DU.danteGetString(54, a);
            _t = _m.GetUnitByName(_pre_dest);
            _pre_count = _m.DU.danteGet16bitInt(52, a);

            pre_select.setBtnPattern((uint)_pre_pattern);
            set_combo_box_ex(cbdest_dev, _pre_dest);

            // The pane must be built before do_rn_data_parse runs, because the parse only updates
            // widgets already on it.
            _update_rn_property_pane(pre_rn_cmd, _t);

            // One trailing ';' is dropped before display, e.g. 'SML1x;CB1;' becomes 'SML1x;CB1',
            // so the later split gives no empty last token.
            if (_pre_data.Length > 0 &&
                _pre_data.Substring(_pre_data.Length - 1) == ";")
            {
                _pre_data = _pre_data.Substring(0, _pre_data.Length - 1);
            }

            rn_cmd_data.Text = _pre_data;
            rn_cmd_cnt.Text = _pre_count.ToString();

            do_rn_data_parse();

        }
        public void do_rn_data_parse()
        {
            // Each ';'-separated token is classified and dispatched on its own.
            String[] _s = rn_cmd_data.Text.Split(';');


            do_update_from_rn_array(_s);








        }

        public string get_rn_mode(string c)
        {
            int len = c.Length;
            int res_len;
            int max;

            // Compares only over the shorter of the two lengths, so 'SML3abc' matches 'SML' and
            // gives Mixer. A token shorter than a key, such as 'S' or an empty string, also
            // matches that key over its own length, and the first row wins. No match returns null.
            for (int i = 0; i < _rn_map.GetLength(0); i++)
            {
                res_len = _rn_map[i, 0].Length;
                max = res_len < len ? res_len : len;
                if (c.Substring(0, max) == _rn_map[i, 0].Substring(0, max))
                {
                    return _rn_map[i, 1];
                }
            }

            return null;

        }

        public void do_update_from_rn_array(String[] s)
        {
            String _a;
            foreach (String t in s)
            {
                _a = get_rn_mode(t);
                // look at command and update panels
                if (!String.IsNullOrEmpty(_a))
                {
                    rn_preset_dispatch_update(_a, t);
                }
            }
        }

        public void rn_preset_dispatch_update(String m, String _c)
        {

            // Routes by the widget kind that get_rn_mode returned; any other kind is ignored.
            switch (m)
            {
                case "Mixer":
                    rn_preset_dispatch_update_mixer(m,_c);
                    break;
                case "BlueTooth":
                    rn_preset_dispatch_update_bt(m, _c);
                    break;
                case "Gain":
                    rn_preset_dispatch_update_gain(m, _c);
                    break;
                default:
                    break;
            }


        }

        public void rn_preset_dispatch_update_bt(String mode, String _c)
        {
            if (!String.IsNullOrEmpty(_c))
            {
                var _b = System.Text.Encoding.ASCII.GetBytes(_c);

                // check to see if we have are widget in the current configured unit

                var bt_ctrls = pre_rn_cmd.Children.OfType<nxc1r_pre_rn_bt>().ToList();
                // Any non-empty Bluetooth command ticks the pairing box on the first Bluetooth
                // widget; with none on the pane, the command has no effect.
                if (bt_ctrls.Count > 0)
                {
                    bt_ctrls[0].btInitPair.IsChecked = true;

                }



            }
        }


        public void rn_preset_dispatch_update_mixer(String mode, String _c)
        {
            if (!String.IsNullOrEmpty(_c))
            {
                // The fourth character is read as the mixer instance, e.g. 'SML2...' selects the
                // mixer whose _instance is 2. A non-digit there makes Convert.ToInt32 throw, and a
                // token shorter than four characters makes Substring throw.
                int m = Convert.ToInt32(_c.Substring(3, 1));
                nxc1r_pre_rn_mixer p = null;
                var mixer_ctrls = pre_rn_cmd.Children.OfType<nxc1r_pre_rn_mixer>().ToList();
                foreach(nxc1r_pre_rn_mixer mx in mixer_ctrls)
                {
                    if(mx._instance == m)
                    {
                        p = mx;
                        break;
                    }
                }


                // When no mixer has that instance, for example on a model with fewer mixers, the
                // command is dropped.
                if (p != null)
                {
                    p._preset_update_display(_c);
                }


            }
        }

        public void rn_preset_dispatch_update_gain(String mode, String _c)
        {








        }


        public void do_dante_route_setup(byte[] a)
        {
            do_dante_route_enable_setup();

            // Type 2 layout: pattern 0, destination 20, source device 1 at 52, destination channel
            // 1 at 84, source channel 1 at 86, source device 2 at 118, destination channel 2 at
            // 150, source channel 2 at 152. do_form_2_data writes these same offsets.
            int _pre_pattern = _m.DU.danteGet16bitInt(0, a);
            String _pre_dest_dev = _m.DU.danteGetString(20, a);
            String _pre_src_dev = _m.DU.danteGetString(52, a);
            String _pre_dest_chan1 = _m.DU.danteGet16bitInt(84, a).ToString();
            String _pre_src_chan1 = _m.DU.danteGetString(86, a);
            String _pre_src_dev2 = _m.DU.danteGetString(118, a);
            String _pre_dest_chan2 = _m.DU.danteGet16bitInt(150, a).ToString();
            String _pre_src_chan2 = _m.DU.danteGetString(152, a);

            // Each stored string selects the combo item whose text matches it; a string with no
            // match leaves that box as it was.
            pre_select.setBtnPattern((uint)_pre_pattern);
            set_combo_box_ex(cbdest_dev, _pre_dest_dev);
            set_combo_box_ex(cbdest_chan_id_1, _pre_dest_chan1);
            set_combo_box_ex(cbdest_chan_id_2, _pre_dest_chan2);
            set_combo_box_ex(cbsrc_dev_1, _pre_src_dev);
            set_combo_box_ex(cbsrc_dev_2, _pre_src_dev2);
            set_combo_box_ex(cbsrc_chan_1, _pre_src_chan1);
            set_combo_box_ex(cbsrc_chan_2, _pre_src_chan2);
        }
        public void do_dante_route_clear(byte[] a)
        {

            do_dante_route_enable_clear();

            int _pre_pattern = _m.DU.danteGet16bitInt(0, a);
            String _pre_dest_dev = _m.DU.danteGetString(20, a);


            set_combo_box_ex(cbdest_dev, _pre_dest_dev);

            // Clear flags sit at 84, 150, 184 and 186, and any value above zero ticks the box.
            // do_form_2_data_clear writes 1 to 4 for ticked channels and 0 otherwise.
            int _pre_dest_chan1 = _m.DU.danteGet16bitInt(84, a);
            int _pre_dest_chan2 = _m.DU.danteGet16bitInt(150, a);
            int _pre_dest_chan3 = _m.DU.danteGet16bitInt(184, a);
            int _pre_dest_chan4 = _m.DU.danteGet16bitInt(186, a);
            // All four boxes are reset first so flags from a previously shown rule do not remain
            // ticked.
            this.C1.IsChecked = false;
            this.C2.IsChecked = false;
            this.C3.IsChecked = false;
            this.C4.IsChecked = false;

            pre_select.setBtnPattern((uint)_pre_pattern);

            if (_pre_dest_chan1 > 0)
            {
                this.C1.IsChecked = true;
            }
            if (_pre_dest_chan2 > 0)
            {
                this.C2.IsChecked = true;
            }
            if (_pre_dest_chan3 > 0)
            {
                this.C3.IsChecked = true;
            }
            if (_pre_dest_chan4 > 0)
            {
                this.C4.IsChecked = true;
            }
            
        }

        public void do_rn_enable_clear()
        {

            this.rule_type.SelectedItem = "0001";


        }
        public void do_dante_route_enable_setup()
        {
            // Routing setup shows two destination channels with their source device and channel
            // pickers, and hides channels 3-4 and the command text fields.
            this.cbdest_dev.Visibility = Visibility.Visible;
            this.cbdest_chan_id_1.Visibility = Visibility.Visible;
            this.cbdest_chan_id_2.Visibility = Visibility.Visible;
            this.cbdest_chan_id_3.Visibility = Visibility.Hidden;
            this.cbdest_chan_id_4.Visibility = Visibility.Hidden;
            this.rn_cmd_cnt.Visibility = Visibility.Hidden;
            this.rn_cmd_data.Visibility = Visibility.Hidden;

            this.cbsrc_dev_1.Visibility = Visibility.Visible;
            this.cbsrc_dev_2.Visibility = Visibility.Visible;
            this.cbsrc_chan_1.Visibility = Visibility.Visible;
            this.cbsrc_chan_2.Visibility = Visibility.Visible;
        }
        public void do_dante_route_enable_clear()
        {
            // Also selects the Clear item by its display text; all four destination channel boxes
            // are shown and the source pickers are hidden.
            set_combo_box_ex(this.rule_type, "Clear Dante Routing");

            this.cbdest_dev.Visibility = Visibility.Visible;
            this.cbdest_chan_id_1.Visibility = Visibility.Visible;
            this.cbdest_chan_id_2.Visibility = Visibility.Visible;
            this.cbdest_chan_id_3.Visibility = Visibility.Visible;
            this.cbdest_chan_id_4.Visibility = Visibility.Visible;
            this.rn_cmd_cnt.Visibility = Visibility.Hidden;
            this.rn_cmd_data.Visibility = Visibility.Hidden;

            this.cbsrc_dev_1.Visibility = Visibility.Hidden;
            this.cbsrc_dev_2.Visibility = Visibility.Hidden;
            this.cbsrc_chan_1.Visibility = Visibility.Hidden;
            this.cbsrc_chan_2.Visibility = Visibility.Hidden;
        }

        public void set_combo_box_ex(ComboBox b, String s)
        {
            // Matches on Text case-insensitively. If several items match, the last one stays
            // selected; s must not be null.
            foreach (r_ComboBoxItem i in b.Items)
            {
                if (i.Text.ToString().ToLower() == s.ToLower())
                {
                    b.SelectedItem = i;
                }
            }
        }

        private void update_src_chans(object sender, SelectionChangedEventArgs e)
        {
            // The box's Tag names its source pair: '1' refills cbsrc_chan_1, '2' refills
            // cbsrc_chan_2, and any other tag is ignored.
            var _t = ((ComboBox)(sender)).Tag.ToString();
            switch (_t)
            {
                case "1":
                    set_src_chans(((ComboBox)(sender)).SelectedItem.ToString(), this.cbsrc_chan_1);
                    break;
                case "2":
                    set_src_chans(((ComboBox)(sender)).SelectedItem.ToString(), this.cbsrc_chan_2);
                    break;
                default:
                    break;
            }
        }

        private void set_src_chans(String hostname, ComboBox chan_box)
        {
            // The selected item's ToString is its user-supplied name, hence the lookup by assigned
            // name. The list is rebuilt from the unit's first inChans input names, so inNames
            // needs at least that many entries.
            RemoteUnit _t = _m.GetUnitByAssignedName(hostname);
            chan_box.Items.Clear();
            for (int i = 0; i < _t.inChans; i++)
            {
                r_ComboBoxItem c = new r_ComboBoxItem();
                c.Text = _t.inNames[i];
                c.Value = _t.inNames[i];
                chan_box.Items.Add(c);
            }
        }
        /// <summary>
        /// Writes only the shared header: pattern at 0-1, sixteen 0xef bytes at 2-17, rule type at
        /// 18-19, and the destination name zero-padded or truncated to 32 bytes at 20-51. It
        /// returns 0 in every case.
        /// </summary>
        public int do_form_2_data_rn()
        {
            int _count = 0;
            byte[] reply;

            // do flag
            reply = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)pre_select.getBtnPattern()));
            _ai.raw_data[_count++] = reply[0];
            _ai.raw_data[_count++] = reply[1];

            // do clear 
            for (int i = 0; i < 16; i++)
            {
                _ai.raw_data[_count++] = 0xef;
            }

            // command type
            Int16 _command = Convert.ToInt16(((r_ComboBoxItem)rule_type.SelectedItem).Value);

            reply = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_command));
            _ai.raw_data[_count++] = reply[0];
            _ai.raw_data[_count++] = reply[1];


            if (cbdest_dev.SelectedItem != null)
            {
                var _a = System.Text.Encoding.ASCII.GetBytes(cbdest_dev.SelectedItem.ToString());
                // The name field is cleared before copying so that a shorter new name leaves no
                // tail of the old one; with no destination chosen, the old bytes stay.
                _m.DU.danteSetBlock(_count, _ai.raw_data, 0, 32);
                Buffer.BlockCopy(_a, 0, _ai.raw_data, _count, 32 > _a.Length ? _a.Length : 32);
            }
            // Advances past the 32-byte name field whether or not a name was written.
            _count += 32;

            return 0;
        }

        private void clk_bt_save_rule(object sender, RoutedEventArgs e)
        {
            // Indexes 2 and 3 are the two config types; each widget contributes its own command
            // text, concatenated in creation order.
            if (rule_type.SelectedIndex == 2 || rule_type.SelectedIndex == 3)
            {
                String all_data = "";

                foreach(Object _c in rn_widgets)
                {
                    // Widgets are matched by exact runtime type name, so a subclass of one of
                    // these widgets would not be picked up.
                    if (_c.GetType().ToString() == "WpfApp3.nxc1r_pre_rn_bt")
                    {
                        all_data += ((nxc1r_pre_rn_bt)_c).form_2_data();
                    }
                    if (_c.GetType().ToString() == "WpfApp3.nxc1r_pre_rn_mixer")
                    {
                        all_data += ((nxc1r_pre_rn_mixer)_c).form_2_data();
                    }
                    if (_c.GetType().ToString() == "WpfApp3.nxc1r_pre_rn_gain")
                    {
                        all_data += ((nxc1r_pre_rn_gain)_c).form_2_data();
                    }

                }

                rn_cmd_data.Text = all_data;
                // The count is the number of ';'-separated pieces, e.g. 'A;B;' gives 3 because the
                // empty piece after the last ';' is counted.
                rn_cmd_cnt.Text = all_data.Split(';').Length.ToString();

                // do the last part
                do_form_2_data();
                _ai.save_rule();

                // After the rule is stored, the preset editor is reinitialised so it shows the
                // change, and then the window closes.
                _pree.init_preset();
                this.Close();
            }

            if (rule_type.SelectedIndex == 1) // clear dante
            {
                do_form_2_data_clear();
                _ai.save_rule();

                _pree.init_preset();
                this.Close();
            }
            if (rule_type.SelectedIndex == 0)
            {
                do_form_2_data();
                _ai.save_rule();

                _pree.init_preset();
                this.Close();

            }
            // Close runs on every path, so with no recognised type selected the window shuts
            // without saving.
            this.Close();
        }

        public int do_form_2_data_clear()
        {
            uint _pattern;

            // Clear layout: pattern at 0, 0xef filler at 2-17, type 3 at 18, destination at 20-51,
            // then one 16-bit flag per channel at 84, 150, 184 and 186.
            _pattern = this.pre_select.getBtnPattern();
            _m.DU.danteSet16bitInt(0, _ai.raw_data, (UInt16)_pattern);
            _m.DU.danteSetBlock(2, _ai.raw_data, 0xef, 16);
            _m.DU.danteSet16bitInt(18, _ai.raw_data, 3);

            // clear device name
            if (cbdest_dev.SelectedItem != null)
            {
                _m.DU.danteSetBlock(20, _ai.raw_data, 0, 32);
                var _a = System.Text.Encoding.ASCII.GetBytes(cbdest_dev.SelectedItem.ToString());
                Buffer.BlockCopy(_a, 0, _ai.raw_data, 20, 32 > _a.Length ? _a.Length : 32);
            }

            // A ticked channel stores its own number (1 to 4) and an unticked one stores 0.
            if (this.C1.IsChecked == true)
            {
                _m.DU.danteSet16bitInt(84, _ai.raw_data, 1);
            }
            else
            {
                _m.DU.danteSet16bitInt(84, _ai.raw_data, 0);
            }


            if (this.C2.IsChecked == true)
            {
                _m.DU.danteSet16bitInt(150, _ai.raw_data, 2);
            }
            else
            {
                _m.DU.danteSet16bitInt(150, _ai.raw_data, 0);
            }


            if (this.C3.IsChecked == true)
            {
                _m.DU.danteSet16bitInt(184, _ai.raw_data, 3);
            }
            else
            {
                _m.DU.danteSet16bitInt(184, _ai.raw_data, 0);
            }


            if (this.C4.IsChecked == true)
            {
                _m.DU.danteSet16bitInt(186, _ai.raw_data, 4);
            }
            else
            {
                _m.DU.danteSet16bitInt(186, _ai.raw_data, 0);
            }

            return 0;
        }

        public int do_form_2_data()
        {
            // Header first, matching do_form_2_data_rn, then a body chosen by the type parsed from
            // the selected rule_type Value. When a picker is empty its field is skipped but _count
            // still advances, so every later field keeps its fixed offset and the skipped bytes
            // keep their old contents.
            int _count = 0;
            byte[] reply;

            // first 18 bytes controlled by our control
            // do flag
            reply = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)pre_select.getBtnPattern()));
            _ai.raw_data[_count++] = reply[0];
            _ai.raw_data[_count++] = reply[1];

            // do clear 
            _m.DU.danteSetBlock(2, _ai.raw_data, 0xef, 16);

            _count += 16;

            // command type
            Int16 _command = Convert.ToInt16(((r_ComboBoxItem)rule_type.SelectedItem).Value);

            reply = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_command));
            _ai.raw_data[_count++] = reply[0];
            _ai.raw_data[_count++] = reply[1];

            // setup dante set

            if (cbdest_dev.SelectedItem != null)
            {
                // Copied through a 32-byte scratch buffer so a short name is zero-padded and a
                // long one is cut to 32 bytes.
                byte[] hostname = new byte[32];
                var _a = System.Text.Encoding.ASCII.GetBytes(cbdest_dev.SelectedItem.ToString());
                Buffer.BlockCopy(_a, 0, hostname, 0, hostname.Length > _a.Length ? _a.Length : hostname.Length);
                Buffer.BlockCopy(hostname, 0, _ai.raw_data, _count, hostname.Length);
            }
            _count += 32;

            if (_command == 0x01 || _command == 0x04)
            {
                if (!String.IsNullOrEmpty(rn_cmd_cnt.Text))
                {
                    // The count goes to 52-53. Writing the BitConverter bytes swapped puts the
                    // high byte first on a little-endian host.
                    _command = Convert.ToInt16(rn_cmd_cnt.Text);
                    reply = BitConverter.GetBytes(_command);

                    if (reply.Length != 0)
                    {
                        _ai.raw_data[_count] = reply[1];
                        _ai.raw_data[_count + 1] = reply[0];
                    }
                    _count += 2; // move this off

                    byte[] cmd = System.Text.Encoding.ASCII.GetBytes(rn_cmd_data.Text);
                    // Everything from offset 54 to the end of raw_data is zeroed, then the command
                    // text is copied in and cut short if it is longer than the space left.
                    _m.DU.danteSetBlock(_count, _ai.raw_data, 0, _ai.raw_data.Length - _count);
                    Buffer.BlockCopy(cmd, 0, _ai.raw_data, _count, _ai.raw_data.Length - _count > cmd.Length ? cmd.Length : _ai.raw_data.Length - _count);
                }
            }
            else
            {
                // 
                // setup dante set
                if (cbsrc_dev_1.SelectedItem != null &&
                    System.Text.Encoding.ASCII.GetBytes(cbsrc_dev_1.SelectedItem.ToString()).Length != 0)
                {
                    byte[] hostname = new byte[32];

                    var _a = System.Text.Encoding.ASCII.GetBytes(cbsrc_dev_1.SelectedItem.ToString());
                    Buffer.BlockCopy(_a, 0, hostname, 0, hostname.Length > _a.Length ? _a.Length : hostname.Length);

                    Buffer.BlockCopy(hostname, 0, _ai.raw_data, _count, hostname.Length);
                }
                _count += 32;

                if (cbdest_chan_id_1.SelectedItem != null)
                {
                    // Destination channel 1 goes to 84: the item's Value (1 to 4) is written in
                    // network order.
                    _command = Convert.ToInt16(((r_ComboBoxItem)cbdest_chan_id_1.SelectedItem).Value);
                    reply = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_command));
                    if (reply.Length != 0)
                    {
                        _ai.raw_data[_count] = reply[0];
                        _ai.raw_data[_count + 1] = reply[1];
                    }
                }
                _count += 2; // move this off
                if (cbsrc_chan_1.SelectedItem != null)
                {
                    byte[] chan_name = System.Text.Encoding.ASCII.GetBytes(cbsrc_chan_1.SelectedItem.ToString());

                    if (chan_name.Length != 0)
                    {
                        byte[] name = new byte[32];
                        var _a = System.Text.Encoding.ASCII.GetBytes(cbsrc_chan_1.SelectedItem.ToString());
                        Buffer.BlockCopy(_a, 0, name, 0, name.Length > _a.Length ? _a.Length : name.Length);
                        Buffer.BlockCopy(name, 0, _ai.raw_data, _count, name.Length);
                    }
                }
                _count += 32;

                // 
                // setup dante set
                if (cbsrc_dev_2.SelectedItem != null &&
                    System.Text.Encoding.ASCII.GetBytes(cbsrc_dev_2.SelectedItem.ToString()).Length != 0)
                {
                    byte[] hostname = new byte[32];

                    var _a = System.Text.Encoding.ASCII.GetBytes(cbsrc_dev_2.SelectedItem.ToString());
                    Buffer.BlockCopy(_a, 0, hostname, 0, hostname.Length > _a.Length ? _a.Length : hostname.Length);

                    Buffer.BlockCopy(hostname, 0, _ai.raw_data, _count, hostname.Length);
                }
                _count += 32;

                // 
                // destination 2
                if (cbdest_chan_id_2.SelectedItem != null)
                {
                    // This item's ToString is its Text, which equals its Value, so the same 1 to 4
                    // number is parsed.
                    _command = Convert.ToInt16(cbdest_chan_id_2.SelectedItem.ToString());
                    reply = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(_command));
                    if (reply.Length != 0)
                    {
                        _ai.raw_data[_count] = reply[0];
                        _ai.raw_data[_count + 1] = reply[1];
                    }
                }
                _count += 2; // move this off
                             // destination 2
                if (cbsrc_chan_2.SelectedItem != null &&
                    System.Text.Encoding.ASCII.GetBytes(cbsrc_chan_2.SelectedItem.ToString()).Length != 0)
                {
                    byte[] hostname = new byte[32];

                    var _a = System.Text.Encoding.ASCII.GetBytes(cbsrc_chan_2.SelectedItem.ToString());
                    Buffer.BlockCopy(_a, 0, hostname, 0, hostname.Length > _a.Length ? _a.Length : hostname.Length);

                    Buffer.BlockCopy(hostname, 0, _ai.raw_data, _count, hostname.Length);
                }
                _count += 32;

                // 
                // dest 3 & 4
                if (cbdest_chan_id_3.SelectedItem != null)
                {
                    _command = Convert.ToInt16(cbdest_chan_id_3.SelectedItem.ToString());
                    // Channels 3 and 4 go to 184 and 186 with swapped BitConverter bytes, which on
                    // a little-endian host gives the same byte order as the HostToNetworkOrder
                    // fields.
                    reply = BitConverter.GetBytes(_command);
                    if (reply.Length != 0)
                    {
                        _ai.raw_data[_count] = reply[1];
                        _ai.raw_data[_count + 1] = reply[0];
                    }
                }
                _count += 2;

                if (cbdest_chan_id_4.SelectedItem != null)
                {
                    _command = Convert.ToInt16(cbdest_chan_id_4.SelectedItem.ToString());
                    reply = BitConverter.GetBytes(_command);
                    if (reply.Length != 0)
                    {
                        _ai.raw_data[_count] = reply[1];
                        _ai.raw_data[_count + 1] = reply[0];
                    }
                }
                _count += 2;
                // The two bytes at 188-189 are skipped and left as they were.
                _count += 2;  // blank
            }
            return 0;
        }

        public int do_save_action()
        {


            return 0;
        }



        public class r_ComboBoxItem_ex
        {
            public string Text { get; set; }
            public object Value { get; set; }

            /// <summary>
            /// Returning Text lets a combo box display the label and makes SelectedItem.ToString()
            /// yield it.
            /// </summary>
            public override string ToString()
            {
                return Text;
            }
        }

        private void do_unload(object sender, RoutedEventArgs e)
        {
            // Forces a full collection and then blocks the UI thread for 250 ms while the window
            // unloads.
            GC.Collect();
            Thread.Sleep(250);
        }

        private void do_form_update(object sender, SelectionChangedEventArgs e)
        {
            // Switches the visible fields by the four-digit code in Value; it needs an item
            // selected, since a null SelectedItem makes the cast and the Value read throw.
            String _t = ((r_ComboBoxItem)rule_type.SelectedItem).Value.ToString();


            switch (_t)
            {
                case "0001":
                    do_rn_enable_clear();
                    break;
                case "0002":
                    do_dante_route_enable_setup();
                    break;
                case "0003":
                    do_dante_route_enable_clear();
                    break;
                case "0004":
                    do_rn_enable_clear();
                    break;

                default:
                    break;
            }
        }
        private void do_load(object sender, RoutedEventArgs e)
        {
            // Decodes the stored rule once the window has loaded, then copies the window's height
            // onto the action.
            do_rule_process(_ai.raw_data);
            _ai.Height = this.Height;

        }
        private void close_rule_editor_no_save(object sender, RoutedEventArgs e)
        {


        }

        private void x_do_form_update(object sender, SelectionChangedEventArgs e)
        {
            r_ComboBoxItem temp = ((r_ComboBoxItem)(sender as ComboBox).SelectedItem);






        }

        private void do_form_update_target(object sender, SelectionChangedEventArgs e)
        {
            // Rule 99 is never marked stale.
            if (_ai._rule_id != 99)
            {
                stale = true;
            }
            // Posted to the Dispatcher so it runs after the selection change has finished. The
            // form is encoded into raw_data and at once decoded again, which rebuilds the panels
            // from the new bytes.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                do_form_2_data();

                do_rule_process(_ai.raw_data);

            }), null);







        }
    }
}

/*
 * Edits a two-route audio-network rule stored directly in the action's raw_data. Each route has a
 * source device, a source channel name and a destination channel id from 1 to 4. The constructor
 * lists the known units flagged as Dante in both device boxes and then loads the stored values
 * into the boxes. update_src_chans, a selection handler keyed by the box Tag 1 or 2, refills that
 * route's channel box with the unit's input names. form_2_data writes the boxes back into fixed
 * offsets of raw_data and returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for nxc1r_pre_set_dante.xaml
    /// </summary>
    public partial class nxc1r_pre_set_dante : UserControl
    {

        public action_edit _ai;
        MainWindow _m;

        public int _pre;

        //old stuff
        public RemoteUnit _r_target;
        public ushort _rule_type;
        public ushort _rule_id;
        public RemoteUnit _r;
        public RemoteUnit _c;

        public nxc1r_pre_set_dante(action_edit ai)
        {
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            InitializeComponent();

            _ai = ai;
            // Must run before _preset_init_fields, which selects the stored values among these
            // items.
            init_routing_combos();

            _preset_init_fields(_ai);
        }

        public void init_routing_combos()
        {

            //LOOKS UP DANTE DEVICE AND POPULATES THIS BOX
            foreach (KeyValuePair<string, RemoteUnit> entry in _m.units)
            {
                // Each unit is shown by its user-supplied name but carries its host name as value;
                // form_2_data stores that host name.
                if (_m.DU.checkUnitFlag(entry.Value, RNAudioProperties.UNITFLAG_IS_DANTE))
                {
                    RuleEditor_2.r_ComboBoxItem unit_item = new RuleEditor_2.r_ComboBoxItem();
                    unit_item.Text = entry.Value.userSuppliedName;
                    unit_item.Value = entry.Value.hostName;

                    cbsrc_dev_1.Items.Add(unit_item);
                    cbsrc_dev_2.Items.Add(unit_item);
                }
            }
            cbsrc_dev_1.SelectedIndex = 0;
            cbsrc_dev_2.SelectedIndex = 0;

            // Destination ids 1 to 4, with text and value alike.
            for (int id = 1; id < 5; id++)
            {
                RuleEditor_2.r_ComboBoxItem chan_item = new RuleEditor_2.r_ComboBoxItem();
                chan_item.Text = id.ToString();
                chan_item.Value = id.ToString();

                cbdest_chan_id_1.Items.Add(chan_item);
                cbdest_chan_id_2.Items.Add(chan_item);
            }
        }

        private void update_src_chans(object sender, SelectionChangedEventArgs e)
        {
            switch ((sender as ComboBox).Tag.ToString())
            {
                case "1":
                    // Tag 1 refills the first channel box and Tag 2 the second; any other Tag does
                    // nothing.
                    set_src_chans((sender as ComboBox).SelectedItem.ToString(), cbsrc_chan_1);
                    break;
                case "2":
                    set_src_chans((sender as ComboBox).SelectedItem.ToString(), cbsrc_chan_2);
                    break;
            }

        }

        private void set_src_chans(string hostname, ComboBox chan_box)
        {

            // An empty name or an unknown unit leaves the channel box unchanged. Otherwise the box
            // is cleared and refilled with each non-empty name among the unit's first inChans
            // inputs.
            if (String.IsNullOrEmpty(hostname))
            {
                return;
            }
            RemoteUnit r_tmp = _m.GetUnitByAssignedName(hostname);

            if (r_tmp == null) { return; }

            chan_box.Items.Clear();
            for (int i = 0; i < r_tmp.inChans; i++)
            {
                if (!string.IsNullOrEmpty(r_tmp.inNames[i]))
                {
                    RuleEditor_2.r_ComboBoxItem chan_item = new RuleEditor_2.r_ComboBoxItem();
                    chan_item.Text = r_tmp.inNames[i];
                    chan_item.Value = r_tmp.inNames[i];
                    chan_box.Items.Add(chan_item);
                }
            }
        }

        public void _preset_init_fields(action_edit ai)
        {
            // Route layout: device 1 at 52 (32 bytes), destination id 1 at 84 (16 bits), channel 1
            // at 86 (32 bytes), device 2 at 118, destination id 2 at 150 and channel 2 at 152,
            // ending at 184. The constructor passes the same object as _ai, so reading from ai or
            // _ai gives the same data.
            ushort dest_chan_id = (ushort)_m.DU.danteGet16bitInt(84, ai.raw_data);
            ushort dest_chan_id_2 = (ushort)_m.DU.danteGet16bitInt(150, ai.raw_data);

            ushort dat = (ushort)_m.DU.danteGet16bitInt(184, ai.raw_data);
            ushort dat2 = (ushort)_m.DU.danteGet16bitInt(186, ai.raw_data);
            string src_dev = _m.DU.danteGetString(52, _ai.raw_data);
            string src_chan = _m.DU.danteGetString(86, _ai.raw_data);

            string src_dev2 = _m.DU.danteGetString(118, _ai.raw_data);
            string src_chan2 = _m.DU.danteGetString(152, _ai.raw_data);

            _m.set_combo_box(cbdest_chan_id_1, dest_chan_id.ToString());
            _m.set_combo_box(cbdest_chan_id_2, dest_chan_id_2.ToString());
            _m.set_combo_box(cbsrc_dev_1, src_dev);
            _m.set_combo_box(cbsrc_dev_2, src_dev2);
            _m.set_combo_box(cbsrc_chan_1, src_chan);
            _m.set_combo_box(cbsrc_chan_2, src_chan2);

            // Appends the rule id and a trailing space to the label text defined in the XAML.
            preset_id.Content = preset_id.Content.ToString() + _ai._rule_id.ToString() + " ";
        }

        public void form_2_data()
        {
            // Called on every save, before any field is written, whatever the boxes hold.
            _m.DU.danteSetBlock(2, _ai.raw_data, 239, 16);

            //0-31 HOSTNAME src 1
            _m.DU.danteSetBlock(52, _ai.raw_data, 0, 32);
            // Each text field is first passed through danteSetBlock with 0 over its 32 bytes, and
            // then at most 32 ASCII bytes of the chosen value are copied in. With no selection,
            // the field stays as danteSetBlock left it.
            if (cbsrc_dev_1.SelectedItem != null)
            {
                string source_device = (cbsrc_dev_1.SelectedItem as RuleEditor_2.r_ComboBoxItem).Value.ToString();
                byte[] sd_buffer = Encoding.ASCII.GetBytes(source_device);
                System.Buffer.BlockCopy(sd_buffer, 0, _ai.raw_data, 52, (sd_buffer.Length > 32 ? 32 : sd_buffer.Length));
            }
            //grab and set src_port1 id = 52 + 32 = 84
            if (cbdest_chan_id_1.SelectedItem != null)
            {
                // Written only when a destination id is selected; with none chosen, the stored id
                // is left unchanged.
                int dest_chan_id = Convert.ToInt16((cbdest_chan_id_1.SelectedItem as RuleEditor_2.r_ComboBoxItem).Value);
                _m.DU.danteSet16bitInt(84, _ai.raw_data, (ushort)dest_chan_id);        //channel id, to
            }
            //86-117 src_chan1 //chan and device can be both 32 bytes
            _m.DU.danteSetBlock(86, _ai.raw_data, 0, 32);
            if (cbsrc_chan_1.SelectedItem != null)
            {
                // The channel is stored via the item's ToString, whereas devices are stored via
                // the item's Value.
                byte[] sc_buffer = Encoding.ASCII.GetBytes(cbsrc_chan_1.SelectedItem.ToString());
                System.Buffer.BlockCopy(sc_buffer, 0, _ai.raw_data, 86, (sc_buffer.Length > 32 ? 32 : sc_buffer.Length));
            }
            _m.DU.danteSetBlock(118, _ai.raw_data, 0, 32);
            if (cbsrc_dev_2.SelectedItem != null)
            {
                byte[] sd_buffer = Encoding.ASCII.GetBytes((cbsrc_dev_2.SelectedItem as RuleEditor_2.r_ComboBoxItem).Value.ToString());
                System.Buffer.BlockCopy(sd_buffer, 0, _ai.raw_data, 118, (sd_buffer.Length > 32 ? 32 : sd_buffer.Length));
            }
            if (cbdest_chan_id_2.SelectedItem != null)
            {
                int dest_chan_id = Convert.ToInt16((cbdest_chan_id_2.SelectedItem as RuleEditor_2.r_ComboBoxItem).Value);
                _m.DU.danteSet16bitInt(150, _ai.raw_data, (ushort)dest_chan_id);        //channel id, to
            }
            _m.DU.danteSetBlock(152, _ai.raw_data, 0, 32);
            if (cbsrc_chan_2.SelectedItem != null)
            {
                byte[] sc_buffer = Encoding.ASCII.GetBytes(cbsrc_chan_2.SelectedItem.ToString());
                // A name longer than 32 bytes is cut to 32, so it cannot spill past offset 184.
                System.Buffer.BlockCopy(sc_buffer, 0, _ai.raw_data, 152, (sc_buffer.Length > 32 ? 32 : sc_buffer.Length));
            }
        }
    }
}

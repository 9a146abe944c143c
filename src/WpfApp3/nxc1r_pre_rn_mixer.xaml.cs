/*
 * Edits the four input levels of one mixer instance in a rule. The constructor fills four combo
 * boxes with 65 attenuation steps and records them in _inp_levels. It then restores their
 * selections from this instance's level commands, found in the command area of raw_data.
 * form_2_data writes one level command for each combo that has a selection. _preset_update_display
 * applies a single level command string to the matching combo through its display text.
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
    /// Interaction logic for nxc1r_pre_rn_mixer.xaml
    /// </summary>
    public partial class nxc1r_pre_rn_mixer : UserControl
    {
        public int _instance;
        MainWindow _m;
        public action_edit _ai;

        /// <summary>
        /// Filled by set_instance; form_2_data reads entries 0 to 3 as channels 0 to 3.
        /// </summary>
        private List<ComboBox> _inp_levels = new List<ComboBox>();
        public nxc1r_pre_rn_mixer(action_edit ai, int instance)
        {
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _ai = ai;
            _instance = instance;

            InitializeComponent();
            // Runs before cmd_2_array so the items exist when process_cmds selects among them.
            init_level_combos();

            set_instance(instance);
            cmd_2_array();
        }

        /// <summary>
        /// Splits bytes 54 to 253 of raw_data at 0x3B into separate commands, dropping bytes after
        /// the last delimiter.
        /// </summary>
        private void cmd_2_array()
        {
            int i = 0;
            int j = 0;

            List<byte[]> rule_cmds_list = new List<byte[]>();
            byte[] rule_cmd = new byte[270];

            for (i = 0; i < 200; i++)
            {
                if (_ai.raw_data[54 + i] != 0x3B)
                {
                    rule_cmd[j] = _ai.raw_data[54 + i];
                    j++;
                }
                else
                {
                    rule_cmds_list.Add(rule_cmd);
                    rule_cmd = new byte[270];
                    j = 0;
                }
            }

            process_cmds(rule_cmds_list);
        }

        public void process_cmds(List<byte[]> c)
        {
            byte[] level = new byte[3] { 83, 77, 76 };

            foreach (byte[] cmd in c)
            {
                // Bytes 0 to 2 are the prefix, byte 3 the instance digit, byte 4 the channel digit
                // and bytes 5 and 6 the level. Subtracting 48 turns each ASCII digit into its
                // value.
                if (cmd[3] - 48 == _instance)
                {
                    if (_m.byteCompare(level, cmd, 3))
                    {
                        //SML{x}{x}{$Level};
                        //SML00XXXX;

                        if (cmd[4] - 48 == 0)
                        {
                            // Parsing through UInt16 strips a leading zero, so a level field 07
                            // becomes 7, matching the Value format of the items. Non-digit bytes
                            // make Convert.ToUInt16 throw.
                            _m.set_combo_box_val(cb_inp_levl_0, Convert.ToUInt16(Encoding.ASCII.GetString(cmd, 5, 2).ToString()).ToString());
                        }
                        if (cmd[4] - 48 == 1)
                        {
                            _m.set_combo_box_val(cb_inp_levl_1, Convert.ToUInt16(Encoding.ASCII.GetString(cmd, 5, 2).ToString()).ToString());
                        }

                        if (cmd[4] - 48 == 2)
                        {
                            _m.set_combo_box_val(cb_inp_levl_2, Convert.ToUInt16(Encoding.ASCII.GetString(cmd, 5, 2).ToString()).ToString());
                        }
                        if (cmd[4] - 48 == 3)
                        {
                            _m.set_combo_box_val(cb_inp_levl_3, Convert.ToUInt16(Encoding.ASCII.GetString(cmd, 5, 2).ToString()).ToString());
                        }
                    }
                }

            }
        }

        public void set_instance(int instance)
        {
            _instance = instance;
            mx_lbl.Content = "MIXER " + (_instance + 1).ToString();

            // Each call appends the four combos again, but only the first four entries are ever
            // read.
            _inp_levels.Add(cb_inp_levl_0);
            _inp_levels.Add(cb_inp_levl_1);
            _inp_levels.Add(cb_inp_levl_2);
            _inp_levels.Add(cb_inp_levl_3);
        }

        public void init_level_combos()
        {
            // Values run from 0 to 64, for example text -12dB with value 12. Each item object is
            // shared by all four combos.
            for (int i = 0; i < 65; i++)
            {
                RuleEditor_2.r_ComboBoxItem i1 = new RuleEditor_2.r_ComboBoxItem();
                i1.Text = " -" + i + "dB";
                i1.Value = i.ToString();

                cb_inp_levl_0.Items.Add(i1);
                cb_inp_levl_1.Items.Add(i1);
                cb_inp_levl_2.Items.Add(i1);
                cb_inp_levl_3.Items.Add(i1);

            }
        }

        public string form_2_data()
        {
            RuleEditor_2.r_ComboBoxItem ii;
            string payload = "";

            for (int i = 0; i < 4; i++)
            {
                ii = _inp_levels[i].SelectedItem as RuleEditor_2.r_ComboBoxItem;

                if (ii != null)
                {
                    //SML{x}{x}{$Level};
                    payload += "SML" + _instance + i + (Convert.ToInt16((String)ii.Value)).ToString("D2") + ";";
                }
            }

            return payload;
        }

        /// <summary>
        /// Expects a stored level command's layout. For SML0215, index 4 gives channel 2 and
        /// indexes 5 and 6 give level 15, which selects the item with text -15dB. Channels outside
        /// 0 to 3 are ignored.
        /// </summary>
        public void _preset_update_display(string _c)
        {
            string chn = _c.Substring(4, 1);
            int l = Convert.ToInt32(_c.Substring(5, 2));

            switch (Convert.ToInt32(chn))
            {
                case 0:
                    _m.set_combo_box(cb_inp_levl_0, " -" + l + "dB");

                    break;
                case 1:
                    _m.set_combo_box(cb_inp_levl_1, " -" + l + "dB");
                    break;
                case 2:
                    _m.set_combo_box(cb_inp_levl_2, " -" + l + "dB");
                    break;
                case 3:
                    _m.set_combo_box(cb_inp_levl_3, " -" + l + "dB");
                    break;
                default:
                    break;
            }
        }
    }
}

/*
 * Edits one level setting, for one instance, inside a preset rule, through an Attenuator fader.
 * The constructor builds the fader, labels the instance and then splits raw_data into ';'-ended
 * commands. It loads the fader from a matching SL command and turns the rule switch on.
 * form_2_data writes the fader value back as a two-digit SL command. init_level_fader must run
 * before cmd_2_array, because process_cmds writes to at.s1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WpfApp3;


namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for nxc1r_pre_rn_level.xaml
    /// </summary>
    public partial class nxc1r_pre_rn_level : UserControl
    {
        
        MainWindow _m;
        public int _instance = 0;
        List<ComboBox> _inp_levels = new List<ComboBox>();
        public action_edit _ai;
        /// <summary>
        /// Fader created by init_level_fader; its s1 value is the level that is read and written.
        /// </summary>
        public Attenuator at;
        public nxc1r_pre_rn_level(action_edit ai, int instance)
        {
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _ai = ai;
            _instance = instance;
            InitializeComponent();
            ruleEN.state = false;
            init_level_fader();
            set_instance(instance);
            cmd_2_array();
        }

        /// <summary>
        /// Cuts the 200 bytes of raw_data from offset 54 at each ';' into separate zero-filled
        /// 270-byte commands; a tail without ';' is ignored.
        /// </summary>
        void cmd_2_array()
        {
            int offset = 0;
            int index = 0;
            List<byte[]> cmdList = new List<byte[]>();
            byte[] cmdbyte = new byte[270];
            while (offset < 200)
            {


                if (_ai.raw_data[54 + offset] == 59)
                {
                    cmdList.Add(cmdbyte);
                    cmdbyte = new byte[270];
                    index = 0;
                }
                else
                {
                    cmdbyte[index] = _ai.raw_data[54 + offset];
                    index++;
                }
                offset++;
            }
            process_cmds(cmdList);

        }

        public void process_cmds(List<byte[]> c)
        {
            byte[] SL = new byte[] { 83, 76 }; // SL -level control
            
            foreach (byte[] _b in c)
            {
                if ((_b[2] - '0') == _instance)
                {
                    if (_m.byteCompare(SL, _b, 2))
                    {

                        // Bytes 3 and 4 are the level as two ASCII digits; "SL207;" sets instance
                        // 2 to 7. Non-digit bytes make Convert.ToUInt16 throw.
                        string res = System.Text.Encoding.UTF8.GetString(_b, 3, 2);
                        at.s1.Value = Convert.ToUInt16(res);
                        ruleEN.state = true;
                    }
                }
            }
        }

        public void set_instance(int instance)
        {
            _instance = instance;
            // Shown 1-based, so instance 0 is labeled "Level 1".
            lvl_lbl.Content = "Level " + (_instance + 1);

        }
        
        public void init_level_fader()
        {
            // The fader gets no owner, and its channel caption is blanked.
            at = new Attenuator(null, _instance);
            at.channel.Text = "";
            att.Children.Add(at);
        }

        public string form_2_data()
        {
            string ret = "";

            if (ruleEN.state == true)
            {
                ret = ret


                + "SL"
                + _instance
                + ((int)at.s1.Value).ToString("D2")
                + ";"
                ;

            }
            return ret;
        }
       

        public void _preset_update_display(string _c)
        {
            // Expects at least seven characters: the selector at index 4 and a two-digit value at
            // index 5; shorter input throws.
            string cm = _c.Substring(4, 1);
            int val = Convert.ToInt32(_c.Substring(5, 2));
            switch (Convert.ToInt32(cm))
            {
                case 0:

                    break;
                case 1:

                    break;
                case 2:

                    break;
                case 3:

                    break;
                default:
                    break;
            }
        }

        private void enableMe(object sender, System.Windows.RoutedEventArgs e)
        {
            // Flips the rule switch; form_2_data emits SL only while it is on.
            if ((sender as ToggleSwitch).state == true)
            {
                (sender as ToggleSwitch).state = false;

            }
            else
            {
                (sender as ToggleSwitch).state = true;
            }
        }


    }

}

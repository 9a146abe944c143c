/*
 * Edits one gain setting, for one instance, inside a preset rule. The constructor splits the
 * rule's raw_data into ';'-ended commands and marks the gain button named by a matching SG
 * command, which also turns the rule switch on. form_2_data writes the selection back as an SG
 * command text. The selected button is known only by its ButtonStyle4_nc style, which setButton,
 * resetButtons and form_2_data all rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfApp3;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for nxc1r_pre_rn_gain_mini.xaml
    /// </summary>
    public partial class nxc1r_pre_rn_gain_mini : UserControl
    {
       
        /// <summary>
        /// Instance number this control edits; the SG commands carry it as one ASCII digit.
        /// </summary>
        List<ComboBox> _inp_gains = new List<ComboBox>();
        action_edit _ai;
        public int _instance = 0;
        MainWindow _m;
        public nxc1r_pre_rn_gain_mini(action_edit ai, int instance)
        {
            _ai = ai;
            _instance = instance;
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            InitializeComponent();
            ruleEN.state = false;
            set_instance(instance);
            cmd_2_array();
        }



        public void set_instance(int instance)
        {
            _instance = instance;
            // Shown 1-based, so instance 0 is labeled "Gain 1".
            mx_lbl.Content = "Gain " + (_instance + 1);

        }


        /// <summary>
        /// Scans raw_data from byte 54 through byte 253 and cuts it at each ';' (59). Each command
        /// goes into its own zero-filled 270-byte buffer. Bytes after the last ';' in the window
        /// are dropped.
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
            byte[] SG = new byte[] { 83, 71 }; // SG- gain control
            foreach (byte[] _b in c)
            {
                // Byte 2 is the instance digit; "SG13;" addresses instance 1.
                if ((_b[2] - '0') == _instance)
                {
                    if (_m.byteCompare(SG, _b, 2))
                    {
                        // Byte 3 is the gain digit, so "SG13;" selects the button tagged 3.
                        setButton(_b[3] - '0');
                        ruleEN.state = true;
                    }
                }
            }
        }

        public string form_2_data()
        {
            string ret = "";
            string value = "";
            foreach (Button b in GainOpts.Children.OfType<Button>())
            {
                // The selected button is found by comparing its Style with the ButtonStyle4_nc
                // resource; the first match wins.
                if (b.Style == (this.FindResource("ButtonStyle4_nc") as Style))
                {
                    value = b.Tag.ToString();
                    break;
                }


            }
            // Writes nothing while the rule is off or no button is selected; instance 0 with tag 5
            // gives "SG05;".
            if ((ruleEN.state == true) && !String.IsNullOrEmpty(value))
            {
                ret = ret
                + "SG"
                + _instance
                + value
                + ";";

            }
            return ret;
        }

        private void sendPhantom(object sender, System.Windows.RoutedEventArgs e)
        {
            var p = (sender as ToggleSwitch);
            p.state = !p.state;


        }

        private void sendGain(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clears the old highlight first so that only the clicked button stays selected.
            resetButtons();
            int val = Convert.ToInt32((sender as Button).Tag.ToString());
            setButton(val);
        }

        public void resetButtons()
        {
            var t = this.FindResource("ButtonStyle3_nc") as Style;
            foreach (Button b in GainOpts.Children.OfType<Button>())
            {
                b.Style = t;

            }



        }

        public void setButton(int val)
        {
            var s = this.FindResource("ButtonStyle4_nc") as Style;


            foreach (Button b in GainOpts.Children.OfType<Button>())
            {
                // Marks only the first button whose Tag text equals the value; no match leaves
                // every button cleared.
                if ((!String.IsNullOrEmpty(b.Tag.ToString())) &&
                    (b.Tag.ToString() == val.ToString()))
                {
                    b.Style = s;
                    return;
                }



            }


        }

        private void enableMe(object sender, System.Windows.RoutedEventArgs e)
        {
            // Flips the rule switch; form_2_data writes a command only while it is on.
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

/*
 * Edits one input's gain and phantom-power setting for a rule; the input is identified by a
 * zero-based instance number. The constructor disables the rule switch and labels the control. It
 * then splits the command area of raw_data at 0x3B bytes and lets process_cmds restore the gain
 * button and phantom state from commands addressed to this instance; finding either re-enables the
 * switch. The selected gain is held only as a button's style: sendGain and setButton set it, and
 * form_2_data reads it back. form_2_data emits nothing unless the rule switch is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Label = System.Windows.Controls.Label;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for nxc1r_pre_rn_gain.xaml
    /// </summary>
    public partial class nxc1r_pre_rn_gain : UserControl
    {
        private action_edit _ai;
        public int _instance;
        private List<ComboBox> _inp_gains = new List<ComboBox>();

        private MainWindow _m;
        
        public nxc1r_pre_rn_gain(action_edit ai, int instance)
        {
            _ai = ai;
            _instance = instance;
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            InitializeComponent();
            // Cleared first so the switch ends up on only when process_cmds finds a gain or
            // phantom command for this instance.
            ruleEN.state = false;

            set_instance(instance);
            cmd_2_array();
        }

        public void set_instance(int instance)
        {
            _instance = instance;
            // Shown one-based: instance 0 is labelled Gain 1.
            mx_lbl.Content = "Gain " + (_instance + 1).ToString();
        }

        

        /// <summary>
        /// Splits bytes 54 to 253 of raw_data at 0x3B into separate commands; bytes after the last
        /// delimiter are dropped.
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
            byte[] sgain = new byte[2] { 83, 71 };
            byte[] sphan = new byte[2] { 83, 80 };

            foreach (byte[] cmd in c)
            {
                // Byte 2 is an ASCII digit, and subtracting 48 gives its value. A command whose
                // byte 2 is the character 1 therefore belongs to instance 1, and only single-digit
                // instances can match.
                if (cmd[2] - 48 == _instance)
                {
                    if (_m.byteCompare(sgain, cmd, 2))
                    {
                        // Byte 3 carries the gain as one digit, which setButton matches against
                        // the button Tags.
                        setButton(cmd[3] - 48);
                        ruleEN.state = true;
                    }

                    if (_m.byteCompare(sphan, cmd, 2))
                    {
                        setPhantom(cmd[3] - 48);
                        ruleEN.state = true;
                    }
                }
            }
        }

        public string form_2_data()
        {
            string payload = "";
            string gain = "";

            foreach (var btn in GainOpts.Children.OfType<Button>())
            {
                // The selection is found by comparing each button's Style with the highlight
                // resource; the first highlighted button's Tag is taken.
                if (btn.Style == FindResource("ButtonStyle4_nc") as Style)
                {
                    gain = btn.Tag.ToString();
                    break;
                }
            }

            if (ruleEN.state)
            {
                if (!String.IsNullOrEmpty(gain))
                {
                    // For instance 2 with the button tagged 3 highlighted and phantom on, the
                    // payload is SG23;SP21;.
                    payload += "SG" + _instance + gain + ";";
                }
                // Written whenever the rule is on, even when no gain button is highlighted.
                payload += "SP" + _instance + (PH.state ? "1" : "0") + ";";
            }

            return payload;
        }

        private void sendPhantom(object sender, RoutedEventArgs e)
        {
            (sender as ToggleSwitch).state = !(sender as ToggleSwitch).state;
            if ((sender as ToggleSwitch).state)
            {
                PhantomOff.Visibility = Visibility.Collapsed;
                PhantomOn.Visibility = Visibility.Visible;
            }
            else
            {
                PhantomOff.Visibility = Visibility.Visible;
                PhantomOn.Visibility = Visibility.Collapsed;
            }
        }

        private void sendGain(object sender, RoutedEventArgs e)
        {
            // Clears every highlight first, because setButton only styles the matching button and
            // never unstyles the others.
            resetButtons();

            int val = Convert.ToInt32((sender as Button).Tag.ToString());

            setButton(val);
        }

        public void resetButtons()
        {
            Style bs = FindResource("ButtonStyle3_nc") as Style;

            foreach (var btn in GainOpts.Children.OfType<Button>())
            {
                btn.Style = bs;
            }
        }

        private void setPhantom(int val)
        {
            // Only 1 turns phantom on; any other value turns it off.
            if (val == 1)
            {
                PH.state = true;
                PhantomOff.Visibility = Visibility.Collapsed;
                PhantomOn.Visibility = Visibility.Visible;
            }
            else
            {
                PH.state = false;
                PhantomOff.Visibility = Visibility.Visible;
                PhantomOn.Visibility = Visibility.Collapsed;
            }
        }

        public void setButton(int val)
        {

            foreach (var btn in GainOpts.Children.OfType<Button>())
            {
                if (!String.IsNullOrEmpty(btn.Tag.ToString()))
                {
                    if (btn.Tag.ToString() == val.ToString())
                    {
                        Style bs = FindResource("ButtonStyle4_nc") as Style;
                        btn.Style = bs;

                        // The phantom switch is visible only for buttons whose caption contains
                        // MIC in any letter case; otherwise it is hidden but keeps its layout
                        // space.
                        if (btn.Content.ToString().ToUpper().Contains("MIC"))
                        {
                            PH.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            PH.Visibility = Visibility.Hidden;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Flips the rule switch that form_2_data checks before emitting anything.
        /// </summary>
        private void enableMe(object sender, RoutedEventArgs e)
        {
            if ((sender as ToggleSwitch).state)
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

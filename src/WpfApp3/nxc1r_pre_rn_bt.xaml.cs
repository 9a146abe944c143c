/*
 * Shows which pairing and media-control commands a stored rule contains as checkboxes, and turns
 * the checked boxes back into a command string. The constructor splits the command area of the
 * action's raw_data into separate commands. process_cmds then ticks the box of each command that
 * byteCompare matches against a known byte pattern. form_2_data concatenates the patterns of the
 * checked boxes, each followed by ';', and writes 1 into raw_data at offset 52. byteCompare and DU
 * are reached through the first open MainWindow, so one must exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for nxc1r_pre_rn_bt.xaml
    /// </summary>
    public partial class nxc1r_pre_rn_bt : UserControl
    {
        public action_edit _ai;
        public int _instance;

        public MainWindow _mw;
        public nxc1r_pre_rn_bt(action_edit ai)
        {
            _mw = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _ai = ai;
            InitializeComponent();
            // Runs after InitializeComponent because process_cmds sets the named checkboxes that
            // InitializeComponent creates.
            cmd_2_array();
        }

        /// <summary>
        /// Reads bytes 54 to 253 of raw_data and cuts them at each 0x3B byte. Every other byte,
        /// zeros included, goes into the current 270-byte buffer, which cannot overflow because at
        /// most 200 bytes are read. Bytes after the last 0x3B are dropped, and two 0x3B bytes in a
        /// row give an all-zero command. Example: X, Y, 0x3B, Z yields one command starting X, Y,
        /// and Z is lost.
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
            byte[] init_pair = new byte[3] { 67, 66, 1 };
            byte[] clear_pair = new byte[3] { 67, 66, 3 };

            //media commands
            byte[] cmd_prev = new byte[4] { 67, 77, 1, 0x11 };
            byte[] cmd_pause = new byte[4] { 67, 77, 1, 0x06 };
            byte[] cmd_play = new byte[4] { 67, 77, 1, 0x05 };
            byte[] cmd_fwd = new byte[4] { 67, 77, 1, 0x10 };
            // Each pattern is tested on its own and boxes are only ever set here, never cleared.
            foreach (byte[] cmd in c)
            {
                if (_mw.byteCompare(init_pair, cmd, 3))
                {
                    btInitPair.IsChecked = true;
                }
                if (_mw.byteCompare(clear_pair, cmd, 3))
                {
                    btClearPair.IsChecked = true;
                }

                if (_mw.byteCompare(cmd_prev, cmd, 4))
                {
                    btInitPrev.IsChecked = true;
                }

                if (_mw.byteCompare(cmd_pause, cmd, 4))
                {
                    btInitPause.IsChecked = true;
                }
                if (_mw.byteCompare(cmd_play, cmd, 4))
                {
                    btInitPlay.IsChecked = true;
                }

                if (_mw.byteCompare(cmd_fwd, cmd, 4))
                {
                    btInitFwd.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// The payload is returned, not stored. Commands appear in a fixed order (pair, clear,
        /// pause, play, prev, fwd) whatever order they were read in. All pattern bytes are below
        /// 0x80, so Encoding.ASCII maps each to a char of the same value.
        /// </summary>
        public string form_2_data()
        {
            byte[] init_pair = new byte[3] { 67, 66, 1 };
            byte[] clear_pair = new byte[3] { 67, 66, 3 };

            //media commands
            byte[] cmd_prev = new byte[4] { 67, 77, 1, 0x11 };
            byte[] cmd_pause = new byte[4] { 67, 77, 1, 0x06 };
            byte[] cmd_play = new byte[4] { 67, 77, 1, 0x05 };
            byte[] cmd_fwd = new byte[4] { 67, 77, 1, 0x10 };

            string payload = "";

            if (btInitPair.IsChecked == true)
            {
                payload += Encoding.ASCII.GetString(init_pair) + ";";
            }
            if (btClearPair.IsChecked == true)
            {
                payload += Encoding.ASCII.GetString(clear_pair) + ";";
            }

            if (btInitPause.IsChecked == true)
            {
                payload += Encoding.ASCII.GetString(cmd_pause) + ";";
            }
            if (btInitPlay.IsChecked == true)
            {
                payload += Encoding.ASCII.GetString(cmd_play) + ";";
            }
            if (btInitPrev.IsChecked == true)
            {
                payload += Encoding.ASCII.GetString(cmd_prev) + ";";
            }
            if (btInitFwd.IsChecked == true)
            {
                payload += Encoding.ASCII.GetString(cmd_fwd) + ";";
            }

            // Every call writes 1 into the 16-bit field at offset 52 of raw_data, whatever boxes
            // are checked.
            _mw.DU.danteSet16bitInt(52, _ai.raw_data, 1);

            return payload;
        }
    }
}

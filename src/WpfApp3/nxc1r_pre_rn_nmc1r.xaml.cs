/*
 * Edits the zone part of a preset rule with four checkboxes. The constructor splits the rule's
 * raw_data into ';'-ended commands and checks the box named by each ZONE command. form_2_data
 * writes one ZONE command for each checked box and sets a value in raw_data through the window's
 * DU helper. Loading only checks boxes and never clears them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfApp3;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for nxc1r_pre_rn_nmc1r.xaml
    /// </summary>
    public partial class nxc1r_pre_rn_nmc1r : UserControl
    {

        public action_edit _ai;
        public int _instance = 0;
        public MainWindow _mw;

        public nxc1r_pre_rn_nmc1r(action_edit ai)
        {
            _mw = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _ai = ai;
            InitializeComponent();
            cmd_2_array();
        }

        /// <summary>
        /// Splits the 200 bytes of raw_data from offset 54 at each ';' into zero-filled 270-byte
        /// commands; a tail without ';' is dropped.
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
            byte[] zone_cmd = new byte[] { 90, 79, 78, 69 }; // ZONE control
            foreach (byte[] _b in c)
            {
                // The first four bytes are compared with "ZONE", and byte 4 is the zone digit; '0'
                // to '3' check boxes 1 to 4, and other digits are ignored.
                if (_mw.byteCompare(zone_cmd, _b, 4))
                {
                    if (_b[4] == '0')
                    {
                        nmc1rInitZone1.IsChecked = true;
                    }
                    if (_b[4] == '1')
                    {
                        nmc1rInitZone2.IsChecked = true;
                    }
                    if (_b[4] == '2')
                    {
                        nmc1rInitZone3.IsChecked = true;
                    }
                    if (_b[4] == '3')
                    {
                        nmc1rInitZone4.IsChecked = true;
                    }
                }
            }
        }

        public string form_2_data()
        {
            // The fifth byte is always overwritten with a zone digit before it is encoded.
            byte[] cmdByteRaw = new byte[] { 90, 79, 78, 69, 255 };
            string ret = "";
            
            
            
            // Each checked box adds its own command, so zones 1 and 3 give "ZONE0;ZONE2;".
            if (nmc1rInitZone1.IsChecked == true)
            {
                cmdByteRaw[4] = (byte)'0';
                ret += System.Text.Encoding.ASCII.GetString(cmdByteRaw) + ";";
            }
            if (nmc1rInitZone2.IsChecked == true)
            {
                cmdByteRaw[4] = (byte)'1';
                ret += System.Text.Encoding.ASCII.GetString(cmdByteRaw) + ";";
            }
            if (nmc1rInitZone3.IsChecked == true)
            {
                cmdByteRaw[4] = (byte)'2';
                ret += System.Text.Encoding.ASCII.GetString(cmdByteRaw) + ";";
            }

            if (nmc1rInitZone4.IsChecked == true)
            {
                cmdByteRaw[4] = (byte)'3';
                ret += System.Text.Encoding.ASCII.GetString(cmdByteRaw) + ";";
            }
            // Calls danteSet16bitInt with 52 and 1 on this rule's raw_data; the command text that
            // cmd_2_array reads starts at byte 54.
            _mw.DU.danteSet16bitInt(52, _ai.raw_data, 1);
            
            return ret;
        }

    }
}

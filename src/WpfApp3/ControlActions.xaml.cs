/*
 * Lists 32 action rows for one remote unit and asks the unit for its state once loaded. When the
 * unit answers a rule request, the open rule editor is filled from the reply. Commands go out
 * through the main window's command queue. Replies arrive on the unit's msgReceived event, which
 * the constructor subscribes and unload removes. Saving a rule sends one fixed-size SetRule frame.
 */
using Renci.SshNet.Common;
using GarroTro;
using GalnoTor;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Markup;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for ControlActions.xaml
    /// </summary>
    public partial class ControlActions : UserControl
    {
        MainWindow _m;
        RemoteUnit _r;

        public ControlActions(RemoteUnit r)
        {
            InitializeComponent();
            // Takes the first open MainWindow; with none open, _m is null and every queued command
            // throws NullReferenceException.
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _r = r;
            _r.msgReceived += msgReceived;
            Load_actions();
        }

        private void getDeviceState()
        {
            byte[] cmd = new byte[3];
            cmd[0] = (byte)'D';
            cmd[1] = (byte)'S';
            cmd[2] = 0xff;
            _m.cmdQ.add2Q(_r, cmd, 8, 470);
        }

        void msgReceived(object sender, EventArgs e)
        {
            // Any EventArgs other than MessageEventArgs makes this null, and the decoding below
            // then throws.
            byte[] a = (e as MessageEventArgs).Message;
            String fullstr = System.Text.Encoding.UTF8.GetString(a);
            // The reply is decoded on the thread that raised the event, but the editor lookup and
            // refresh run on the UI thread through the dispatcher.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                action_edit ae = action_edit_pane.Children.OfType<action_edit>().FirstOrDefault();
                // "ACKGetRule" is 10 characters, so index 10 is skipped and indices 11 and 12 hold
                // the two-digit rule id; for example, rule 7 matches "07". Only the first editor
                // in the pane is checked.
                if (ae != null && fullstr.StartsWith("ACKGetRule") && fullstr.Substring(11, 2) == ae._rule_id.ToString("00"))
                {
                    // The payload starts at byte 14, and raw_data must hold at least Length minus
                    // 14 bytes or the copy throws.
                    Array.Copy(a, 14, ae.raw_data, 0, a.Length - 14);
                    ae.refresh();
                }
            }));
        }

        public void updateZoneNames(String uiz)
        {
        }

        private void updateZoneTable(String uiz)
        {
        }

        public void Load_actions()
        {
            for(int i=0; i<32; i++)
            {
                ControlActionMain dev = new ControlActionMain(
                    (UInt16)i,_r, this);
                dev.action_name.Content = "Action " + i.ToString();
                action_holder.Children.Add(dev);
            }
        }

        private void unload(object sender, RoutedEventArgs e)
        {
            _r.msgReceived -= new EventHandler(msgReceived);
        }

        private void load(object sender, RoutedEventArgs e)
        {
            getDeviceState();

            init_preset();
        }

        private void ZoneNameUpdate(object sender, RoutedEventArgs e)
        {
            TextBox t = sender as TextBox;
            string tag = t.Tag.ToString();
            // The tag goes between the prefix and the text, so tag "3" with text "Lobby" sends
            // "ZNAME3Lobby".
            _m.cmdQ.add2Q(_r, "ZNAME" + t.Tag.ToString() + t.Text, 1, 40);

        }

        private void clk_bt_save_rule(object sender, RoutedEventArgs e)
        {
            // The frame fills 192 of its 264 bytes. The 7-byte header is followed by three bytes
            // at 7 to 9, sixteen 0xef bytes at 10 to 25, two bytes at 26 and 27, then the fields
            // from byte 28. The last 72 bytes stay zero and are sent as well.
            int bytes_processed = 0;
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] UTF8_hdr = System.Text.Encoding.ASCII.GetBytes("SetRule");
            byte[] msg_total = new byte[264];
            Array.Clear(msg_total, 0, msg_total.Length);

            Buffer.BlockCopy(UTF8_hdr, 0, msg_total, bytes_processed, UTF8_hdr.Length);
            bytes_processed += UTF8_hdr.Length;
            // These two bytes are little-endian, so 0x04 then 0x00 gives a count of 4.
            msg_total[bytes_processed++] = 0x04;        // count lsb
            msg_total[bytes_processed++] = 0x00;        // count hsb
            msg_total[bytes_processed++] = 0x04;        // next length

            for (int i = 0; i < 16; i++)
            {
                msg_total[bytes_processed++] = 0xef;
            }
            msg_total[bytes_processed++] = 0x00;
            msg_total[bytes_processed++] = 0x02;


            byte[] rule1 = System.Text.Encoding.ASCII.GetBytes("RU-NMP44-9a5cae");
            byte[] device1 = System.Text.Encoding.ASCII.GetBytes("DD-BTN44-99c392");
            byte[] endpoint1 = System.Text.Encoding.ASCII.GetBytes("DD-BTN44-99c392");
            byte[] DT_lbl1 = System.Text.Encoding.ASCII.GetBytes("Bluetooth L");
            byte[] DT_lbl2 = System.Text.Encoding.ASCII.GetBytes("Bluetooth R");
            byte[] DT_lblpv1 = new byte[2] { 0x00, 0x01 };
            byte[] DT_lblpv2 = new byte[2] { 0x00, 0x02 };

            Buffer.BlockCopy(rule1, 0, msg_total, bytes_processed, rule1.Length);
            // Text fields take fixed 32-byte slots, and the offset advances by the slot, not by
            // the string length. The 15-byte name here is followed by 17 zero bytes.
            bytes_processed += 32;
            Buffer.BlockCopy(device1, 0, msg_total, bytes_processed, device1.Length);
            bytes_processed += 32;
            Buffer.BlockCopy(DT_lblpv1, 0, msg_total, bytes_processed, DT_lblpv1.Length);
            bytes_processed += 2;
            Buffer.BlockCopy(DT_lbl1, 0, msg_total, bytes_processed, DT_lbl1.Length);
            bytes_processed += 32;

            Buffer.BlockCopy(endpoint1, 0, msg_total, bytes_processed, endpoint1.Length);
            bytes_processed += 32;
            Buffer.BlockCopy(DT_lblpv2, 0, msg_total, bytes_processed, DT_lblpv2.Length);
            bytes_processed += 2;
            Buffer.BlockCopy(DT_lbl2, 0, msg_total, bytes_processed, DT_lbl2.Length);
            bytes_processed += 32;

            _m.cmdQ.add2Q(_r, msg_total, 8, 70);

        }
        public void init_preset()
        {
        }
    }
}

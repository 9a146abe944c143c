/*
 * Lists the rules of one preset for a controller unit. On load, the list subscribes to the unit's
 * msgReceived and sends 32 GetRule requests through the main window's command queue. Each
 * ACKGetRule reply is handled on the UI thread. The reply replaces any row with the same rule id,
 * and a row is added only when the rule's preset mask has this preset's bit and its target host is
 * a known unit. Unloading removes the subscription.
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
    /// Lists the rules of one preset (1-8) of a zone controller, and adds new ones
    /// </summary>
    public partial class nxc1rPresetEditor : UserControl
    {
        MainWindow _m;
        public int _preset;
        public RemoteUnit _c;
        /// <summary>
        /// Keyed by the rule id parsed from a reply, so a second reply for the same rule replaces
        /// its row instead of adding another.
        /// </summary>
        Dictionary<ushort, nxc1rPresetMini> rules = new Dictionary<ushort, nxc1rPresetMini>();

        public nxc1rPresetEditor(int presetId, RemoteUnit controller)
        {
            InitializeComponent();
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _preset = presetId;
            _c = controller;
            presetName.Content = "Preset " + presetId.ToString();
        }

        private void preLoaded(object sender, RoutedEventArgs e)
        {
            _c.msgReceived += new EventHandler(messageHandler);
            init_preset();
        }

        private void doUnload(object sender, RoutedEventArgs e)
        {
            // A fresh delegate on the same instance and method is equal to the one added, so this
            // removes the load-time subscription.
            _c.msgReceived -= new EventHandler(messageHandler);
        }

        public void init_preset()
        {
            ruleList.Children.Clear();
            rules.Clear();
            // Asks for rule slots 0 to 31. Byte 7 of "GetRule " (the space) becomes the slot
            // number, so i = 5 sends the ASCII text GetRule followed by the byte 0x05.
            for (int i = 0; i < 32; i++)
            {
                byte[] raw = Encoding.ASCII.GetBytes("GetRule ");
                raw[7] = (byte)i;
                _m.cmdQ.add2Q(_c, raw, 1, 0, null);
            }
        }

        public void messageHandler(object s, EventArgs e)
        {
            var cmd = _m.cmdQ.str2Byte("ACKGetRule");
            var a = ((GalnoTor.MessageEventArgs)e).Message;
            // The reply check and the row changes are queued on the dispatcher, because ruleList
            // may only be touched on the UI thread.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (_m.DU.byteCompare(cmd, a, 7))
                {
                    do_rule_process(a);
                }
            }));
        }

        private void do_rule_process(byte[] a)
        {
            action_edit ai = new action_edit(_c);
            ai._pree = this;

            byte[] b = new byte[2];
            b[0] = a[11];
            b[1] = a[12];
            // The rule id is two ASCII digits at bytes 11 and 12; for example, '0','7' gives 7.
            // Non-digit bytes make ushort.Parse throw.
            ai._rule_id = ushort.Parse(Encoding.ASCII.GetString(b));
            // Everything from byte 14 to the end of the reply becomes the rule data, so a reply of
            // n bytes copies n - 14 bytes.
            Array.Copy(a, 14, ai.raw_data, 0, (a.Length - 14));

            // The old row is removed before the mask test, so a rule that no longer belongs to
            // this preset drops out of the list.
            if (rules.TryGetValue(ai._rule_id, out nxc1rPresetMini o))
            {
                ruleList.Children.Remove(o);
                rules.Remove(ai._rule_id);
            }
            // Preset p uses bit p - 1. For preset 3, the mask is tested against 1 << 2 = 4.
            if ((ai.get_preset_mask() & (1 << (_preset - 1))) == 0)
            {
                return;
            }

            // The target is looked up by the host name stored at offset 20 of the rule data; rules
            // that point at an unknown unit get no row.
            RemoteUnit target = _m.GetUnitByName(_m.DU.danteGetString(20, ai.raw_data));
            if (target == null) { return; }

            nxc1rPresetMini pm = new nxc1rPresetMini(target, _c, ai, this);
            rules.Add(ai._rule_id, pm);
            ruleList.Children.Add(pm);
        }

        private void AddRule(object sender, RoutedEventArgs e)
        {
            action_edit ai = new action_edit(_c);
            ai._pree = this;
            // New rules start with rule id 99 and this preset in their mask, and are handed to the
            // rule editor window.
            ai._rule_id = 99;
            ai.set_preset_mask((ushort)_preset);

            RuleEditor_2 _re = new RuleEditor_2(ai, this);
            _re.Show();
        }
    }
}

/*
 * Shows and edits the rules stored on a remote unit, grouped into presets. messageHandler receives
 * raw unit messages and passes rule replies, on the UI thread, to do_rule_process. That method
 * turns each reply into an action_edit and stores it in actionList under its rule id.
 * reload_preset_list then shows the actions whose preset mask includes the selected preset. Button
 * handlers pick a preset, add a temporary action or open help, and preset_current links the
 * selection to later reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using WpfApp3;

namespace WpfApp3
{
	/// <summary>
	/// Interaction logic for nmc1rPresets.xaml
	/// </summary>
	public partial class nmc1rPresets : UserControl
	{
		/// <summary>
		/// Temporary action that AddSomeAction resets and reload_preset_list shows ahead of the
		/// stored rules when its mask matches; it is never added to actionList here.
		/// </summary>
		action_edit new_temp_ai;
		MainWindow _m;
		/// <summary>
		/// Rules from the unit keyed by rule id; a later reply with the same id replaces the
		/// earlier entry.
		/// </summary>
		public System.Collections.Concurrent.ConcurrentDictionary<ushort, action_edit> actionList = new System.Collections.Concurrent.ConcurrentDictionary<ushort, action_edit>();
		RemoteUnit _r;
		ushort pre_init;
		/// <summary>
		/// Selected preset number, 1-based; 0 means none is selected, and reload_preset_list then
		/// does nothing.
		/// </summary>
		public ushort preset_current = 0;
		bool fireevent = true;
		public nmc1rPresets(RemoteUnit r)
		{
			_r = r;
			this.InitializeComponent();
			_m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
			
		}

		private void preLoaded(object sender, RoutedEventArgs e)
		{
		}

		public void messageHandler(object s, EventArgs e)
		{
			// Only the first seven bytes of this command are compared below, so any message whose
			// first seven bytes match counts as a rule reply.
			var cmd = _m.cmdQ.str2Byte("ACKGetRule");
			var a = ((GalnoTor.MessageEventArgs)e).Message;
			// The parsing creates and changes WPF controls, so it is queued onto the control's
			// dispatcher instead of running on the receiving thread.
			this.Dispatcher.BeginInvoke((Action)(() =>
			{
				if (byteCompare(cmd, a, 7))
				{
					do_rule_process(a);
				}
			}));
		}

		/// <summary>
		/// Returns false at the first differing byte among the first len bytes. Both arrays must
		/// hold at least len bytes, or indexing throws.
		/// </summary>
		public bool byteCompare(byte[] a, byte[] b, int len)
		{
			bool ret = true;
			for (int i = 0; i < len; i++)
			{
				if (a[i] != b[i])
				{
					return false;
				}
			}
			return ret;
		}
		
		private void updatePresets(object sender, RoutedEventArgs e)
		{

		
		}
		

		private void updateDefault(object sender, RoutedEventArgs e)
		{

		}
		

		private void LoadPreset(object sender, RoutedEventArgs e)
		{

		}

		private void do_rule_process(byte[] a)
		{
			// Each reply builds a new editor bound to this unit, with a back-reference to this
			// control.
			action_edit ai = new action_edit(_r);
			ai._p = this;
			
			ushort _rule_id = 0;
			byte[] b = new byte[2];
			b[0] = a[11];
			b[1] = a[12];
			// The rule id is two ASCII digits at bytes 11 and 12; for example '0','7' gives "07"
			// and so 7. Non-digit bytes make ushort.Parse throw.
			_rule_id = ushort.Parse(System.Text.Encoding.ASCII.GetString(b));
			ai._rule_id = _rule_id;
			// The rule body starts at byte 14, and everything after it is copied, so raw_data must
			// hold at least a.Length - 14 bytes.
			Array.Copy(a, 14, ai.raw_data, 0, (a.Length - 14));
	
			ai.refresh();

			// A known id is replaced and the visible list is rebuilt 500 ms later for
			// preset_current. A new id is only stored, so it appears at the next reload.
			if (actionList.TryGetValue(_rule_id, out action_edit o))
			{
				actionList.AddOrUpdate(_rule_id, ai, (key, existingVal) =>
				{
					Task.Delay(500).ContinueWith(t =>
					{
						reload_preset_list(preset_current);
					});
					return ai;

				});
			}
			else
			{
				actionList.TryAdd(_rule_id, ai);
				
			}
			
			
			
		}


		void init_preset_values()
		{

			string cmd = "GetRule ";
			byte[] raw = Encoding.ASCII.GetBytes(cmd);
			// Overwrites the trailing space (index 7) with pre_init's low byte as a raw value, not
			// an ASCII digit.
			raw[7] = (byte)pre_init;
			_m.cmdQ.add2Q(_r, raw, 1, 0, null);
		}

		private void presetUpdated(object s, EventArgs e)
		{
		}

        public void resetButtonStack()
		{
			var t = this.FindResource("ButtonStyleCircle") as Style;
			// Every child of preset_buttons is cast to Button, so the panel must hold only
			// buttons.
			foreach (Button b in preset_buttons.Children)
			{
				b.Style = t;
			}
		}

		private void OpenPreset(object sender, RoutedEventArgs e)
		{

			// The clicked button's Tag holds the preset number that is given to the editor.
			int id = Int32.Parse((sender as Button).Tag.ToString());
			resetButtonStack();
			presetdata1.Children.Clear();
			var t = this.FindResource("ButtonStyleCircleGreen") as Style;
			(sender as Button).Style = t;
			nxc1rPresetEditor pe = new nxc1rPresetEditor(id, _r);

			this.Dispatcher.BeginInvoke((Action)(() =>
			{
                presetdata1.Visibility = System.Windows.Visibility.Visible;
				presetdata1.Children.Add(pe);


       
            }));
		}
		public void reload_preset_list(ushort preset)
		{
			if (preset == 0) return;
			this.Dispatcher.BeginInvoke((Action)(() =>
			{

				// The unit's preset names are indexed from zero, so preset 3 asks for "QPNAME2".
				_m.cmdQ.add2Q(_r, "QPNAME" + (preset - 1).ToString(), 1, 0, null);
				preset_current = preset;
				// Preset n maps to bit n-1; preset 3 gives mask 0x0004. Above preset 16 the
				// shifted bit falls outside the ushort and the mask becomes 0.
				ushort preset_mask = (ushort)(1 << (preset - 1));
				presetdata1.Visibility = System.Windows.Visibility.Visible;
				presetdata1.Children.Clear();
				
                Thread.Sleep(550);
				if ((new_temp_ai != null) && ((new_temp_ai.get_preset_mask()&preset_mask)!= 0))
				{
					presetdata1.Children.Add(new_temp_ai);
				}
				foreach (KeyValuePair<ushort, action_edit> kv in actionList)
				{
					if ((kv.Value.get_preset_mask() & preset_mask) != 0)
					{
						// Each matching action refreshes from its raw_data before it is shown
						// again.
						kv.Value.refresh();
						presetdata1.Children.Add(kv.Value);
					}
				}
			}));
		}

		private void PMX_EN(object sender, RoutedEventArgs e)
		{

		}

		private void doUnload(object sender, RoutedEventArgs e)
		{
			// Detaches messageHandler so the unit stops delivering messages to this control after
			// it unloads.
			_r.msgReceived -= new EventHandler(messageHandler);
		}


		

		private void doPreset(object sender, RoutedEventArgs e)
        {
        }

        private void HelpMe(object sender, RoutedEventArgs e)
        {

			// Looks for an open help window named "HelpMe" so that a second one is not created.
			GarroTro.HelpForm help_window = Application.Current.Windows
		   .OfType<GarroTro.HelpForm>()
		   .Where(w => w.Name.Equals("HelpMe"))
		   .FirstOrDefault();

			if (help_window == null)
			{

				Console.WriteLine("openning help");
				GarroTro.HelpForm help = new GarroTro.HelpForm(_m, "nmc1r-presets");
				Console.WriteLine(" back from help");
				help.Show();

				Console.WriteLine(" should be open");
			}
			else
			{
				// An open help window is brought forward, switched to this control's topic and
				// restored from minimized.
				help_window.Activate();
				help_window.ProcessHelpMenu("nmc1r-presets");
				help_window.HelpTopic("nmc1r-presets");

				
				help_window.WindowState = WindowState.Normal;
			}
		}
        

        private void AddSomeAction(object sender, RoutedEventArgs e)
        {
			// Does nothing until new_temp_ai has been set.
			if (new_temp_ai == null) return;

				new_temp_ai.reset();
				// Rule id 99 marks the temporary action, which then gets the current preset's mask
				// bit and is shown by the reload.
				new_temp_ai._rule_id = 99;
				new_temp_ai.set_preset_mask(preset_current);


				reload_preset_list(preset_current);



		}
	}



   
}

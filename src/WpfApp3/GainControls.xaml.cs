/*
 * Builds one GainControl per input channel of the RemoteUnit held by the hosting RNAudioProperties
 * window when the control loads, tagging them G0, G1 and so on. The unit's gainsUpdated and
 * phantomsUpdated events copy _r._g and _r._p into the matching controls by tag on the UI thread,
 * and unloading removes both handlers. HelpMe opens or reuses a help window on the gain and
 * phantom topic.
 */
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GarroTro;
namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for GainControls.xaml
    /// </summary>
    public partial class GainControls : UserControl
    {
        public Window _parent;
        private RemoteUnit _r = null;
        public GainControls()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the first child whose tag equals tag, or null when none does.
        /// </summary>
        public GainControl getGCByTag(string tag)
        {
            foreach(GainControl c in list.Children.OfType<GainControl>())
            {
                if (c.Tag.ToString() == tag)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Stops at the first matching child; an unknown tag is ignored.
        /// </summary>
        private void setGainByTag(string tag, string setting)
        {
            foreach (GainControl c in list.Children.OfType<GainControl>())
            {
                if (c.Tag.ToString() == tag)
                {
                    c.setGain(setting);
                    break;
                }
            }
        }

        private void setPhantomByTag(string tag, string setting)
        {
            foreach (GainControl c in list.Children.OfType<GainControl>())
            {
                if (c.Tag.ToString() == tag)
                {
                    c.setPhantom(setting);
                    break;
                }
            }
        }
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            Window myself = Window.GetWindow(this);
            // The host window must be an RNAudioProperties; any other window makes the cast null
            // and this line throws.
            _r = (myself as RNAudioProperties)._r;
            //setup my gaincontrol controls according to my remote unit's input specs
            for (int i = 0; i < _r.inChans; i++ )
            {
                GainControl glet = new GainControl(_r, i);
                // Tags must follow the G plus zero-based index pattern that updateGains and
                // updatePhantoms rebuild, so channel 0 becomes G0 and receives _r._g[0].
                glet.Tag = "G" + i;
                glet.Focusable = false;
                glet.channel.Content = _r.inNames[i];
                list.Children.Add(glet);
            }
            //When we get an update into the r.gains or the r.phantoms arrays, see what's up
            //there and update the audio controls
            _r.phantomsUpdated += updatePhantoms;
            _r.gainsUpdated += updateGains;

            // Only these four models get the QG and QP requests, which are queued after both
            // handlers are attached.
            if (_r.model == "DD-RN31" || _r.model == "DD-RN40" || _r.model == "DD-RN42" || _r.model == "D-2NLXLR")
            {
                _r._m.cmdQ.add2Q(_r,"QG",8);
                _r._m.cmdQ.add2Q(_r, "QP", 6);
            }
        }

        private void updatePhantoms(object s, EventArgs e)
        {
            // In both update handlers the values are read when the dispatched action runs, not
            // when the event fired, and _r._p and _r._g must hold at least _r.inChans entries.
            this.Dispatcher.BeginInvoke(new Action(() => { for (int i = 0; i < _r.inChans; i++)
            {
                    string t= "G" + i;
                setPhantomByTag(t, _r._p[i].ToString());
            } }));
        }

        private void updateGains(object s, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => { for (int i = 0; i < _r.inChans; i++)
            {
                    string t = "G" + i;
                    setGainByTag(t, _r._g[i].ToString());
            } }));
        }

        private void doUnload(object sender, RoutedEventArgs e)
        {
            // Method-group handlers can be removed this way because an equal delegate is built
            // here.
            _r.phantomsUpdated -= updatePhantoms;
            _r.gainsUpdated -= updateGains;
  
        }

        private void HelpMe(object sender, RoutedEventArgs e)
         {

            // Reuses a HelpForm named HelpMe if one is open, pointing it at the topic and
            // restoring it from minimized or maximized; otherwise a new one is shown.
            var existingHelp = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();
            if (existingHelp == null)
            {
                Console.WriteLine("openning help");
                HelpForm h = new HelpForm(_r._m, "rn-gain-phantom");
                Console.WriteLine(" back from help");
                h.Show();
                Console.WriteLine(" should be open");
            }
            else
            {
                existingHelp.Activate();
                existingHelp.ProcessHelpMenu("rn-gain-phantom");
                existingHelp.HelpTopic("rn-gain-phantom");
                existingHelp.WindowState = WindowState.Normal;
            }
        }

    }

}

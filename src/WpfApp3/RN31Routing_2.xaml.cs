/*
 * Shows eight route toggles in rn31SwitchGrid and keeps them in step with the route string of the
 * RemoteUnit held by the hosting RNAudioProperties window. On load each switch is set from one
 * character of _r.route, and every routeUpdated event repeats that on the UI thread. Clicking a
 * switch flips it and queues an SR command naming its tag and new state.
 */
using GarroTro;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for RN31Routing_2.xaml
    /// </summary>
    public partial class RN31Routing_2 : UserControl
    {
        public Window _parent;
        private RemoteUnit _r = null;
        /// <summary>
        /// Order matters: index i pairs with character i of _r.route, so a route of 10000001 turns
        /// on MRR and RLL only.
        /// </summary>
        private string[] routeTags = { "MRR", "MRL", "MLR", "MLL", "RRR", "RRL", "RLR", "RLL" };

        public RN31Routing_2()
        {
            InitializeComponent();
        }

        private ToggleSwitch getByTag(string tagval)
        {
            foreach (ToggleSwitch b in rn31SwitchGrid.Children.OfType<ToggleSwitch>())
            {
                if (b.Tag.ToString() == tagval)
                {
                    return b;
                }
            }
            return null;
        }

        private void setToggleByTag(string tagval, string state)
        {
            // Any character other than 1 means off.
            bool s = state == "1" ? true : false;
            foreach (ToggleSwitch b in rn31SwitchGrid.Children.OfType<ToggleSwitch>())
            {
                if (b.Tag.ToString() == tagval)
                {
                    b.state = s;
                    return;
                }
            }
        }

        private string id2Tag(int idx)
        {
            return routeTags[idx];
        }
        private void handleButton(object sender, RoutedEventArgs e)
        {
            ToggleSwitch s = sender as ToggleSwitch;
            toggleButton(s);

            
        }
        private void toggleButton(ToggleSwitch s)
        {
            // The new state is set before the command is built, so flipping an off MLR switch
            // sends SRMLR1; the next route update then overwrites the switch from _r.route.
            s.state = !s.state;
            _r._m.cmdQ.add2Q(_r,"SR"+s.Tag.ToString() + (s.state ? "1" : "0"),8,70);
        }
        private void refreshRoutes()
        {

            // _r.route needs at least eight characters or Substring throws.
            for (int i = 0; i < 8; i++)
            {
                string t = id2Tag(i);
                setToggleByTag(t, _r.route.Substring(i, 1));
            }                                

        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            Window myself = Window.GetWindow(this);
            _r = (myself as RNAudioProperties)._r;     
            refreshRoutes();
            _r.routeUpdated += (s, ex) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() => { refreshRoutes(); }));
            };        
           
        }

        private void HelpMe(object sender, RoutedEventArgs e)
        {

            // Same help lookup as the gain panel, with the input switching topic.
            var existingHelp = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();
            if (existingHelp == null)
            {
                Console.WriteLine("openning help");
                HelpForm h = new HelpForm(_r._m, "rn-input-switching");
                Console.WriteLine(" back from help");
                h.Show();
                Console.WriteLine(" should be open");
            }
            else
            {
                existingHelp.Activate();
                existingHelp.ProcessHelpMenu("rn-input-switching");
                existingHelp.HelpTopic("rn-input-switching");
                existingHelp.WindowState = WindowState.Normal;
            }
        }
    }
}

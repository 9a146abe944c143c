/*
 * Shows a help window whose menu holds one button per stored help topic and whose browser pane
 * renders the chosen topic's stored text. Clicking a topic button restyles the menu and calls
 * HelpTopic. HelpTopic fetches the topic, decodes it when it is valid Base64, highlights the
 * matching button and loads the text into the browser. The externalNav flag is shared between
 * HelpTopic and webnav: HelpTopic clears it just before loading a string so that load stays in the
 * pane, and webnav sets it again so later link clicks open outside the window.
 */
using MahApps.Metro.Controls;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using WpfApp3;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for HelpForm_obsolete.xaml
    /// </summary>
    public partial class HelpForm_obsolete : MetroWindow
    {
        public MainWindow _p;
        /// <summary>
        /// True sends the next browser navigation to an external process instead of the pane; false
        /// lets exactly one navigation through.
        /// </summary>
        public bool externalNav = true;

        /// <summary>
        /// Menu buttons are built before HelpTopic runs so that it can find and highlight the
        /// button whose Tag matches topic.
        /// </summary>
        public HelpForm_obsolete(MainWindow p, String topic)
        {
            InitializeComponent();

            _p = p;
            Title = "Help - " + topic;
            LoadButtons();
            HelpTopic(topic);
            WindowState = WindowState.Normal;
        }

        private void LoadButtons()
        {
            string[] helptopics = LorlaRix.Datamanager.GetSystemHelpTopics().ToArray();

            // Each topic string is both the button text and its Tag; HelpTopic later matches the
            // Tag against the requested topic.
            foreach (string t in helptopics)
            {
                var HelpButton = new Button();
                HelpButton.Content = t;
                HelpButton.Tag = t;
                HelpButton.Click += new RoutedEventHandler(HelpTopicBtn);
                HelpButton.Margin = new Thickness(5, 5, 5, 5);
                HelpButton.Height = 35;
                HelpButton.FontWeight = System.Windows.FontWeights.Bold;
                HelpMenu.Children.Add(HelpButton);
            }
        }

        private void ResetDashboardButtons()
        {
            Style btnStyle = FindResource("ButtonStyle99") as Style;
            // Every child of HelpMenu is cast to Button, so the panel must hold only buttons or
            // this loop throws InvalidCastException.
            foreach (Button b in HelpMenu.Children)
            {
                b.Style = btnStyle;
            }
        }

        private void HelpTopicBtn(object sender, RoutedEventArgs e)
        {
            ResetDashboardButtons();

            var btn = (Button)sender;
            // The Tag set in LoadButtons carries the topic name to HelpTopic.
            var topic = btn.Tag.ToString();
            Style btnStyle = FindResource("ButtonStyle3") as Style;
            btn.Style = btnStyle;

            HelpTopic(topic);
        }

        public void HelpTopic(String topic)
        {
            try
            {
                externalNav = false;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            // A null topic becomes "" so the lookup and the title get a string, and the empty
            // topic then falls to the unavailable message. Example: HelpTopic(null) gives the
            // title "Help - " and the text "This topic is unavailable".
            if (String.IsNullOrEmpty(topic))
            {
                topic = "";
            }
            string snippet = LorlaRix.Datamanager.GetSystemHelpTopic(topic);
            Title = "Help - " + topic;
            // Stored topics are read as Base64; an empty or non-Base64 snippet shows a fixed
            // message instead of raw data.
            if (String.IsNullOrEmpty(topic) || String.IsNullOrEmpty(snippet) || (!DatabaseRefresh.IsBase64String(snippet)))
            {
                snippet = "This topic is unavailable";
            }
            else
            {
                snippet = DatabaseRefresh.Base64Decode(snippet);
            }

            // All buttons are reset first so only the button whose Tag equals topic keeps the
            // MenuButtonPoint style; this also replaces the style HelpTopicBtn set a moment
            // earlier.
            ResetDashboardButtons();
            foreach (Button b in HelpMenu.Children)
            {
                if ((string)b.Tag == topic)
                {
                    b.Style = FindResource("MenuButtonPoint") as Style;
                }
            }

            // externalNav is false here, so webnav lets this load into the pane and then sets the
            // flag back to true.
            webBrowser1.NavigateToString(snippet);
            Console.WriteLine("z-externalNav:{0}", externalNav);
        }

        private void OpenSplash(object sender, RoutedEventArgs e)
        {
            bool alreadyOpen = false;

            // Open splash windows are brought forward instead of opening another; a new one is
            // created only when none exists.
            foreach (SplashScreen w in Application.Current.Windows.OfType<SplashScreen>())
            {
                alreadyOpen = true;
                w.Activate();
                w.BringIntoView();
            }

            if (alreadyOpen == false)
            {
                var SplashForm = new SplashScreen();
                SplashForm.Show();
            }
        }

        private void LaunchELRIVELSite(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://www.product-site.example");
        }

        private void logoClearPointer(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void logoSetPointer(object sender, MouseEventArgs e)
        {
            // Sets the cursor for the whole application, and it stays a hand until
            // logoClearPointer resets it.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void webnav(object sender, NavigatingCancelEventArgs e)
        {
            Console.WriteLine("a-externalNav:{0}", externalNav);
            // When true, the navigation is cancelled and its address is handed to Process.Start,
            // so links in a help page open outside this window.
            if (externalNav == true)
            {
                Console.WriteLine("Did I get here?");
                e.Cancel = true;
                Process.Start(e.Uri.ToString());
            }
            else
            {
                try
                {
                    // Re-arms the flag after the single in-pane load that HelpTopic allowed.
                    externalNav = true;
                    Console.WriteLine("b-externalNav:{0}", externalNav);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("externalnav:{0}", ex.ToString());
                }
            }
        }
    }
}

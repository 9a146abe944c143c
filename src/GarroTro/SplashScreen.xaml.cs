/*
 * Shows a start-up splash whose checkbox controls the stored HelpMode setting and whose start
 * button opens or reuses the help window on the Dashboard topic, then closes the splash. The
 * checkbox works the opposite way to the setting: checked stores "OFF" and unchecked stores "ON".
 */
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GarroTro
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : MetroWindow
    {
        public SplashScreen()
        {
            InitializeComponent();

            string helpMode = LorlaRix.Datamanager.GetSystemSetting("HelpMode");
            // An empty or "ON" setting leaves the box unchecked; any other value, including "OFF",
            // checks it.
            if (helpMode == "" || helpMode == "ON")
            {
                autoHelp.IsChecked = false;
            }
            else
            {
                autoHelp.IsChecked = true;
            }
        }

        private void setAutoOpen(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                LorlaRix.Datamanager.SaveSystemSetting("HelpMode", "OFF");
            }
            else
            {
                LorlaRix.Datamanager.SaveSystemSetting("HelpMode", "ON");
            }
        }

        private void CloseMe(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void getStarted(object sender, RoutedEventArgs e)
        {
            // Only an open help window named "HelpMe" is reused; otherwise a new one is created
            // with no main window passed in.
            HelpForm w = Application.Current.Windows.OfType<HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();
            if (w == null)
            {
                var HelpForm = new HelpForm(null, "Dashboard");
                HelpForm.Show();
            }
            else
            {
                w.Activate();
                w.HelpTopic("Dashboard");
                w.WindowState = WindowState.Normal;
            }
            // The splash closes in both cases, after the help window has been shown or activated.
            this.Close();
        }
    }
}

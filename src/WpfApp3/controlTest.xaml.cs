/*
 * A button self-test window for one remote unit. The constructor subscribes to the unit's
 * msgReceived event, decodes each message to text on the UI thread and passes it to setCheckBox,
 * and unsubscribes when the window closes. It also adds Click and Press labels for buttons 0 to 3,
 * plus buttons 4 and 5 for some models. setCheckBox ticks matching check boxes under BtnChecks,
 * and test4Complete shows the complete button once none is left unchecked. completeProcess
 * requires a work order, logs it, queues "PASSTEST" and closes the window.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WpfApp3;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for controlTest.xaml
    /// </summary>
    public partial class controlTest : MetroWindow
    {
        public RemoteUnit _r;
        public controlTest( RemoteUnit rn)
        {
            InitializeComponent();
            _r = rn;
            // The handler is kept in a variable so that the same delegate can be removed on
            // Closed; otherwise the unit would keep calling into a closed window.
            EventHandler msgHandler = (s, ex) => {
                // The check boxes are changed on the window's dispatcher, whichever thread raises
                // the event.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {

                    // The text is decoded with Encoding.Default and must equal a check box Tag
                    // exactly; extra characters such as a trailing newline prevent a match.
                    string nm = System.Text.Encoding.Default.GetString((ex as GalnoTor.MessageEventArgs).Message);
                    setCheckBox(nm);
                }));
            };
            _r.msgReceived += msgHandler;
            Closed += (s, ex) => _r.msgReceived -= msgHandler;
            // One tb variable is reused, because each label is added to its panel before tb is
            // reassigned.
            testButtonLabel tb = new testButtonLabel("Click", "BUTTON0_CLICK");
            btn0.Children.Add(tb);
            tb = new testButtonLabel("Press", "BUTTON0_PRESS");
            btn0.Children.Add(tb);

            tb = new testButtonLabel("Click", "BUTTON1_CLICK");
            btn1.Children.Add(tb);
            tb = new testButtonLabel("Press", "BUTTON1_PRESS");
            btn1.Children.Add(tb);

            tb = new testButtonLabel("Click", "BUTTON2_CLICK");
            btn2.Children.Add(tb);
            tb = new testButtonLabel("Press", "BUTTON2_PRESS");
            btn2.Children.Add(tb);

            tb = new testButtonLabel("Click", "BUTTON3_CLICK");
            btn3.Children.Add(tb);
            tb = new testButtonLabel("Press (5 Sec)", "BUTTON3_PRESS");
            btn3.Children.Add(tb);
            // Contains is used, so any model name that includes "D-NMC1" also gets buttons 4 and
            // 5.
            if (_r.model.Contains("D-NMC1"))
            {
                tb = new testButtonLabel("Click", "BUTTON4_CLICK");
                btn4.Children.Add(tb);
                tb = new testButtonLabel("Press", "BUTTON4_PRESS");
                btn4.Children.Add(tb);

                tb = new testButtonLabel("Click", "BUTTON5_CLICK");
                btn5.Children.Add(tb);
                tb = new testButtonLabel("Press", "BUTTON5_PRESS");
                btn5.Children.Add(tb);
            }
        }
        public void test4Complete()
        {
            // The flag starts true and can only turn false, so if no check boxes are found, the
            // button is shown at once.
            bool goodtogo = true;
            foreach (var childBox in FindVisualChildren<CheckBox>(BtnChecks))
            {
                if (childBox.IsChecked == false)
                {
                    goodtogo = false;
                }
            }

            // This method never hides the button; only ClearWindow does.
            if (goodtogo)
            {
                btnComplete.Visibility = Visibility.Visible;
            }
        }
        public void setCheckBox(string msg)
        {
            foreach (var childBox in FindVisualChildren<CheckBox>(BtnChecks))
            {
                // Every box with a matching Tag is ticked, duplicates included; an unknown message
                // ticks nothing but still reruns the completion check.
                if (childBox.Tag.ToString() == msg)
                {
                    childBox.IsChecked = true;
                }
            }
            test4Complete();
        }

        /// <summary>
        /// The search walks the visual tree depth first and yields each match before its
        /// descendants, so it only finds elements that are already in the visual tree.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child != null && child is T)
                {
                    yield return (T)child;
                }

                // Recursion also goes into matching children, so nested elements of type T are
                // returned too.
                foreach (T childOfChild in FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }


        private void ClearWindow(object sender, RoutedEventArgs e)
        {
            foreach (var childBox in FindVisualChildren<CheckBox>(BtnChecks))
            {
                childBox.IsChecked = false;
            }
            // a cleared window must pass every check again before it can be completed
            btnComplete.Visibility = Visibility.Hidden;
        }
        private void sendCommand(object sender, RoutedEventArgs e)
        {
            string tg = (sender as Button).Tag.ToString();
            // The "CUST" tag sends whatever is typed in the WorkOrder box as a raw command.
            if (tg == "CUST")
            {
                tg = WorkOrder.Text;
            }
            // The newest command is put at the top of the response box.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                response.Text = tg + Environment.NewLine + response.Text.ToString();
            }));
            _r._m.cmdQ.add2Q(_r, tg, 8, 0);
        }
        private void completeProcess(object sender, RoutedEventArgs e)
        {
            // An empty work order stops here, before anything is logged or queued.
            if(string.IsNullOrEmpty(WorkOrder.Text))
            {
                MessageBox.Show("We'll be needing a Work Order Number...");
                return;
            }
            LogFileWriter lf = new LogFileWriter();
            // If the log write throws, PASSTEST is not queued and the window stays open.
            lf.WriteToLogFile(_r, WorkOrder.Text);

            _r._m.cmdQ.add2Q(_r, "PASSTEST", 8, 0);
            this.Close();
        }
    }
}

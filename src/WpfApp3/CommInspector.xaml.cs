/*
 * A diagnostic window for one remote unit that shows its traffic newest-first. Each message the
 * unit raises is decoded with the system default encoding and put at the top of the response box.
 * Each button click puts its Tag at the top of the box and queues a command. A button tagged CUST
 * sends the typed text as raw bytes built by parseCommand. Any other button sends its Tag string.
 * Both routes use the command queue reached through `_r._m`.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using WpfApp1;
using GalnoTor;
using MahApps.Metro.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for CommInspector.xaml
    /// </summary>
    public partial class CommInspector : MetroWindow
    {
        public RemoteUnit _r;
        public CommInspector(RemoteUnit rn)
        {
            InitializeComponent();
            _r = rn;
            // msgReceived may fire off the UI thread, so the text box update is posted to this
            // window's dispatcher.
            _r.msgReceived += (s, ex) => {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    response.Text = System.Text.Encoding.Default.GetString((ex as MessageEventArgs).Message) + Environment.NewLine + response.Text.ToString();
                }));
            };
        }
        private void ClearWindow(object sender, RoutedEventArgs e)
        {

            response.Text = "";
        }
        private void sendCommand(object sender, RoutedEventArgs e)
        {
            string x = (sender as Button).Tag.ToString();

            this.Dispatcher.BeginInvoke(new Action(() => // <== Lamba Action
            {
                response.Text = x + Environment.NewLine + response.Text.ToString();

            }));

            if (x == "CUST")
            {
                // custom parse
                parseCommand(rnCommand.Text);

            }
            else
            {
                // The queue is reached through the unit's own `_m` reference, not a window lookup.
                _r._m.cmdQ.add2Q(_r, x, 1, 0);                
            }
            
         }
        /// <summary>
        /// Turns typed text into bytes. Letters, digits and ( ) . = - are copied as their character
        /// codes. A backslash followed by decimal digits becomes one byte with that value.
        /// Everything else is dropped. For example, "AB\13" gives 0x41 0x42 0x0D.
        /// </summary>
        private byte[] parseCommand(string t)
     {
            // One input character yields at most one byte, so a buffer the length of the text
            // cannot overflow.
            byte[] cmd = new byte[t.Length];
            int wrPtr = 0;

            for (int i = 0; i < t.Length; i++)
            {
                string tp = t.Substring(i, 1);
                bool m = Regex.IsMatch(tp, @"[a-zA-Z0-9().=-]", RegexOptions.IgnoreCase);
                if (m)
                {
                    cmd[wrPtr] = Convert.ToByte(Convert.ToChar(tp));
                    wrPtr++;                    
                }
                if (tp == @"\")
                {
                    i++;
                    if (i >= t.Length)
                        break;
                    // The digit scan leaves i on the first non-digit. For "\12X", numStart points
                    // at '1' and numEnd at 'X', so the span length is 2.
                    int numStart = i;
                    tp = t.Substring(i, 1);
                    m = Regex.IsMatch(tp, @"[0-9]", RegexOptions.IgnoreCase);
                    while (m)
                    {
                        i++;
                        if (i >= t.Length)
                            break;
                        tp = t.Substring(i, 1);
                        m = Regex.IsMatch(tp, @"[0-9]", RegexOptions.IgnoreCase);
                    }
                    int numEnd = i;
                    if (numEnd == numStart)
                    {
                        // no digits follow: the backslash is skipped like any other unaccepted character
                        i--;
                        continue;
                    }
                    long sNum;
                    if (!Int64.TryParse(t.Substring(numStart, numEnd - numStart), out sNum) || sNum > 255)
                        return cmd; // not a byte value: nothing is sent
                    // Step back so the for loop's increment lands on the character after the
                    // digits, which is then handled normally.
                    i--;

                    cmd[wrPtr] = Convert.ToByte(sNum);
                    wrPtr++;
                }
            }

                // Only the wrPtr bytes actually written are queued. The returned array is the
                // full-length buffer, padded with trailing zeros.
                byte[] c = new byte[wrPtr];
            Array.Copy(cmd, c, wrPtr);
            _r._m.cmdQ.add2Q(_r, c, 1, 0);


            return cmd;
        }
    }
}

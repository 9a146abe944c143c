/*
 * A single mixer-input fader. When a key is released, it queues an SML command for `_r`. The
 * command is built from the output channel in `ch`, its own Tag as the input number, and the
 * slider value as two digits.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WpfApp1;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for MixFader.xaml
    /// </summary>
    public partial class MixFader : UserControl
    {

        public RemoteUnit _r;
        public TextBox ch = new TextBox();
        public MixFader()
        {
            InitializeComponent();
        }

        private void SendLevel(object sender, DragCompletedEventArgs e)
        {

        }

        private void keyup(object sender, System.Windows.Input.KeyEventArgs e)
        {
            MainWindow _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            string ch = this.Tag.ToString();
            // The slider value is truncated, then zero-padded to two digits. For example, ch "2",
            // Tag "1" and value 64.7 give "SML2164".
            string cmd = "SML" + this.ch.Text + ch + ((int)(s1.Value)).ToString("D2");
            _m.cmdQ.add2Q(_r, cmd, 8, 70);
        }
    }
}

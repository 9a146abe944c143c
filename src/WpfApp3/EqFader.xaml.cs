/*
 * Fader for one equalizer band; it only loads its XAML, and its drag-completed handler does
 * nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3 {
    /// <summary>
    /// Interaction logic for EqFader.xaml
    /// </summary>
    public partial class EqFader : UserControl {
        public EqFader() {
            this.InitializeComponent();

        }
        private void SendLevel(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {

        }
    }
}

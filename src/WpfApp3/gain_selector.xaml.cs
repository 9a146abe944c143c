/*
 * Popup list of gain choices for one txtGainBoxWidget. A pressed button passes its Tag to the
 * widget's select_cb and then closes the popup.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for gain_selector.xaml
    /// </summary>
    public partial class gain_selector : System.Windows.Controls.Primitives.Popup
    {
        txtGainBoxWidget _parent;

        public gain_selector(txtGainBoxWidget parent)
        {
            InitializeComponent();
            _parent = parent;
        }

        private void pick_me(object sender, RoutedEventArgs e)
        {
            // The Tag must hold a gain index such as "4", because select_cb parses it as an
            // integer.
            string _my = (sender as Button).Tag.ToString();

            this._parent.select_cb(_my);
            this.IsOpen = false;
        }

    }
}

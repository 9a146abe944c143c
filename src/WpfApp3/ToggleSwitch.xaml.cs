/*
 * A button drawn as a two-part switch whose on and off looks come from application brushes: on
 * paints leftGuy and spacer green, off paints them grey. Assigning state repaints through
 * reconcileState, while a click runs changeState, which writes _state without going through the
 * property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace WpfApp3
{
    public partial class ToggleSwitch : Button
    {
        /// <summary>
        /// This field hides the inherited Style property, so code typed as ToggleSwitch reads and
        /// writes the field while code typed as Button reaches the WPF property.
        /// </summary>
        public Style Style;
        private bool _state;
        public bool state { 
            get
            {
                return _state;
            }
            set
            {
                // Repaints on every assignment, even when the value is unchanged; nothing is
                // painted until the first assignment or click, so the XAML look holds before that.
                _state = value;
                reconcileState();
            }
        }

        public ToggleSwitch()
        {
            InitializeComponent();
        }

        private void reconcileState ()
        {
            if (_state)
            {
                // A missing resource key gives null, which clears the fill rather than throwing.
                leftGuy.Fill = (Brush)Application.Current.Resources["GreenButtonBrush"];
                rightGuy.Fill = (Brush)Application.Current.Resources["Grey2ButtonBrush"];
                spacer.Background = (Brush)Application.Current.Resources["GreenButtonBrush"];
            } else
            {
                leftGuy.Fill = (Brush)Application.Current.Resources["Grey2ButtonBrush"];
                rightGuy.Fill = (Brush)Application.Current.Resources["Grey1ButtonBrush"];
                spacer.Background = (Brush)Application.Current.Resources["Grey1ButtonBrush"];
            }
        }
            /// <summary>
            /// Flips _state directly and paints the new state with the same layout as
            /// reconcileState.
            /// </summary>
            private void changeState()
        {
            if (_state)
            {
                leftGuy.Fill = (Brush)Application.Current.Resources["Grey2ButtonBrush"];
                rightGuy.Fill = (Brush)Application.Current.Resources["Grey1ButtonBrush"];
                spacer.Background = (Brush)Application.Current.Resources["Grey1ButtonBrush"];
                this._state = false;
            } else
            {
                leftGuy.Fill = (Brush)Application.Current.Resources["GreenButtonBrush"];
                rightGuy.Fill = (Brush)Application.Current.Resources["Grey2ButtonBrush"];
                spacer.Background = (Brush)Application.Current.Resources["GreenButtonBrush"];
                this._state = true;
            }

        }

        private void ToggleMe(object sender, RoutedEventArgs e)
        {
            changeState();
        }
    }
}

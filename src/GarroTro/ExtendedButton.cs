/*
 * Adds a boolean DisplayInRed setting to a WPF button as a dependency property, so styles,
 * triggers and data bindings can read or set it.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarroTro
{
    public class ExtendedButton : Button
    {
        /// <summary>
        /// Registered under the same name as the CLR wrapper, which XAML and bindings resolve by.
        /// </summary>
        public static readonly DependencyProperty DisplayInRedProperty = DependencyProperty.Register("DisplayInRed", typeof(bool), typeof(ExtendedButton),
                                                                                                     new PropertyMetadata(new PropertyChangedCallback(DisplayInRedChanged)));
        public bool DisplayInRed { get { return (bool)GetValue(DisplayInRedProperty); } set { SetValue(DisplayInRedProperty, value); } }

        protected static void DisplayInRedChanged(DependencyObject d, DependencyPropertyChangedEventArgs ev)
        {
        }
    }
}

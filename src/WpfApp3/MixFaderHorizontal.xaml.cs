/*
 * A horizontal fader control that only loads its XAML layout and has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using WpfApp1;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for MixFaderHorizontal.xaml
    /// </summary>
    public partial class MixFaderHorizontal : UserControl
    {

        public MixFaderHorizontal()
        {
            InitializeComponent();
        }
    }
}

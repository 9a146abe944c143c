/*
 * Code-behind for a WPF user control whose visual content is defined in its XAML markup.
 */
using System.Windows.Controls;

using MahApps.Metro.IconPacks;
using System.Windows;
using System.Net.NetworkInformation;

namespace GarroTro
{
    public partial class NicRowItem : UserControl
    {
        public NicRowItem()
        {
            InitializeComponent();
        }
    }
}

// Stand-in for the MahApps.Metro and MahApps.Metro.IconPacks libraries, which the package registry does not serve.
// It holds only what the program uses: MetroWindow (a plain Window) and two icon controls with a Kind,
// drawn as a filled circle in their Foreground (the one Kind used is CircleSolid).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}

namespace MahApps.Metro.IconPacks
{
    public enum PackIconKind { None, CircleSolid }

    public class PackIconBase : Control
    {
        public PackIconKind Kind { get; set; }

        public PackIconBase()
        {
            Width = Height = 16;
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (Kind == PackIconKind.CircleSolid)
                dc.DrawEllipse(Foreground, null, new Point(ActualWidth / 2, ActualHeight / 2), ActualWidth / 2, ActualHeight / 2);
        }
    }

    public class PackIconFontAwesome : PackIconBase { }

    public class PackIconModern : PackIconBase { }
}

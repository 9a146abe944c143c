/*
 * Jack helper with fixed geometry: getJackCoord returns (100,10) whatever canvas is passed,
 * register_a_plug does nothing, and FindVisualChildren performs the same recursive pre-order
 * visual-tree search as in Audiojack.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace WpfApp3
{
    public class Audiojack_v2
    {
        public Point getJackCoord(Canvas can)
        {
            MainWindow _m = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            Point _p = new Point(100,10);

            return _p;
        }
        public void register_a_plug(RoutePath r)
        {
            

        }

        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Yields matches depth-first, a parent before its descendants, and recurses into every
            // child whether or not it matches.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child != null && child is T)
                {
                    yield return (T)child;
                }

                foreach (T childOfChild in FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }
    }
}

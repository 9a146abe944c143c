/*
 * Computes where a named port sits on a connector drawn on a canvas, so a cable can be drawn to
 * it. getJackCoord finds the DDAudioConnector on the canvas whose Name matches device. It then
 * walks that connector's stacked DesignerInterface rows, their inner canvases and the ellipses in
 * them until an ellipse's Tag matches port, and adds up layout offsets to get a canvas coordinate.
 * FindVisualChildren is a separate recursive visual-tree search.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace WpfApp3
{
    public class Audiojack
    {
        public DDAudioConnector device;
        public string port;
        public Point getJackCoord(Canvas can)
        {
            MainWindow _m = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            // Returned unchanged when no ellipse Tag matches port.
            Point _p = new Point(100,10);
            DDAudioConnector p_device = null;

            foreach (DDAudioConnector d in can.Children.OfType<DDAudioConnector>())
            {
                if (d.Name == device.Name)
                {
                    p_device = d;
                    break;
                }
            }

            // Row index of the current DesignerInterface; each earlier row pushes the jack down by
            // one row height.
            int i = 0;
            foreach (DesignerInterface d in p_device.interfaceStack.Children.OfType<DesignerInterface>())
            {
                foreach (Canvas c in d.DesignerInt.Children.OfType<Canvas>())
                {
                    foreach (Ellipse j in c.Children.OfType<Ellipse>())
                    {
                        if (j.Tag.ToString() == port)
                        {
                            _p.X = Canvas.GetLeft(j) + Canvas.GetLeft(p_device);
                            
                            // Example: ellipse top 5, connector top 100, header grid height 40,
                            // and the third row (i = 2) with row height 20 give 5 + 100 + 40 + 40
                            // + 3 = 188.
                            _p.Y = Canvas.GetTop(j) + Canvas.GetTop(p_device) + p_device.myGrid.ActualHeight + (i * d.ActualHeight) + 3;
                    
                            // A port containing both letters gets both shifts, 12 in all.
                            if (port.Contains("T")) { _p.X -= 7; }
                            if (port.Contains("R")) { _p.X -= 5; }
                            // This exits only the ellipse loop; later canvases and rows are still
                            // scanned, and a later match overwrites the point.
                            break;
                        }
                    }
                }
                i++;
            }
            return _p;
        }
        public void register_a_plug(RoutePath r)
        {

        }

        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Depth-first, pre-order: each matching child is yielded before its own descendants.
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

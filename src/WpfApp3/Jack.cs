/*
 * Places a 10 by 10 black-outlined ellipse on the given canvas when constructed and keeps its
 * position for getLoc.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;

namespace WpfApp3
{
    public class Jack
    {
        private string _a_name;
        private Point _s;
        private Canvas _canvas;


        public Jack(String a_name,Point s,Canvas Can)
        {
            _a_name = a_name;
            _s = s;
            _canvas = Can;

            drawAttachments(_s, "a", "jack", _a_name);
        }
        public void drawAttachments(Point a, string side, string type, string name)
        {

            Ellipse myEllipse = new Ellipse();

            myEllipse.Stroke = System.Windows.Media.Brushes.Black;
            myEllipse.Width = 10;
            myEllipse.Height = 10;

            myEllipse.Name = name + "_jack";
            _canvas.Children.Add(myEllipse);
            // The point sets the ellipse's top-left corner, not its centre, so the visible centre
            // sits 5 right of and 5 below it.
            Canvas.SetTop(myEllipse, _s.Y);
            Canvas.SetLeft(myEllipse, _s.X);
        }
        public Point getLoc()
        {
            return _s;
        }
    }
}

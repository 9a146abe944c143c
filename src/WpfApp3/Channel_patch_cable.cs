/*
 * Draws a patch cable between two channel blocks as a cubic Bezier on a canvas. The constructor
 * looks up, by index, the input jack of block a and the output jack of block b, reads their canvas
 * coordinates once, and derives two control points. drawRoute then builds the Path and adds it to
 * the canvas. The curve does not follow later jack moves, since the points are fixed at
 * construction.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace WpfApp3
{
    class Channel_patch_cable
    {


        private Channel_block _b;
        private int _b_index;
        public WpfApp3.Channel_jack _b_jack;
        private Point _b_coord;
        


        private Channel_block _a;
        private int _a_index;
        public WpfApp3.Channel_jack _a_jack;
        private Point _a_coord;


        public Point _ps;
        public Point _pa;
        public Point _pb;
        public Point _pc;

        public Path path = new Path();
        private bool selected;
        Canvas _canvas;
        public Channel_patch_cable(Channel_block b, int b_index, Channel_block a, int a_index, Canvas canvas)
        {
            _canvas = canvas;
            _b = b;
            _b_index = b_index;
            _b_jack = _b.b_getJack(_b_index);
            _b_coord = _b_jack.b_get_coord(_canvas);
            _a = a;
            _a_index = a_index;
            _a_jack = _a.a_getJack(_a_index);
            _a_coord = _a_jack.a_get_coord(_canvas);
            
            _ps = _a_jack.a_get_coord(_canvas);
            _pc = _b_jack.b_get_coord(_canvas);
            // Control points sit at one third and two thirds of the horizontal span, level with
            // the start and the end, which gives flat tangents at both jacks. Example: start (0,0)
            // and end (90,30) give (29.997,0) and (59.994,30).
            _pa.X = _ps.X + ((_pc.X - _ps.X) * 0.3333);
            _pb.X = _ps.X + ((_pc.X - _ps.X) * 0.6666);
            _pa.Y = _ps.Y;
            _pb.Y = _pc.Y;
            // The handler only writes to the console.
            _b_jack.PropertyChanged += delegate(object s, PropertyChangedEventArgs ex)
            {
                Console.Write("Hello");
            };
        }
        public void drawRoute()
        {
            selected=false;
            drawBezier(_ps,_pa,_pb,_pc,_a.Name + "_path");
        }
        void drawBezier(Point point0, Point point1, Point point2, Point point3, string name)
        {



            BezierSegment _b = new BezierSegment() { Point1 = point1, Point2 = point2, Point3 = point3 };
            _b.IsStroked = true;

            PathFigure figure = new PathFigure();
            figure.Segments.Add(_b);

            figure.StartPoint = point0;



            path.Visibility = System.Windows.Visibility.Visible;
            path.Stroke = System.Windows.Media.Brushes.White;
            path.StrokeThickness = 2.0;
            path.Data = new PathGeometry(new PathFigure[] { figure });
            // The same Path instance is added on each call, and a WPF element can have only one
            // parent, so drawRoute must run at most once per cable.
            _canvas.Children.Add(path);
        }
    }
}

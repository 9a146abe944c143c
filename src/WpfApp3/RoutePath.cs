/*
 * Represents one drawn audio route as a cubic Bezier Path on the diagram canvas, running from the
 * source jack to the destination jack. The constructor records both ends, registers the route with
 * both connectors and draws it. mapPlug later recomputes the endpoints from the jacks' current
 * positions and replaces the drawn curve. Hovering turns the curve green, and clicking toggles the
 * selected flag that the routing view's delete handlers act on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Brushes = System.Windows.Media.Brushes;

namespace WpfApp3
{
    public class RoutePath
    {
        public string Name;
        /// <summary>
        /// The route's single Path element. It is named Name + "_path", which is how pathExists and
        /// mapPlug find it on the canvas.
        /// </summary>
        public Path path = new Path();
        public string _a_name;
        public string _b_name;
        /// <summary>
        /// _s and _c are the curve's start and end; _a and _b are its two control points.
        /// </summary>
        public Point _s;
        public Point _a;
        public Point _b;
        public Point _c;
        /// <summary>
        /// Destination port as "R" plus the receive channel number, which the delete handlers parse
        /// back.
        /// </summary>
        public string _b_port;
        public Audiojack a_jack = new Audiojack();
        public Audiojack b_jack = new Audiojack();
        public Canvas _canvas;
        public DDAudioConnector _a_device;
        public DDAudioConnector _b_device;
        /// <summary>
        /// Toggled by clicks; a selected route keeps its green highlight when the pointer leaves,
        /// and each redraw resets the flag.
        /// </summary>
        public bool selected = false;
        public Visibility savedVisibility = Visibility.Hidden;

        public RoutePath(String name, DDAudioConnector a_device, String a_port, DDAudioConnector b_device, String b_port, Canvas Can)
        {
            Name= name;
            _canvas = Can;
            _a_name = a_device.Name + "_" + a_port;
            _b_name = b_device.Name + "_" + b_port;
            _b_port = b_port;
            _a_device = a_device;
            _b_device = b_device;
            a_jack.device = a_device;
            a_jack.port = a_port;
            b_jack.device = b_device;
            b_jack.port = b_port;
            // The start point is shifted 12 units right of the source jack's coordinate.
            _s = a_jack.getJackCoord(Can);
            _s.X += 12;
            _c = b_jack.getJackCoord(Can);
            // The control points sit at one third and two thirds of the horizontal span, the first
            // level with the start and the second level with the end, which gives an S-curve. For
            // start (100,50) and end (400,200) they are about (200,50) and (300,200).
            _a.X = _s.X + (_c.X - _s.X) * 0.3333;
            _b.X = _s.X + (_c.X - _s.X) * 0.6666;
            _a.Y = _s.Y;
            _b.Y = _c.Y;
            // Registering with both connectors lets either one reach this route, and the delete
            // paths remove it from both.
            _a_device.register_a_plug(this);
            _b_device.register_a_plug(this);
            path.MouseEnter += setHighlight;
            path.MouseLeave += clearHighlight;
            path.MouseLeftButtonDown += MouseLeftDown;
            drawRoute();
        }
        public bool isSelected()
        { return selected; }
        public void dropRoute()
        { }

        /// <summary>
        /// Each click flips the selection, and marking it handled stops the click from bubbling
        /// further.
        /// </summary>
        private void MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            if (selected==true)
            {
                selected = false;
            }
            else { selected = true; }
            e.Handled = true;
        }
    public DDAudioConnector GetDeviceByOutJack(string jack)
        {
        foreach(DDAudioConnector audioConnector in _canvas.Children.OfType<DDAudioConnector>())
                {

                }
            return null;
        }
        /// <summary>
        /// The name argument is not used; the Path is named from Name instead. The Path must not
        /// already be on the canvas when this runs, because adding an element that has a parent
        /// throws, so mapPlug removes it first.
        /// </summary>
        private void drawBezier(Point point0, Point point1, Point point2, Point point3, string name)
        {
            BezierSegment seg = new BezierSegment
            {
                Point1 = point1,
                Point2 = point2,
                Point3 = point3,
                IsStroked = true
            };
            PathFigure fig = new PathFigure();
            fig.Segments.Add(seg);
            fig.StartPoint = point0;


            path.Name = Name + "_path";
            path.Visibility = Visibility.Visible;
            path.Stroke = System.Windows.Media.Brushes.White;
            path.StrokeThickness = 2;
            path.Data = new PathGeometry(new[] { fig });

            _canvas.Children.Add(path);
        }
        public void drawRoute()
        {
            // Redrawing clears the selection and sets the stroke back to white.
            selected = false;
            drawBezier(_s, _a, _b, _c, _a_name + _b_name + "_path");
        }

        /// <summary>
        /// Adds a 10×10 green plug centred vertically on the start (side "a") or the end (side
        /// "b"); any other side leaves the ellipse unpositioned.
        /// </summary>
        public void drawAttachments(Point a, string side, string type, string name)
        {
            Ellipse el = new Ellipse();
            foreach (Path p in _canvas.Children.OfType<Path>())
            {
                if (p.Name == name) { break; }
            }
            el = new Ellipse();
            el.Stroke = System.Windows.Media.Brushes.LightGray;
            el.Fill = System.Windows.Media.Brushes.Green;
            el.Width = 10;
            el.Height = 10;
            el.Name = name + "_" + side + "_plug";
            _canvas.Children.Add(el);
            switch (side)
            {
                case "a":
                    Canvas.SetTop(el, this._s.Y - 5);
                    Canvas.SetLeft(el, this._s.X - 2);
                    break;
                case "b":
                    Canvas.SetTop(el, this._c.Y - 5);
                    Canvas.SetLeft(el, this._c.X - 2);
                    break;

            }
        }

        public void mapPlug()
        {
            bool pass1 = false;
            int passTotal = 1;
                pass1 = true;

            // Recomputes the endpoints and control points the same way the constructor does, from
            // the jacks' current positions.
            _s = a_jack.getJackCoord(_canvas);
             _s.X += 12;
            _c = b_jack.getJackCoord(_canvas);
            _a.X = _s.X + (_c.X - _s.X) * 0.3333;
            _b.X = _s.X + (_c.X - _s.X) * 0.6666;
            _a.Y = _s.Y;
            _b.Y = _c.Y;

            // With pass1 true and passTotal 1, this test always passes.
            if ((passTotal & (pass1 ? 1 : 0)) != 0)
            {
                Path selectedpath = null;
                foreach (Path p in _canvas.Children.OfType<Path>())
                {
                    if (p.Name == Name + "_path") { selectedpath = p; }
                }
                // Only a route whose Path is still on the canvas is redrawn; its visibility is
                // saved before the Path is removed.
                if (selectedpath != null)
                {
                    savedVisibility = selectedpath.Visibility;
                    _canvas.Children.Remove(selectedpath);
                    drawRoute();
                }


            }
        }
        private void setHighlight(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Shapes.Path).Stroke = System.Windows.Media.Brushes.Green;
        }
        private void clearHighlight(object sender, RoutedEventArgs e)
        {
            // Selected routes stay green after the pointer leaves.
            if (selected == false)
            {
                (sender as System.Windows.Shapes.Path).Stroke = System.Windows.Media.Brushes.White;
            }
        }
    }

}

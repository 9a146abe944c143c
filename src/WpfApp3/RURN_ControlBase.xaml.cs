/*
 * Draws a 250 by 415 panel outline with a column of clickable mixer circles on its own canvas, and
 * turns jack tags into canvas coordinates. The constructor sets the label, hooks label width
 * changes, assigns the placeholder outline and binds the view to the control itself, and only then
 * paints the circles, one per mixer. A click on a circle hands that circle's index to the
 * Config_RURN22 window passed to the constructor. Routes added through register_a_plug are
 * remapped together by redraw_plugs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace WpfApp3
{
    public partial class RURN_ControlBase : UserControl, INotifyPropertyChanged
    {
        public string _text;
        public bool inCon1Active;
        public bool outCon1Active;
        public int _mixers;
        public RemoteUnit ru;
        public Config_RURN22 caller;
        public List<RoutePath> a_plugs = new List<RoutePath>();

        /// <summary>
        /// w starts at 1330. The width handler replaces the outline only while w equals 33, so the
        /// label width is taken only in that case.
        /// </summary>
        public double w = 1330;
        public RURN_ControlBase(string name,string label, int inputs,int outputs,int mixers,Config_RURN22 _caller)
        {

            InitializeComponent();
            this.Name = name;
            lbl.Text = label;
            _mixers = mixers;

            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(Control.ActualWidthProperty, typeof(TextBlock))
                                .AddValueChanged(lbl, (s, e) =>
                                {
                                    if(w == 33)
                                    {
                                        // When it does run, the outline becomes
                                        // (0,0),(w,0),(w,2400),(0,2400). A 180 px label gives a
                                        // 180 by 2400 rectangle.
                                        w = (int)lbl.ActualWidth;
                                        ImagePoints = new PointCollection(new[] {
                        new Point(0, 0),
                        new Point(w, 0),
                        new Point(w, 2400),
                        new Point(0, 2400)

                    });
                                    }
                                    
                                    
                                });



            // Five points, with the last repeating the first, so the placeholder outline is a
            // closed 250 by 415 rectangle.
            ImagePoints = new PointCollection(new[] {
                        new Point(0, 0),
                        new Point(250, 0),
                        new Point(250, 415),
                        new Point(0, 415),
                        new Point(0, 0),

                    });
                // Bindings resolve against this control, so the PropertyChanged raised by
                // ImagePoints pushes each new outline to the view.
                this.DataContext = this;
            // mixer_paint must run after InitializeComponent, because it adds to thisParent. It
            // must also run after _mixers is set, because _mixers bounds its loop.
            mixer_paint(_caller);
        }
        public void mixer_paint(Config_RURN22 _caller)
        {
            int _w = 250;
            int _h = 40;
            for (int i = 0; i < _mixers; i ++)
            {
                // Each circle is 80 by 80 at x = 125 - 40 + 50 = 135, and circles step 100 px down
                // from y = 15. Mixer 2 sits at (135, 215). A _mixers of zero draws nothing.
                draw.circle(i,_w / 2 - _h + 50, 15 + (_h + 10) * i * 2, _h * 2, _h*2, thisParent, _caller);
            }
        }
        public void register_a_plug(RoutePath r)
        {
            a_plugs.Add(r);
        }
        public void redraw_plugs()
        {
            if (a_plugs.Count>0)
            {
                foreach(RoutePath r in a_plugs)
                {
                    r.mapPlug();
                }
            }
        }
        /// <summary>
        /// Returns (0,0) when no ellipse on thisParent carries the tag. Otherwise it returns this
        /// control's canvas position plus the ellipse offset, 3 px lower. Mixer circles are
        /// Ellipses tagged "0", "1" and so on, so those tags match them too.
        /// </summary>
        public Point getJackCoord(string tagName)
        {
            Point po = new Point(0,0);
            double maxx = 0;
            foreach(var p in ImagePoints)
            {
                maxx = p.X > maxx ? p.X : maxx;
            }

            foreach(Ellipse e in thisParent.Children.OfType<Ellipse>())
            {
                if (e.Tag.ToString() == tagName) {
                    po.X = Canvas.GetLeft(this) + Canvas.GetLeft(e);
                    po.Y = Canvas.GetTop(this) + Canvas.GetTop(e) + 3; 
                    break;
                }
            }
            return po;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        PointCollection imagePoints;
        public PointCollection ImagePoints
        {
            get
            {
                return imagePoints;
            }
            set
            {
                // This is a reference comparison, so PropertyChanged is raised only when a
                // different collection is assigned.
                if (imagePoints != value)
                {
                    imagePoints = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ImagePoints"));
                    }
                }
            }
        }
        private void port_mouseover(object sender, MouseEventArgs e)
        {
            (sender as Ellipse).Fill = System.Windows.Media.Brushes.Red;
        }
        private void port_mouseleave(object sender, MouseEventArgs e)
        {
            // FindResource throws when BlueButtonBrush cannot be found in the resource scope.
            Brush myBrush = this.FindResource("BlueButtonBrush") as Brush;
            (sender as Ellipse).Fill = myBrush;
        }
    }
    internal class draw
    {
        public static Ellipse circle(int idx, int x, int y, int width, int height, Canvas cv, Config_RURN22 caller)
        {
            // Tag holds the mixer index as an int. The click handler turns it back into text such
            // as "3" for mixer_select.
            var ellipse = new Ellipse{
                Width = width,
                Height = height,
                Stroke = System.Windows.Media.Brushes.White,
                StrokeThickness = 6,
                Tag = idx
                
            };
            ellipse.IsHitTestVisible = true;

            ellipse.MouseUp += new MouseButtonEventHandler((s, e) => { caller.mixer_select((s as Ellipse).Tag.ToString()); });
            cv.Children.Add(ellipse);
            ellipse.SetValue(Canvas.LeftProperty, (double)x);
            ellipse.SetValue(Canvas.TopProperty, (double)y);
            return ellipse;
        }
        
        static private void mouseup(object sender, MouseButtonEventArgs e)
        {
            System.Windows.MessageBox.Show((sender as Ellipse).Tag.ToString());
        }
    }
}

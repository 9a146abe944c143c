/*
 * A labelled node shape with connection ports. The constructor sets the control's name and label,
 * fills the outline green when the name contains NMC1 or NLC1, and binds the shape polygon through
 * DataContext set to itself. The polygon starts 10 wide and is rebuilt once from the label's
 * measured width. Registered RoutePath plugs are re-mapped on request, and jack positions are
 * resolved by ellipse Tag for routing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;

namespace WpfApp3
{
    public partial class DesignerControlBase : UserControl, INotifyPropertyChanged
    {
        private PointCollection imagePoints;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Starts at 33.0, which the width handler treats as "not yet measured"; after the first
        /// measurement it holds the label's truncated width.
        /// </summary>
        public double w = 33.0;
        public string _text;

        public List<RoutePath> a_plugs = new List<RoutePath>();

        public bool inCon1Active;
        public bool outCon1Active;
        public RemoteUnit ru;

        public DesignerControlBase(string name, string label, int inputs, int outputs)
        {
            InitializeComponent();
            this.Name = name;
            lbl.Text = label;
            if(name.Contains("NMC1") || name.Contains("NLC1"))
            {
                Brush b = this.FindResource("GreenButtonBrush") as Brush;
                outline.Fill = b;                
            }


            // Reacts to the label's ActualWidth changing, but only while w is still 33.0. For a
            // label 57.6 wide, w becomes 57 and the points become (0,0), (57,0), (70,20), (57,40),
            // (0,40), with the tip 13 past the label's edge.
            DependencyPropertyDescriptor
            .FromProperty(TextBlock.ActualWidthProperty, typeof(TextBlock))
            .AddValueChanged(lbl, (s, e) =>
            {
                if (w == 33.0)
                {
                    w = (int)lbl.ActualWidth;
                    ImagePoints = new PointCollection(new Point[]
                    {
                        new Point(0, 0),
                        new Point(w, 0),
                        new Point(w+13, 20),
                        new Point(w, 40),
                        new Point(0, 40),
                    });
                }
            });
            // Placeholder polygon used until the label has been measured: 10 wide with its tip at
            // x 23.
            ImagePoints = new PointCollection(new Point[]
            {
                        new Point(0, 0),
                        new Point(10, 0),
                        new Point(23, 20),
                        new Point(10, 40),
                        new Point(0, 40),
            });
            this.DataContext = this;
        }

        public void register_a_plug(RoutePath r)
        {
            a_plugs.Add(r);

        }
        /// <summary>
        /// Asks each registered path to recompute its plug, for use after this control moves.
        /// </summary>
        public void redraw_plugs()
        {
            if(a_plugs.Count > 0){
                foreach (RoutePath r in a_plugs)
                {
                    r.mapPlug();
                }
            }
            
        }
        /// <summary>
        /// Finds the first ellipse in thisParent whose Tag text equals tagName and returns its
        /// position in the outer canvas: the control's left plus the ellipse's left, and the
        /// control's top plus the ellipse's top plus 3. If no tag matches, it returns (0,0).
        /// </summary>
        public Point getJackCoord(string tagName)
        {
            Point p = new Point(0,0);
            foreach (Ellipse epse in thisParent.Children.OfType<Ellipse>())
            {
                if (epse.Tag.ToString() == tagName)
                {
                    p.X = Canvas.GetLeft(this) + Canvas.GetLeft(epse);
                    p.Y = Canvas.GetTop(this) + Canvas.GetTop(epse) + 3;
                    break;
                }
            }

            return p;
        }

        public PointCollection ImagePoints
        {
            get { return imagePoints; }
            // Compared by reference, so assigning a new collection with the same points still
            // raises PropertyChanged and refreshes the binding.
            set
            {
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
        void port_mouseover(object sender, MouseEventArgs e)
        {
           (sender as Ellipse).Fill = Brushes.Red;
            
        }
        /// <summary>
        /// Restores the port's fill to BlueButtonBrush after the red hover colour.
        /// </summary>
        void port_mouseleave(object sender, MouseEventArgs e)
        {
            Brush b = this.FindResource("BlueButtonBrush") as Brush;
            (sender as Ellipse).Fill = b;
            
        }
    }
}

/*
 * Draws a labelled connector panel whose five-point outline lives in ImagePoints, which XAML
 * bindings reach because the control is its own DataContext. The outline starts ten units wide and
 * is widened once, the first time the label's width changes. A RemoteUnit given to setRemoteUnit
 * pushes channel names into the DesignerInterface children on the UI thread. redraw_plugs re-maps
 * every registered RoutePath, and getJackCoord turns a port tag into a canvas position.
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
    /// <summary>
    /// Interaction logic for DDAudioConnector.xaml
    /// </summary>
    public partial class DDAudioConnector : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Width of the outline's straight part; 33 marks it as not yet measured, and the sized
        /// handler acts only while it still holds that value.
        /// </summary>
        public double w = 33;
        public string _text;
        public bool inCon1Active = false;

        public bool outCon1Active = false;
        public RemoteUnit ru = null;
        public List<RoutePath> a_plugs = new List<RoutePath>();
        private PointCollection imagePoints;
        public event PropertyChangedEventHandler PropertyChanged;

        public DDAudioConnector(String name, String label, int inputs, int outputs)
        {
            InitializeComponent();
            this.Name = name;
            lbl.Text = label;

            //Determine panel size from the width of lbl
            // The descriptor's table holds the handler (and this control) until it is removed, so
            // it removes itself once the outline is sized.
            EventHandler sized = null;
            // Example: a label 80.6 wide gives w = 80 after truncation, so the outline runs (0,0),
            // (80,0), (93,20), (80,40), (0,40), a 40-high box with a 13-wide point on the right.
            sized = (s,e) => {
                if (w == 33)
                {
                    w = (int)lbl.ActualWidth;
                    
                    ImagePoints = new PointCollection(new Point[] { new Point(0, 0), new Point(w, 0), new Point(w + 13, 20), new Point(w, 40), new Point(0, 40) });
                    DependencyPropertyDescriptor.FromProperty(TextBlock.ActualWidthProperty, typeof(TextBlock)).RemoveValueChanged(lbl, sized);
                }
            };
            DependencyPropertyDescriptor.FromProperty(TextBlock.ActualWidthProperty, typeof(TextBlock)).AddValueChanged(lbl, sized);
          
            // Placeholder with a ten-wide body, shown until the label is measured.
            ImagePoints = new PointCollection(new Point[] { new Point(0, 0), new Point(10, 0), new Point(23, 20), new Point(10, 40), new Point(0, 40) });
            this.DataContext = this;
        }
        //Convenience function to track data creating the gui
        public void register_a_plug(RoutePath r)
        {
            a_plugs.Add(r);
        }

        public void setRemoteUnit(RemoteUnit r)
        {
            // Events on r are handled through BeginInvoke on this control's dispatcher, since the
            // name TextBlocks belong to the UI thread; each call to this method subscribes another
            // pair of handlers.
            ru = r;

            //So that we can keep the UI up to date
            r.routeUpdated += (s, ev) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() => { updateRxNames(r); }));
            };

            r.danteTxUpdated += (s, ev) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() => { updateTxNames(r); }));
            };
        }
        private void updateTxNames(RemoteUnit r)
        {
                            
            // Only connectors whose outCon1 tag contains T are renamed; the tag minus its first
            // character is a one-based channel, so a tag of T3 reads r.inNames[2], and a
            // non-numeric remainder or a channel past the end of the names throws.
            foreach (DesignerInterface d in interfaceStack.Children.OfType<DesignerInterface>()){
                if (d.outCon1.Tag.ToString().Contains("T"))
                {
                    int actualChannel = Convert.ToInt32(d.outCon1.Tag.ToString().Substring(1))-1;
                    d.myName.Text = r.inNames[actualChannel];
                }
            }
          
        }
        private void updateRxNames(RemoteUnit r) {
          
            foreach (DesignerInterface d in interfaceStack.Children.OfType<DesignerInterface>())
            {
                if (d.inCon1.Tag.ToString().Contains("R"))
                {
                    int actualChannel = Convert.ToInt32(d.inCon1.Tag.ToString().Substring(1)) - 1;
                    d.myName.Text = r.outNames[actualChannel];
                }
            }
       

        }

        public void redraw_plugs()
        {
            if (this.a_plugs.Count > 0)
            {
                foreach (var item in this.a_plugs)
                {
                    item.mapPlug();
                }
               
            }
        }
        public Point getJackCoord(string tagName)
        {
            Point my_p = new Point(0, 0);
            double widestPtOfPointCollection = 0;
            foreach (Point pt in ImagePoints)
            {
                widestPtOfPointCollection = pt.X > widestPtOfPointCollection ? pt.X : widestPtOfPointCollection;
            }
            // Takes the first ellipse in thisParent whose tag matches and adds its offsets to this
            // control's Canvas position, moving Y 3 down; with no match the result stays (0,0).
            // Example: control at (100,50) and ellipse at (40,15) give (140,68).
            foreach (Ellipse el in thisParent.Children.OfType<Ellipse>()) {
              
                if (el.Tag.ToString() == tagName)
                {
                   
                    my_p.X = Canvas.GetLeft(this) + Canvas.GetLeft(el);
                    my_p.Y = Canvas.GetTop(this) + Canvas.GetTop(el) +3;
                    break;
                }

            }

            return my_p;

        }

        public PointCollection ImagePoints
        {
            get { return imagePoints; }
            set
            {
                // Raises PropertyChanged only when a different collection is assigned; editing
                // points inside the current collection does not notify the bindings.
                if (imagePoints != value)
                {
                    imagePoints = value;
                    if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("ImagePoints")); }
                }
            }
        }

        private void port_mouseover(object sender, MouseEventArgs e)
        {
            (sender as Ellipse).Fill = System.Windows.Media.Brushes.Red;
        }

        private void port_mouseleave(object sender, MouseEventArgs e)
        {
            System.Windows.Media.Brush BlueButtonBrush = this.FindResource("BlueButtonBrush") as System.Windows.Media.Brush;
            (sender as Ellipse).Fill = BlueButtonBrush;
        }
    }
}

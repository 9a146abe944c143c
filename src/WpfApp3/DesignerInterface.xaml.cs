/*
 * Builds one designer block for an endpoint of a DDAudioConnector. The constructor decides which
 * connector dot is shown, what it is tagged and which name is displayed, taking names from the
 * inNames and outNames lists on the connector's ru member. Mouse handlers swap a dot's fill while
 * the pointer is over it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for DesignerInterface.xaml
    /// </summary>
    public partial class DesignerInterface : UserControl
    {
        /// <summary>
        /// Five points outlining a shape 23 wide and 40 high, tipped at (23,20); built in the
        /// constructor.
        /// </summary>
        public PointCollection analogOutImagePoints;
        public DDAudioConnector _dd;
        private double w = 33;
        public DesignerInterface(DDAudioConnector dd,int t_index,int r_index,int c_index, int ai_index, int ao_index,string int_name)
        {
            InitializeComponent();  // this initialize references from the .xaml. 
            this._dd = dd;

            // Zero means no R side, so the input dot is hidden and untagged. Otherwise the index
            // is 1-based: r_index 1 reads outNames[0] and tags the dot "R1".
            if (r_index == 0)
            {
                inCon1.Tag = "";
                inCon1.Visibility = Visibility.Hidden;
            }
            else
            {
                inCon1.Tag = "R"+r_index.ToString();
                myName.Text = _dd.ru.outNames[r_index - 1];
                outoutline.Visibility = Visibility.Visible;
            }

            // Same 1-based rule with inNames. When both indexes are nonzero this block runs last,
            // so the T name and right alignment win over the R name.
            if(t_index == 0)
            {
                outCon1.Tag = "";
                outCon1.Visibility = Visibility.Hidden;
            }
            else
            {
                outCon1.Tag = "T"+t_index.ToString() ;
                myName.Text = _dd.ru.inNames[t_index-1];
                myName.TextAlignment = TextAlignment.Right;
                inoutline.Visibility = Visibility.Visible;
            }

            // A non-empty int_name overrides whichever list name was chosen above.
            if (!String.IsNullOrEmpty(int_name))
            {
                myName.Text= int_name;
            }


            this.Loaded += (a, b) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                }));
            };

            analogOutImagePoints = new PointCollection()
            {
                new Point(0, 0),
                new Point(10, 0),
                new Point(23, 20),
                new Point(10, 40),
                new Point(0, 40)
            };
        }




        /// <summary>
        /// Looks up the highlight brush by key on each hover; FindResource throws if the key is
        /// missing, and the cast assumes the sender is an Ellipse.
        /// </summary>
        private void port_mouseover(object sender, MouseEventArgs e)
        {
            Brush color = FindResource("Color2ButtonBrush") as Brush;

            (sender as Ellipse).Fill = color;
            return;
        }

        /// <summary>
        /// Restores the grey brush when the pointer leaves, undoing port_mouseover.
        /// </summary>
        private void port_mouseleave(object sender, MouseEventArgs e)
        {
            Brush color = FindResource("Grey2ButtonBrush") as Brush;

            (sender as Ellipse).Fill = color;
            return;
        }
    }
}

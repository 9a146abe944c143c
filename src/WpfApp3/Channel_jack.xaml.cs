/*
 * A WPF control for one channel's jacks A and B, each shown only when its flag is positive, which
 * gives the canvas points where wires attach. These points add the Canvas offsets of the owning
 * Channel_def's _parent_block, the Channel_def itself and this control, so each of them needs
 * Left/Top set on its canvas or the sums come out as NaN. Static helpers walk up the visual or
 * content tree to find an ancestor of a given type.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for Channel_jack.xaml
    /// </summary>
    public partial class Channel_jack : UserControl
    {
        public Channel_def  _parent_def;
        private int _index;
        public string _identifier;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Channel_jack(string identifier, int a_jack_en, int b_jack_en, Channel_def parent_def)
        {
            this.InitializeComponent();

            // A flag of zero or less leaves the jack at whatever visibility the XAML gives it.
            if (a_jack_en>0)
                A_Jack.Visibility = Visibility.Visible;
            if (b_jack_en>0)
                B_Jack.Visibility = Visibility.Visible;

            this._identifier = identifier;
            _parent_def = parent_def;
        }

        public Point a_get_coord(Canvas _canvas)
        {
            Point jackPos = new Point(100, 10);
            Point this_pos = new Point(0, 0);

            jackPos.X = Canvas.GetLeft(_parent_def._parent_block);
            jackPos.Y = Canvas.GetTop(_parent_def._parent_block);
            this_pos.X = Canvas.GetLeft(_parent_def);
            this_pos.Y = Canvas.GetTop(_parent_def);


            // The A jack's X stacks all three left offsets, and its Y adds half this control's
            // Height to the three top offsets: block top 100, channel top 20, jack top 5 and
            // Height 30 give 140.
            jackPos.X = Canvas.GetLeft(_parent_def._parent_block) + this_pos.X + Canvas.GetLeft(this);
            jackPos.Y = Canvas.GetTop(_parent_def._parent_block) + this_pos.Y + Canvas.GetTop(this) + (this.Height / 2);
            return jackPos;
        }
        public Point b_get_coord(Canvas _canvas)
        {
            Point jackPos = new Point(100, 10);
            Point this_pos = new Point(0, 0);

            jackPos.X = Canvas.GetLeft(_parent_def._parent_block);
            jackPos.Y = Canvas.GetTop(_parent_def._parent_block);
            this_pos.X = Canvas.GetLeft(_parent_def);
            this_pos.Y = Canvas.GetTop(_parent_def);

            // The B jack sits on the block's right edge (block left plus block Width), so channel
            // and jack left offsets do not count, while Y is found as for jack A.
            jackPos.X = Canvas.GetLeft(_parent_def._parent_block) + _parent_def._parent_block.Width;
            jackPos.Y = Canvas.GetTop(_parent_def._parent_block) + this_pos.Y + Canvas.GetTop(this) + (this.Height / 2);
            return jackPos;
        }
        public double Top
        {
            get
            {
                // An unset Canvas.Top reads as NaN, so it is reported as 0.
                if (double.IsNaN(Canvas.GetTop(this)))
                    return 0;

                return Canvas.GetTop(this);
            }
            set { Canvas.SetTop(this, value); }
        }
        public static T FindAncestor<T>(DependencyObject obj)
            where T : DependencyObject
        {
            if (obj == null)
                return default(T);

            DependencyObject p = obj;
            // The search starts at the parent, so obj itself is never returned even when it is a
            // T; reaching the root yields default.
            do
            {
                p = GetParent(p);
                if (p is T)
                    return p as T;
            } while (p != null);

            return default(T);
        }
        public static DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null)
                return null;

            // VisualTreeHelper.GetParent throws for content elements, which are not Visuals, so
            // they use the content parent first and then the logical Parent.
            ContentElement ce = obj as ContentElement;
            if (ce != null)
            {
                DependencyObject parent = ContentOperations.GetParent(ce);
                if (parent != null)
                    return parent;

                FrameworkContentElement fce = ce as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            return System.Windows.Media.VisualTreeHelper.GetParent(obj);
        }

        private void onLoad(object sender, RoutedEventArgs e)
        {
        
        }
    }
}
